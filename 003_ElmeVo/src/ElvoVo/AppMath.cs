using System;
using System.Globalization;  // Required for CultureInfo.
using System.Linq;

namespace ElvoVo
{
    public static class AppMath
    {
        /// <summary>
        /// Returns the root mean square of nData samples starting at start, accumulated in double;
        /// any invalid range, null array or nData below 1 yields 0 instead of throwing.
        /// </summary>
        public static double Rms(float[] v, int start, int nData)
        {
            double result;

            // start + nData can overflow int for huge values, which turns end negative and fails
            // the end <= v.Length check only when start is also checked.
            int end = start + nData;

            if (v != null && (start >= 0) && nData >= 1 && end <= v.Length) // Check if index goes beyond array size.
            { // If it isn't good parameters of interval. It should return 0.
                double sum = 0.0;
                for (int i = start; i < end; i++)
                {
                    double value = v[i];
                    sum += value * value;
                }
                result = Math.Sqrt(sum / (double)nData);
            }
            else
            { result = 0.0; }

            return result;
        }



        /// <summary>
        /// Throws on null and returns NaN for avg on an empty array, since total / 0 is 0.0 / 0. For
        /// {1, 3, 5} it returns (5, 1, 3). The total is summed in double: a float sum of a day's
        /// 28800 values drifts enough to put the average above the maximum.
        /// </summary>
        public static (float max, float min, float avg) GetStats(float[] values)
        {
            float max = float.MinValue, min = float.MaxValue;
            double total = 0.0;

            foreach (float val in values)
            {
                if (val > max) max = val;
                if (val < min) min = val;
                total += val;
            }

            return (max, min, (float)(total / values.Length));
        }

        /// <summary>
        /// Keeps the largest capacity values seen so far, with the smallest of them at index 0.
        /// Once full, a new value enters only if it beats the root.
        /// </summary>
        public class FixedMinHeap
        {
            private readonly float[] _heap;
            private int _count;
            private readonly float _defaultValue;

            public int Count
            {
                get => _count;
            }

            public FixedMinHeap(int capacity, float defaultValue = float.NaN)
            {
                _heap = new float[capacity];
                _count = 0;
                _defaultValue = defaultValue;
            }

            /// <summary>
            /// While filling, each value goes at the end and bubbles up; when full, the root is
            /// overwritten and sifted down, so count never exceeds capacity.
            /// </summary>
            public void Add(float value)
            {
                if (_count < _heap.Length)
                {
                    _heap[_count] = value;
                    BubbleUp(_count);
                    _count++;
                }
                else if (value > _heap[0])
                {
                    // Replace smallest element and re-heapify
                    _heap[0] = value;
                    Heapify(0);
                }
                // else: value <= _heap[0], ignore
            }

            /// <summary>
            /// Returns defaultValue when empty, so callers can choose what an all-flagged input
            /// reports.
            /// </summary>
            public float Peek()
            {
                if (_count < 1)
                    return _defaultValue;

                return _heap[0];
            }

            /// <summary>
            /// In a min-heap the second smallest is always one of the root's children, so only
            /// indices 1 and 2 need checking.
            /// </summary>
            public float SecondSmallest()
            {
                if (_count < 2)
                    return float.NaN;  // NaN indicates not available
                if (_count == 2)
                    return _heap[1]; // The only other element

                // Compare the top two smallest (index 1 and 2)
                return Math.Min(_heap[1], _heap[2]);
            }

            private void BubbleUp(int index)
            {
                while (index > 0)
                {
                    int parentIndex = (index - 1) / 2;
                    if (_heap[parentIndex] <= _heap[index])
                        break;

                    // Swap
                    float temp = _heap[parentIndex];
                    _heap[parentIndex] = _heap[index];
                    _heap[index] = temp;
                    index = parentIndex;
                }
            }

            /// <summary>
            /// Recursive sift-down; depth is bounded by log2 of the capacity.
            /// </summary>
            private void Heapify(int index)
            {
                int smallest = index;
                int left = 2 * index + 1;
                int right = 2 * index + 2;

                if (left < _count && _heap[left] < _heap[smallest])
                    smallest = left;
                if (right < _count && _heap[right] < _heap[smallest])
                    smallest = right;

                if (smallest != index)
                {
                    float temp = _heap[index];
                    _heap[index] = _heap[smallest];
                    _heap[smallest] = temp;
                    Heapify(smallest);
                }
            }
        }

