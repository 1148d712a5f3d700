// Stand-in for GSF.COMTRADE (Grid Solutions Framework COMTRADE reader). A small reader of the
// IEEE C37.111 (1991/1999/2013) cfg file and its ASCII, BINARY, BINARY32 or FLOAT32 dat file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GSF.COMTRADE
{
    public class AnalogChannel
    {
        public string Name { get; set; }
        public string CircuitComponent { get; set; }
        public string Units { get; set; }
        internal double Multiplier { get; set; } = 1.0;
        internal double Adder { get; set; }
        public double PrimaryRatio { get; set; } = 1.0;
        public double SecondaryRatio { get; set; } = 1.0;
    }

    public class SampleRate
    {
        public double Rate { get; set; }
        internal long EndSample { get; set; }
    }

    public struct Timestamp
    {
        /// <summary>Ticks of the time written in the cfg.</summary>
        public long Value { get; set; }
    }

    /// <summary>
    /// The cfg file. Lines: station,id[,rev year] / TT,##A,##D / one line per analog then digital
    /// channel / line frequency / nrates / rate,endsamp per rate (one "0,endsamp" line when nrates
    /// is 0) / start time / trigger time / file type, then lines this reader does not need.
    /// </summary>
    public class Schema
    {
        /// <summary>
        /// With relaxed validation a total channel count that does not match ##A + ##D is
        /// accepted; otherwise it throws.
        /// </summary>
        public Schema(string fileName, bool useRelaxedValidation)
        {
            string[] lines = File.ReadAllLines(fileName).Where(line => line.Trim().Length > 0).ToArray();
            int n = 0;

            n++; // station name, device id, revision year

            string[] counts = Fields(lines[n++]);
            int total = Count(counts[0]);
            int nAnalog = Count(counts[1]);
            int nDigital = Count(counts[2]);
            if (total != nAnalog + nDigital && !useRelaxedValidation)
                throw new InvalidDataException($"Total channel count {total} is not {nAnalog} analog + {nDigital} digital.");

            AnalogChannels = new AnalogChannel[nAnalog];
            for (int i = 0; i < nAnalog; i++)
            {
                string[] f = Fields(lines[n++]);
                AnalogChannels[i] = new AnalogChannel
                {
                    Name = Field(f, 1),
                    CircuitComponent = Field(f, 3),
                    Units = Field(f, 4),
                    Multiplier = Number(f, 5, 1.0),
                    Adder = Number(f, 6, 0.0),
                    PrimaryRatio = Number(f, 10, 1.0),
                    SecondaryRatio = Number(f, 11, 1.0)
                };
            }

            DigitalChannelCount = nDigital;
            n += nDigital;

            NominalFrequency = Number(Fields(lines[n++]), 0, 0.0);

            int nRates = Count(Fields(lines[n++])[0]);
            SampleRates = new SampleRate[Math.Max(nRates, 1)];
            for (int i = 0; i < SampleRates.Length; i++)
            {
                string[] f = Fields(lines[n++]);
                SampleRates[i] = new SampleRate { Rate = Number(f, 0, 0.0), EndSample = long.Parse(f[1], CultureInfo.InvariantCulture) };
            }
            TotalSamples = SampleRates[SampleRates.Length - 1].EndSample;

            StartTime = ParseTime(lines[n++]);
            n++; // trigger time
            FileType = lines[n++].Trim().ToUpperInvariant();
            if (FileType != "ASCII" && FileType != "BINARY" && FileType != "BINARY32" && FileType != "FLOAT32")
                throw new InvalidDataException("Unknown data file type: " + FileType);
        }

        public AnalogChannel[] AnalogChannels { get; }
        internal int DigitalChannelCount { get; }
        public double NominalFrequency { get; }
        public SampleRate[] SampleRates { get; }
        public long TotalSamples { get; }
        public Timestamp StartTime { get; }
        internal string FileType { get; }

        /// <summary>Digital states are packed 16 to a word in binary dat files.</summary>
        internal int DigitalWords => (DigitalChannelCount + 15) / 16;

        /// <summary>
        /// 1999 and later: dd/mm/yyyy,hh:mm:ss.ssssss; 1991: mm/dd/yy,hh:mm:ss.ssssss, told apart
        /// by the digits of the year. The fraction may have any number of digits.
        /// </summary>
        private static Timestamp ParseTime(string line)
        {
            string[] f = Fields(line);
            string[] date = f[0].Split('/');
            string[] time = f[1].Split(':');
            bool isDayFirst = date[2].Length == 4;
            int day = int.Parse(isDayFirst ? date[0] : date[1], CultureInfo.InvariantCulture);
            int month = int.Parse(isDayFirst ? date[1] : date[0], CultureInfo.InvariantCulture);
            int year = int.Parse(date[2], CultureInfo.InvariantCulture);
            if (!isDayFirst)
                year += 1900;
            double seconds = double.Parse(time[2], CultureInfo.InvariantCulture);
            DateTime value = new DateTime(year, month, day, int.Parse(time[0], CultureInfo.InvariantCulture), int.Parse(time[1], CultureInfo.InvariantCulture), 0)
                .AddTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
            return new Timestamp { Value = value.Ticks };
        }

        private static string[] Fields(string line) => line.Split(',').Select(field => field.Trim()).ToArray();

        private static string Field(string[] fields, int index) => index < fields.Length ? fields[index] : "";

        private static double Number(string[] fields, int index, double missing)
        {
            return index < fields.Length && fields[index].Length > 0 ? double.Parse(fields[index], NumberStyles.Float, CultureInfo.InvariantCulture) : missing;
        }

        /// <summary>Counts come as "12", "12A" or "12D".</summary>
        private static int Count(string field) => int.Parse(field.TrimEnd('A', 'D', 'a', 'd'), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads the dat file one sample at a time, skipping its sample number and time stamp. Values
    /// holds the analog values (a * x + b from the cfg) followed by one 0/1 value per digital
    /// channel.
    /// </summary>
    public class Parser : IDisposable
    {
        private Stream _stream;
        private BinaryReader _binary;
        private StreamReader _text;

        public Schema Schema { get; set; }

        public string FileName { get; set; }

        public double[] Values { get; private set; }

        public void OpenFiles()
        {
            _stream = File.OpenRead(FileName);
            if (Schema.FileType == "ASCII")
                _text = new StreamReader(_stream);
            else
                _binary = new BinaryReader(_stream);
        }

        /// <summary>Returns false at the end of the file, a partial last row included.</summary>
        public bool ReadNext()
        {
            int nAnalog = Schema.AnalogChannels.Length;
            double[] raw = new double[nAnalog];
            int[] digital = new int[Schema.DigitalChannelCount];

            if (_text != null)
            {
                string line;
                do
                {
                    line = _text.ReadLine();
                    if (line == null)
                        return false;
                } while (line.Trim().Length == 0);

                string[] f = line.Split(',');
                for (int i = 0; i < nAnalog; i++)
                    raw[i] = double.Parse(f[2 + i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                for (int i = 0; i < digital.Length; i++)
                    digital[i] = int.Parse(f[2 + nAnalog + i].Trim(), CultureInfo.InvariantCulture);
            }
            else
            {
                int valueSize = Schema.FileType == "BINARY" ? 2 : 4;
                int rowSize = 8 + valueSize * nAnalog + 2 * Schema.DigitalWords;
                byte[] row = _binary.ReadBytes(rowSize);
                if (row.Length < rowSize)
                    return false;

                for (int i = 0; i < nAnalog; i++)
                {
                    int offset = 8 + valueSize * i;
                    if (Schema.FileType == "BINARY")
                        raw[i] = BitConverter.ToInt16(row, offset);
                    else if (Schema.FileType == "BINARY32")
                        raw[i] = BitConverter.ToInt32(row, offset);
                    else
                        raw[i] = BitConverter.ToSingle(row, offset);
                }
                int digitalOffset = 8 + valueSize * nAnalog;
                for (int i = 0; i < digital.Length; i++)
                    digital[i] = (BitConverter.ToUInt16(row, digitalOffset + 2 * (i / 16)) >> (i % 16)) & 1;
            }

            Values = new double[nAnalog + digital.Length];
            for (int i = 0; i < nAnalog; i++)
                Values[i] = raw[i] * Schema.AnalogChannels[i].Multiplier + Schema.AnalogChannels[i].Adder;
            for (int i = 0; i < digital.Length; i++)
                Values[nAnalog + i] = digital[i];
            return true;
        }

        public void Dispose()
        {
            _text?.Dispose();
            _binary?.Dispose();
            _stream?.Dispose();
        }
    }
}