        /// <summary>
        /// Takes a day of 3-second samples (28800 = 24 h * 1200) and returns the smallest of the
        /// top 28800 - n unflagged values. Flagged samples are skipped, so with many flags the
        /// result rises toward the maximum, and with all flagged it is 0.
        /// </summary>
        public static float GetPercentile28800(float[] data, bool is99Percent, bool[] flags)
        {
            if (data.Length != 28800)
            {
                throw new System.ArgumentException("GetPercentile28800: Data array length must be 28800.");
            }
            if (flags.Length != 28800)
            {
                throw new System.ArgumentException("GetPercentile28800: Flags array length must be 28800.");
            }

            // Principle: 27359 / 28800 * 100 (%) = 95%
            //            28511 / 28800 * 100 (%) = 99%
            // It turns out the max has been discarded.
            int n = is99Percent ? 28511 : 27359; // The rank (count of discarded values) 
            // 289 values are kept for 99%, 1441 for 95%; the heap root is then the value at that
            // rank from the top.
            int heapSize = 28800 - n;
            FixedMinHeap heap = new FixedMinHeap(heapSize, 0f);

            for (int i = 0; i < 28800; i++)
            {
                if (flags[i])
                {
                    continue; // Skip flagged values
                }
                heap.Add(data[i]);
            }

            return heap.Peek();
        }

        /// <summary>
        /// Same as the daily version for a week of 10-minute samples (1008 = 7 * 144). It
        /// interpolates between the smallest and second smallest of the kept top values.
        /// </summary>
        public static float GetPercentile1008(float[] data, bool is99Percent, bool[] flags)
        {
            if (data.Length != 1008)
            {
                throw new System.ArgumentException("GetPercentile1008: Data array length must be 1008.");
            }
            if (flags.Length != 1008)
            {
                throw new System.ArgumentException("GetPercentile1008: Flags array length must be 1008.");
            }

            // Principle: 956 / 1008 * 100 (%) = 95%
            //            996 / 1008 * 100 (%) = 99%
            // It turns out the max has been discarded.
            int n = is99Percent ? 996 : 956; // The rank (count of discarded values) 
            // 12 values are kept for 99%, 52 for 95%.
            int heapSize = 1008 - n;
            FixedMinHeap heap = new FixedMinHeap(heapSize, 0f);
            float peekV, secSm;
            for (int i = 0; i < 1008; i++)
            {
                if (flags[i])
                {
                    continue; // Skip flagged values
                }
                heap.Add(data[i]);
            }
            peekV = heap.Peek(); // min
            // Is NaN when fewer than two values were kept, which makes the result NaN.
            secSm = heap.SecondSmallest(); // second smallest

            // Percentile = LowerValue + Fraction * (HigherValue - LowerValue)
            float fraction = 0.92f; // 0.92 for 99% (184/200)
            if (!is99Percent)
                fraction = 0.6f; // 0.6 for 95% (60/100)
            return peekV + fraction * (secSm - peekV); // Small and negligible error. 
        }

        /// <summary>
        /// Flagged samples count as within limit but are left out of the max search. The percentage
        /// uses the full length as the denominator. max_i stays -1 if every sample is flagged or
        /// none exceeds defaultValue.
        /// </summary>
        public static float PercentWithinLimitWithFlag(float[] data, float limit, bool[] flags, out float max, out int max_i, float defaultValue = float.MinValue)
        {
            max = defaultValue;
            max_i = -1;
            int n = data.Length;
            int withinLimitCount = 0;

            for (int i = 0; i < n; i++)
            {
                if (flags[i])
                {
                    withinLimitCount++; // Count flagged values as within limit
                    continue; // Skip flagged values
                }
                float temp = data[i];
                if (temp > max)
                {
                    max = temp;
                    max_i = i;
                }
                if (data[i] <= limit)
                {
                    withinLimitCount++;
                }
            }

            // For 100 samples with 95 within limit or flagged, the result is 95.0.
            return (float)withinLimitCount / n * 100.0f;
        }

        /// <summary>
        /// In this overload flagged samples count as not within limit, yet they still stay in the
        /// denominator.
        /// </summary>
        public static float PercentWithinLimitWithFlag(float[] data, float limit, bool[] flags)
        {
            int n = data.Length;
            int withinLimitCount = 0;
            for (int i = 0; i < n; i++)
            {
                if (flags[i])
                {
                    continue; // Skip flagged values
                }
                if (data[i] <= limit)
                {
                    withinLimitCount++;
                }
            }
            return (float)withinLimitCount / n * 100.0f;
        }
        /// <summary>
        /// Index 1201 is 3603 s, so it gives "01:00:03". An index out of range gives "00:00:00".
        /// </summary>
        public static string GetTimeFrom28800Daily(int index) // Reverse count
        {
            if (index < 0 || index >= 28800)
                return "00:00:00";

            int totalSeconds = index * 3; // 3 seconds per index
            int hours = totalSeconds / 3600;
            int remainder = totalSeconds % 3600;
            int minutes = remainder / 60;
            int seconds = remainder % 60;

            return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
        }
        public static DateTime GetTimeFrom1008Weekly(int index, DateTime tStart) // Reverse count
        {
            if (index < 0 || index >= 1008)
                return tStart;

            // Index 6 adds 60 minutes. An index out of range returns tStart unchanged.
            return tStart.AddMinutes(index * 10); // 10 minutes per index
        }


        // --- Constants ---
        public static readonly TimeSpan TimeSpanZero = TimeSpan.Zero;
        public static readonly TimeSpan TimeSpan1Day = TimeSpan.FromDays(1);

        /// <summary>
        /// Formats a <see cref="TimeSpan"/> into a hybrid date-time string representation.
        /// </summary>
        /// <remarks>
        /// The format used depends on the sign of the <paramref name="ts"/>:
        /// <list type="bullet">
        /// <item><description>
        /// <b>Negative <paramref name="ts"/>:</b> Returns a string in the format <c>-{offset}|{timeOfDay}</c>,
        /// where <c>{offset}</c> is a negative day offset (e.g., <c>-1</c>) and <c>{timeOfDay}</c> is the time
        /// of day (e.g., <c>074309.000123</c>). This indicates that the time is located on a different day,
        /// one or more days earlier than the other date-only string.
        /// </description></item>
        /// <item><description>
        /// <b>Non-negative <paramref name="ts"/>:</b> If the <see cref="TimeSpan.Days"/> property is non-zero,
        /// returns a string in the format <c>+{days}|{timeOfDay}</c>, where it indicates that <c>{timeOfDay}</c> is
        /// located at a date some days after the other date-only string.
        /// Otherwise, returns only the <c>{timeOfDay}</c> portion.
        /// </description></item>
        /// </list>
        /// </remarks>
        /// <param name="ts">The <see cref="TimeSpan"/> to format.</param>
        /// <returns>
        /// A string representing the date and time in hybrid format, e.g.,
        /// <c>-1|074309.000123</c>, <c>+1|123456.000123</c>, or <c>000000.000123</c>.
        /// </returns>
        public static string TimeSpanToDateTimeString(this TimeSpan ts)
        {
            // Rounding comes first so the day split and the microsecond digits agree; otherwise
            // 9.5 ticks could print one microsecond short.
            ts = RoundToMicrosecond(ts);
            if (ts < TimeSpanZero)
            {
                // ts.Days truncates toward zero, so subtracting one more day leaves a positive
                // remainder. For -2 h, days = -1 and temp = 22 h, which gives "-1|220000.000000".
                int days = ts.Days - 1;
                TimeSpan temp = ts - TimeSpan.FromDays(days);
                // This only happens when ts is an exact negative whole number of days, e.g. -1 day
                // gives -1|000000.000000.
                if (temp == TimeSpan1Day)
                {
                    days++; // Adjust if the time part is exactly 1 day.
                    temp = TimeSpanZero; // Adjust the time part to zero.
                }
                // A negative int already carries its own '-', so no sign is added here.
                return (days.ToString(CultureInfo.InvariantCulture) + "|" + FormatTimeOfDay(temp));
            }
            else
            {
                int days = ts.Days;
                if (days > 0)
                {
                    return ("+" + days.ToString(CultureInfo.InvariantCulture) + "|" + FormatTimeOfDay(ts));
                }
                else
                {
                    return (FormatTimeOfDay(ts));
                }
            }
        }
        // Helper: rounds TimeSpan to microsecond resolution.
        private static TimeSpan RoundToMicrosecond(TimeSpan ts)
        {
            long ticks = ts.Ticks;
            // The C# % operator keeps the sign of the dividend, so negative tick counts give
            // remainders from -9 to 0.
            long remainder = ticks % 10; // remainder in ticks (0 - 9)

            if (remainder == 0)
                return ts;

            // Determine rounding direction
            long absRemainder = remainder < 0 ? -remainder : remainder;
            // Halves round away from zero for both signs.
            bool roundUp = absRemainder >= 5;

            if (!roundUp)
                return TimeSpan.FromTicks(ticks - remainder);
            else if (ticks >= 0)
                return TimeSpan.FromTicks(ticks + (10 - remainder));
            else
                return TimeSpan.FromTicks(ticks - (10 + remainder));
        }
        internal static string FormatTimeOfDay(TimeSpan tSpan)
        {
            // FormatTimeOfDay is only given non-negative spans by TimeSpanToDateTimeString, but
            // this shift keeps the digits positive for any input.
            long ticks = tSpan.Ticks % TimeSpan.TicksPerSecond;
            if (ticks < 0)
            {
                ticks += TimeSpan.TicksPerSecond;
            }

            int microseconds = (int)(ticks / 10);

            return tSpan.Hours.ToString("00", CultureInfo.InvariantCulture) +
                   tSpan.Minutes.ToString("00", CultureInfo.InvariantCulture) +
                   tSpan.Seconds.ToString("00", CultureInfo.InvariantCulture) + "." +
                   microseconds.ToString("000000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses a date- and time- or time- string in the fixed format <c>HHmmss.ffffff</c>
        /// with an optional prefix <c>{sign}{dateOffset}|</c> that indicates an additional day
        /// to be added to the dateOffset provided into this function.
        ///
        /// <para>Notes:</para>
        /// <list type="bullet">
        ///   <item><description>The input must contain a valid <b>time-of-day only</b> string.</description></item>
        ///   <item><description>The input may contain a prefix with <c>{sign}{dateOffset}|</c> format.</description></item>
        ///   <item><description>Each field (HH, mm, ss, and ffffff) must be exactly two or six digits respectively.</description></item>
        ///   <item><description>Time values are validated: hours ≤ 23, minutes/seconds ≤ 59.</description></item>
        /// </list>
        ///
        /// <para>Returns a TimeSpan representing the parsed time (relative to midnight or specified date offset).</para>
        /// </summary>
        /// <param name="s">Expected format: <c>[{dateOffset}|]HHmmss.ffffff</c>, e.g. "-1|235959.123456"</param>
        /// <param name="ts">
        /// Output: resulting <see cref="TimeSpan"/> representing the time of day with optional date offset.
        /// </param>
        /// <param name="dateOffset">Additional offset value</param>
        /// <returns>
        /// <c>true</c> if parsing succeeded; <c>false</c> if the format is invalid or out of range.
        /// </returns>
        public static bool TryTimeStr2TimeSpan(string s, out TimeSpan ts, int dateOffset = 0)
        {
            // Validate input: reject null, incorrect length, or non-digit characters.
            // Expected format: "HHmmss.ffffff" (13 characters total).
            if (s == null)
            {
                ts = TimeSpanZero;
                return false;
            }
            // Anything after a second '|' makes Split give more than 2 parts and the parse fail.
            // The offset part must start with a sign, since only then is this branch taken.
            if (s.Length > 0 && (s[0] == '-' || s[0] == '+')) // Parsing with prefix of day offset.
            {
                string[] substr;
                int dayOffset;
                if (!((substr = s.Split('|')).Length == 2))
                { ts = TimeSpanZero; return false; }
                if (!TryParseIntSimple(substr[0], out dayOffset))
                { ts = TimeSpanZero; return false; }
                // The embedded offset adds to the caller's dateOffset; for "-1|..." with
                // dateOffset 0, the result is negative.
                dateOffset += dayOffset;
                s = substr[1];
                if (s == null)
                { ts = TimeSpanZero; return false; }
            }

            if (s.Length != 13 || s[6] != '.') // Expected format: "HHmmss.ffffff" (13 characters total).
            { ts = TimeSpanZero; return false; }
            if (!(IsAsciiDigit(s[0]) && IsAsciiDigit(s[1]) && IsAsciiDigit(s[2]) && IsAsciiDigit(s[3]) &&
                  IsAsciiDigit(s[4]) && IsAsciiDigit(s[5]) &&
                  IsAsciiDigit(s[7]) && IsAsciiDigit(s[8]) && IsAsciiDigit(s[9]) &&
                  IsAsciiDigit(s[10]) && IsAsciiDigit(s[11]) && IsAsciiDigit(s[12])))
            { ts = TimeSpanZero; return false; }

            // Extract and convert each field manually from ASCII.
            int h = (s[0] - '0') * 10 + (s[1] - '0');
            int m = (s[2] - '0') * 10 + (s[3] - '0');
            int sec = (s[4] - '0') * 10 + (s[5] - '0');
            int micro = (s[7] - '0') * 100000 + (s[8] - '0') * 10000 +
                        (s[9] - '0') * 1000 + (s[10] - '0') * 100 +
                        (s[11] - '0') * 10 + (s[12] - '0');

            // Validate the resulting numeric values.
            if (h > 23 || m > 59 || sec > 59)
            { ts = TimeSpanZero; return false; }

            // Construct the 100 ns based timestamp.
            // (Days: 864,000,000,000 ticks; Hours: 36,000,000,000; Minutes: 600,000,000;
            //  Seconds: 10,000,000; Microseconds: micro * 10 = 100ns ticks)
            long ticks = 864000000000L * dateOffset + 36000000000L * h + 600000000L * m + 10000000L * sec + micro * 10L;

            ts = new TimeSpan(ticks);
            return true;
        }

        /// <summary>
        /// Subtracting as uint turns characters below '0' into large values, so one comparison
        /// rejects both sides of the range.
        /// </summary>
        public static bool IsAsciiDigit(char c) => (uint)(c - '0') <= 9;

        /// <summary>
        /// Parses a simple ASCII integer string from a given offset.
        /// Accepts optional '-' or '+' sign, followed by 1 to 9 ASCII digits.
        /// Parsing stops at the first non-digit character.
        /// </summary>
        /// <param name="s">Input string.</param>
        /// <param name="value">Output int.</param>
        /// <param name="offset">
        /// The index at which parsing starts, including the '-' or '+' char if provided.</param>
        /// <returns>True if parsing was successful, false otherwise.</returns>
        public static bool TryParseIntSimple(string s, out int value, int offset = 0)
        {
            value = 0;

            if (string.IsNullOrEmpty(s) || offset < 0 || offset >= s.Length)
                return false;

            int i = offset;
            bool negative = false;

            // Handle optional sign
            if (s[i] == '-')
            {
                negative = true;
                i++;
            }
            else if (s[i] == '+')
            {
                i++;
            }

            if (i >= s.Length)
                return false; // only a sign, no digits

            int result = 0;
            int digitCount = 0;

            for (; i < s.Length; i++)
            {
                int digit = s[i] - '0';
                // Stopping at a non-digit means "12abc" parses as 12; callers that need the whole
                // string consumed must check it themselves.
                if ((uint)digit > 9) // checks for non-digit
                    break;

                digitCount++;
                // Nine digits is at most 999,999,999, so result can never overflow int.
                if (digitCount > 9) // too many digits
                    return false;

                result = result * 10 + digit;
            }

            if (digitCount == 0)
                return false;

            value = negative ? -result : result;
            return true;
        }
    }
}
