/*
 * Builds the string tables behind the daily and weekly harmonic-compliance HTML pages, and reads
 * saved pages back into HarReportData. The public Process methods pick a filler from the limit
 * standard and the harmonic type. Each filler writes a 50-row table and returns it with a
 * header-cell array from ReportConstants and PASS/FAIL strings. Row 0 holds the total distortion
 * (data index 49), and rows 1–49 hold the orders (data index row − 1). The weekly fillers also
 * scan the seven daily reports, found per day by channel ID, to add each row's worst day with a
 * link to that day's page. ReadHarReport wraps the parser and turns any exception into empty data.
 */
using SolmeTo.Shared;
using ElvoVo;
using StringExtensions = ElmeVo.StringExtensions;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SolmeTo.PowerQuality.Reporting.Html
{
    public static partial class HarReport
    {
        /// <summary>
        /// Row count of every compliance table: one total-distortion row plus 49 order rows.
        /// </summary>
        private const int N_HAR_ROWS = 50;
        /// <summary>
        /// Labels are in HarmonicType's declaration order (THD = 0, TRD = 1, TDD = 2), so a type
        /// cast to int indexes its own label.
        /// </summary>
        public static readonly string[] HarmonicTypeStr = new string[3]
        {
      "THD",
      "TRD",
      "TDD"
        };

        /// <summary>
        /// Chooses the daily table layout. IEEE 519 fills THD with the voltage header and TDD with
        /// the current header, and judges both on data99. IEEE 2800 fills only TRD. Any other
        /// standard fills TRD and TDD as current and THD as voltage, without using data99. An
        /// unsupported combination, such as IEEE 2800 with THD, gets the empty layout labelled "-"
        /// with status "N/A".
        /// </summary>
        public static (TableHeaderCell[][] headerCells, string[][] data, string complianceStatus) ProcessHarDataRepCHD(
          HarmonicLimits harmonicLimits,
          HarReport.HarmonicType harType,
          float[][] harData,
          bool[] flags,
          float[] data99)
        {
            // harmonicLimits must be non-null, because its Standard is read before any of the
            // fillers' null checks.
            switch (harmonicLimits.Standard)
            {
                case Limits.StandardType.IEEE519:
                    switch (harType)
                    {
                        case HarReport.HarmonicType.THD:
                            return HarReport.FillRepCHD519(ReportConstants.VoltageR3, "THD", harmonicLimits, harData, flags, data99);
                        case HarReport.HarmonicType.TDD:
                            return HarReport.FillRepCHD519(ReportConstants.CurrentR3, "TDD", harmonicLimits, harData, flags, data99);
                        default:
                            // TRD has no IEEE 519 daily layout, so the 519 table comes back with
                            // only its order labels and an "N/A" status.
                            return HarReport.FillRepCHD519(ReportConstants.EmptyR3, "-", null, null, null, null);
                    }
                case Limits.StandardType.IEEE2800:
                    HarReport.HarmonicType harmonicType;
                    // Only TRD gets past this switch and reaches the filled TRD table below; every
                    // other type returns the empty layout here.
                    switch (harType)
                    {
                        case HarReport.HarmonicType.TRD:
                            harmonicType = harType;
                            break;
                        default:
                            return HarReport.FillRepCHD2800OrCD(ReportConstants.EmptyR2, "-", null, null, null);
                    }
                    switch (harmonicType)
                    {
                        case HarReport.HarmonicType.TRD:
                            return HarReport.FillRepCHD2800OrCD(ReportConstants.CurrentR2, "TRD", harmonicLimits, harData, flags);
                        default:
                            return HarReport.FillRepCHD2800OrCD(ReportConstants.EmptyR2, "-", null, null, null);
                    }
                // Any standard other than IEEE 519 and IEEE 2800 lands here. The filler then uses
                // the CustomerDefined limits, except that NoStandard yields labels only and "N/A".
                default:
                    switch (harType)
                    {
                        case HarReport.HarmonicType.TRD:
                            return HarReport.FillRepCHD2800OrCD(ReportConstants.CurrentR2, "TRD", harmonicLimits, harData, flags);
                        case HarReport.HarmonicType.TDD:
                            return HarReport.FillRepCHD2800OrCD(ReportConstants.CurrentR2, "TDD", harmonicLimits, harData, flags);
                        case HarReport.HarmonicType.THD:
                            return HarReport.FillRepCHD2800OrCD(ReportConstants.VoltageR2, "THD", harmonicLimits, harData, flags);
                        default:
                            return HarReport.FillRepCHD2800OrCD(ReportConstants.EmptyR2, "-", null, null, null);
                    }
            }
        }

        /// <summary>
        /// Fills the 7-column IEEE 519 daily table: label, data99 %, limit %, percent within limit,
        /// PASS/FAIL, maximum % and the time of that maximum. Fractions are scaled by 100 and shown
        /// with three decimals, so 0.0412 becomes "4.120". The status is "FAIL" if any row's data99
        /// value exceeds its limit and "PASS" otherwise. It is "N/A" when any data argument is
        /// null.
        /// </summary>
        private static (TableHeaderCell[][] headerCells, string[][] data, string complianceStatus) FillRepCHD519(
          TableHeaderCell headerCell0,
          string tableCell0,
          HarmonicLimits harmonicLimits,
          float[][] harData,
          bool[] flags,
          float[] data99)
        {
            TableHeaderCell[][] harmonicLimitsDaily = ReportConstants.HeaderCellsIEEE519Daily;
            // Puts the caller's voltage, current or empty header into the first header cell,
            // matching the label given to row 0.
            harmonicLimitsDaily[0][0] = headerCell0;
            string[][] table = new string[50][];
            for (int row_i = 0; row_i < 50; ++row_i)
                table[row_i] = new string[7];
            // Rows 1–49 take their labels from h02_h50 shifted by one, since row 0 is reserved for
            // the total.
            for (int row_i = 1; row_i < 50; ++row_i)
                table[row_i][0] = ReportConstants.h02_h50[row_i - 1];
            // Row 0 gets its label even on the empty path, where the dispatcher passes "-".
            table[0][0] = tableCell0;
            if (harmonicLimits != null && harData != null && flags != null && data99 != null)
            {
                // Starts as PASS. Any failing row, including the total, turns it to FAIL, and
                // nothing sets it back.
                string complianceStatus = "PASS";
                float[] individualHarmonic = harmonicLimits.Ieee519P99Daily.IndividualHarmonic;
                float maxValue;
                int maxIndex;
                // row_i is the table row and order_i the data index one below it, so row 1 reads
                // element 0.
                for (int row_i = 1, order_i = 0; row_i < 50; ++row_i, ++order_i)
                {
                    table[row_i][1] = (data99[order_i] * 100f).ToString("F3");
                    table[row_i][2] = (individualHarmonic[order_i] * 100f).ToString("F3");
                    // Besides its own result, this call outputs the maximum of the order's series
                    // and that sample's index, which columns 5 and 6 use.
                    table[row_i][3] = AppMath.PercentWithinLimitWithFlag(harData[order_i], individualHarmonic[order_i], flags, out maxValue, out maxIndex).ToString("F3");
                    // Compliance is judged on the data99 value, not on the maximum. A value equal
                    // to the limit passes, so 0.050 against a limit of 0.050 gives PASS.
                    if (data99[order_i] > individualHarmonic[order_i])
                    {
                        table[row_i][4] = "FAIL";
                        complianceStatus = "FAIL";
                    }
                    else
                        table[row_i][4] = "PASS";
                    table[row_i][5] = (maxValue * 100f).ToString("F3");
                    // The sample index of the maximum becomes the time string shown in column 6.
                    table[row_i][6] = AppMath.GetTimeFrom28800Daily(maxIndex);
                }
                // The total row reads element 49 of data99 and harData. It is checked against the
                // Distortion limit rather than an individual-harmonic limit.
                float distortion = harmonicLimits.Ieee519P99Daily.Distortion;
                table[0][1] = (data99[49] * 100f).ToString("F3");
                table[0][2] = (distortion * 100f).ToString("F3");
                table[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion, flags, out maxValue, out maxIndex).ToString("F3");
                if (data99[49] > distortion)
                {
                    table[0][4] = "FAIL";
                    complianceStatus = "FAIL";
                }
                else
                    table[0][4] = "PASS";
                table[0][5] = (maxValue * 100f).ToString("F3");
                table[0][6] = AppMath.GetTimeFrom28800Daily(maxIndex);
                return (headerCells: harmonicLimitsDaily, data: table, complianceStatus: complianceStatus);
            }
            // Empty path: order labels and the given row-0 label only.
            return (headerCells: harmonicLimitsDaily, data: table, complianceStatus: "N/A");
        }

        /// <summary>
        /// Fills the 6-column daily table used for IEEE 2800 and any other standard: label, maximum
        /// %, limit %, percent within limit, PASS/FAIL and the time of the maximum. Unlike the IEEE
        /// 519 table, rows are judged on the maximum itself, so one sample above the limit fails
        /// the row. Null input or NoStandard gives labels only and "N/A".
        /// </summary>
        private static (TableHeaderCell[][] headerCells, string[][] data, string complianceStatus) FillRepCHD2800OrCD(
          TableHeaderCell headerCell0,
          string tableCell0,
          HarmonicLimits harmonicLimits,
          float[][] harData,
          bool[] flags)
        {
            TableHeaderCell[][] harmonicLimitsDaily = ReportConstants.HeaderCellsIEEE2800_CD_Daily;
            harmonicLimitsDaily[0][0] = headerCell0;
            string[][] table = new string[50][];
            for (int row_i = 0; row_i < 50; ++row_i)
                table[row_i] = new string[6];
            for (int row_i = 1; row_i < 50; ++row_i)
                table[row_i][0] = ReportConstants.h02_h50[row_i - 1];
            table[0][0] = tableCell0;
            // NoStandard is rejected here, so the limit choice below only has to tell IEEE 2800
            // apart from every other standard.
            if (harmonicLimits != null && harData != null && flags != null && harmonicLimits.Standard != Limits.StandardType.NoStandard)
            {
                string complianceStatus = "PASS";
                // The limit set is chosen once per call: Ieee2800Limits for IEEE 2800 and
                // CustomerDefined for any other standard that passed the check above.
                float[] individualHarmonic = harmonicLimits.Standard == Limits.StandardType.IEEE2800 ? harmonicLimits.Ieee2800Limits.IndividualHarmonic : harmonicLimits.CustomerDefined.IndividualHarmonic;
                float maxValue;
                int maxIndex;
                for (int row_i = 1, order_i = 0; row_i < 50; ++row_i, ++order_i)
                {
                    // Column 3 is computed first because this call produces maxValue, and columns
                    // 1 and 4 need it, so it must stay ahead of them.
                    table[row_i][3] = AppMath.PercentWithinLimitWithFlag(harData[order_i], individualHarmonic[order_i], flags, out maxValue, out maxIndex).ToString("F3");
                    table[row_i][1] = (maxValue * 100f).ToString("F3");
                    table[row_i][2] = (individualHarmonic[order_i] * 100f).ToString("F3");
                    // Equality passes: a maximum exactly at the limit gives PASS.
                    if (maxValue > individualHarmonic[order_i])
                    {
                        table[row_i][4] = "FAIL";
                        complianceStatus = "FAIL";
                    }
                    else
                        table[row_i][4] = "PASS";
                    // The time comes from the same call's maxIndex, so it marks the sample shown
                    // in column 1.
                    table[row_i][5] = AppMath.GetTimeFrom28800Daily(maxIndex);
                }
                // The total row uses index 49 of harData and the Distortion limit from the same
                // limit set chosen above.
                float distortion = harmonicLimits.Standard == Limits.StandardType.IEEE2800 ? harmonicLimits.Ieee2800Limits.Distortion : harmonicLimits.CustomerDefined.Distortion;
                table[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion, flags, out maxValue, out maxIndex).ToString("F3");
                table[0][1] = (maxValue * 100f).ToString("F3");
                table[0][2] = (distortion * 100f).ToString("F3");
                if (maxValue > distortion)
                {
                    table[0][4] = "FAIL";
                    complianceStatus = "FAIL";
                }
                else
                    table[0][4] = "PASS";
                table[0][5] = AppMath.GetTimeFrom28800Daily(maxIndex);
                return (headerCells: harmonicLimitsDaily, data: table, complianceStatus: complianceStatus);
            }
            return (headerCells: harmonicLimitsDaily, data: table, complianceStatus: "N/A");
        }

        /// <summary>
        /// Weekly entry point. It first finds, for each of the seven daily reports in
        /// repDataSetCHD, the index of the channel whose ID equals chID. It then dispatches by
        /// standard and type, like ProcessHarDataRepCHD. IEEE 519 THD is judged on data95, and TDD
        /// on both data95 and data99; other standards use the maxima of harData. repDataSetCHD
        /// needs at least seven entries, one per day counted from tLastSunday.
        /// </summary>
        public static (TableHeaderCell[][] headerCells, string[][] data, string[] complianceStatus, string[] complianceStatusesByDay) ProcessHarDataRepCHW(
          HarReportData.ChannelID chID,
          DateTime tLastSunday,
          HarReportData[] repDataSetCHD,
          HarmonicLimits harmonicLimits,
          HarReport.HarmonicType harType,
          float[][] harData,
          bool[] flags,
          float[] data95 = null,
          float[] data99 = null)
        {
            // Only the date part is kept, so the day offsets, dates and links are built from
            // midnight of that day.
            DateTime date = tLastSunday.Date;
            int[] sectionIndex = new int[7];
            for (int day_i = 0; day_i < 7; ++day_i)
            {
                // A missing daily report marks its day with -1, and every later aggregation skips
                // negative indices.
                if (repDataSetCHD[day_i] == null)
                {
                    sectionIndex[day_i] = -1;
                }
                else
                {
                    sectionIndex[day_i] = -1;
                    // The first channel with a matching ID wins; if none matches, the day stays at
                    // -1.
                    for (int channel_i = 0; channel_i < repDataSetCHD[day_i].Channels.Count; ++channel_i)
                    {
                        if (repDataSetCHD[day_i].Channels[channel_i].ID.Equals(chID))
                        {
                            sectionIndex[day_i] = channel_i;
                            break;
                        }
                    }
                }
            }
            switch (harmonicLimits.Standard)
            {
                case Limits.StandardType.IEEE519:
                    switch (harType)
                    {
                        case HarReport.HarmonicType.THD:
                            return HarReport.FillRepCHW519THD(sectionIndex, date, repDataSetCHD, harmonicLimits, harData, flags, data95);
                        case HarReport.HarmonicType.TDD:
                            return HarReport.FillRepCHW519TDD(sectionIndex, date, repDataSetCHD, harmonicLimits, harData, flags, data95, data99);
                        default:
                            // IEEE 519 has no weekly TRD layout, so the THD filler runs with null
                            // limits and resets its header and row 0 to the empty form.
                            return HarReport.FillRepCHW519THD(sectionIndex, date, repDataSetCHD, null, null, null, null);
                    }
                case Limits.StandardType.IEEE2800:
                    HarReport.HarmonicType harmonicType;
                    switch (harType)
                    {
                        case HarReport.HarmonicType.TRD:
                            harmonicType = harType;
                            break;
                        default:
                            return HarReport.FillRepCHW2800OrCD(sectionIndex, date, ReportConstants.EmptyR2, "-", repDataSetCHD, null, null, null);
                    }
                    switch (harmonicType)
                    {
                        case HarReport.HarmonicType.TRD:
                            return HarReport.FillRepCHW2800OrCD(sectionIndex, date, ReportConstants.CurrentR2, "TRD", repDataSetCHD, harmonicLimits, harData, flags);
                        default:
                            return HarReport.FillRepCHW2800OrCD(sectionIndex, date, ReportConstants.EmptyR2, "-", repDataSetCHD, null, null, null);
                    }
                // Any other standard. FillRepCHW2800OrCD returns the labels-only table with null
                // statuses when the standard is NoStandard.
                default:
                    switch (harType)
                    {
                        case HarReport.HarmonicType.TRD:
                            return HarReport.FillRepCHW2800OrCD(sectionIndex, date, ReportConstants.CurrentR2, "TRD", repDataSetCHD, harmonicLimits, harData, flags);
                        case HarReport.HarmonicType.TDD:
                            return HarReport.FillRepCHW2800OrCD(sectionIndex, date, ReportConstants.CurrentR2, "TDD", repDataSetCHD, harmonicLimits, harData, flags);
                        case HarReport.HarmonicType.THD:
                            return HarReport.FillRepCHW2800OrCD(sectionIndex, date, ReportConstants.VoltageR2, "THD", repDataSetCHD, harmonicLimits, harData, flags);
                        default:
                            return HarReport.FillRepCHW2800OrCD(sectionIndex, date, ReportConstants.EmptyR2, "-", repDataSetCHD, null, null, null);
                    }
            }
        }

        /// <summary>
        /// Fills the 10-column weekly table for IEEE 2800 and other standards. Columns 1–5 mirror
        /// the daily layout, judged on the weekly maximum, with the time taken from
        /// GetTimeFrom1008Weekly relative to tStart. Columns 6–9 come from the daily reports: the
        /// largest daily maximum, its limit, its daily status, and a linked date and time for the
        /// day it occurred. complianceStatus[0] reflects the weekly data and complianceStatus[1]
        /// the daily statuses.
        /// </summary>
        private static (TableHeaderCell[][] headerCells, string[][] data, string[] complianceStatus, string[] complianceStatusesByDay) FillRepCHW2800OrCD(
          int[] sectionIndex,
          DateTime tStart,
          TableHeaderCell headerCell0,
          string tableCell0,
          HarReportData[] repDataSetCHD,
          HarmonicLimits harmonicLimits,
          float[][] harData,
          bool[] flags)
        {
            TableHeaderCell[][] harmonicLimitsWeekly = ReportConstants.HeaderCellsIEEE2800_CD_Weekly;
            harmonicLimitsWeekly[0][0] = headerCell0;
            string[][] table = new string[50][];
            for (int row_i = 0; row_i < 50; ++row_i)
                table[row_i] = new string[10];
            for (int row_i = 1; row_i < 50; ++row_i)
                table[row_i][0] = ReportConstants.h02_h50[row_i - 1];
            table[0][0] = tableCell0;
            if (harmonicLimits != null && harData != null && flags != null && harmonicLimits.Standard != Limits.StandardType.NoStandard)
            {
                string[] complianceStatus = new string[2]
                {
          "PASS",
          "PASS"
                };
                // Slot 0 stays null. Slot 1 is the weekly total row, 2 any weekly order row, 3 the
                // daily total row and 4 any daily order row.
                string[] complianceStatusesByDay = new string[5];
                for (int slot_i = 1; slot_i < complianceStatusesByDay.Length; ++slot_i)
                    complianceStatusesByDay[slot_i] = "PASS";
                float[] individualHarmonic = harmonicLimits.Standard == Limits.StandardType.IEEE2800 ? harmonicLimits.Ieee2800Limits.IndividualHarmonic : harmonicLimits.CustomerDefined.IndividualHarmonic;
                float maxValue;
                int maxIndex;
                for (int row_i = 1, order_i = 0; row_i < 50; ++row_i, ++order_i)
                {
                    table[row_i][3] = AppMath.PercentWithinLimitWithFlag(harData[order_i], individualHarmonic[order_i], flags, out maxValue, out maxIndex).ToString("F3");
                    table[row_i][1] = (maxValue * 100f).ToString("F3");
                    table[row_i][2] = (individualHarmonic[order_i] * 100f).ToString("F3");
                    if (maxValue > individualHarmonic[order_i])
                    {
                        table[row_i][4] = "FAIL";
                        complianceStatus[0] = "FAIL";
                        complianceStatusesByDay[2] = "FAIL";
                    }
                    else
                        table[row_i][4] = "PASS";
                    // maxIndex is turned into a date and time within the week that starts at
                    // tStart.
                    table[row_i][5] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
                }
                float distortion = harmonicLimits.Standard == Limits.StandardType.IEEE2800 ? harmonicLimits.Ieee2800Limits.Distortion : harmonicLimits.CustomerDefined.Distortion;
                table[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion, flags, out maxValue, out maxIndex).ToString("F3");
                table[0][1] = (maxValue * 100f).ToString("F3");
                table[0][2] = (distortion * 100f).ToString("F3");
                if (maxValue > distortion)
                {
                    table[0][4] = "FAIL";
                    complianceStatus[0] = "FAIL";
                    complianceStatusesByDay[1] = "FAIL";
                }
                else
                    table[0][4] = "PASS";
                table[0][5] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
                (string[] dailyMax, string[] limit, string[] status, string[] maxTimeStamp, int[] maxDay) = HarReport.ProcessRepDataSetDailyIEEE2800OrCD(repDataSetCHD, sectionIndex);
                // Dates and links are indexed by day offset from tStart, and every row that points
                // to the same day shares them.
                string[] dayLinks = new string[7];
                string[] dayDates = new string[7];
                for (int day_i = 0; day_i < 7; ++day_i)
                {
                    DateTime dayDate = tStart.AddDays(day_i);
                    dayDates[day_i] = dayDate.ToString("MM/dd/yyyy");
                    // Relative link to the daily compliance page for that date, built from the
                    // date in yyyyMMdd form and Share.RecIdStr.
                    dayLinks[day_i] = "../Daily/" + dayDate.ToString("yyyyMMdd") + "R" + Share.RecIdStr + "DailyHarCompliance.html";
                }
                for (int row_i = 0; row_i < 50; ++row_i)
                {
                    // maxDay holds the worst day's offset, 0–6, which indexes dayDates and
                    // dayLinks.
                    int worstDay_i = maxDay[row_i];
                    // Rows with no usable daily report leave columns 6–9 null.
                    if (worstDay_i >= 0)
                    {
                        table[row_i][6] = dailyMax[row_i];
                        table[row_i][7] = limit[row_i];
                        table[row_i][8] = status[row_i];
                        // Only the first character is checked, so any daily status that doesn't
                        // start with 'P' counts as a failure.
                        if (status[row_i][0] != 'P')
                        {
                            complianceStatus[1] = "FAIL";
                            if (row_i == 0)
                                complianceStatusesByDay[3] = "FAIL";
                            else
                                complianceStatusesByDay[4] = "FAIL";
                        }
                        // The cell joins display text and link target with the "¶a" marker: first
                        // the worst day's date and time, then its daily page.
                        table[row_i][9] = dayDates[worstDay_i] + " " + maxTimeStamp[row_i] + "¶a" + dayLinks[worstDay_i];
                    }
                }
                return (headerCells: harmonicLimitsWeekly, data: table, complianceStatus: complianceStatus, complianceStatusesByDay: complianceStatusesByDay);
            }
            // The empty path returns null statuses, whereas the daily fillers return "N/A".
            return (headerCells: harmonicLimitsWeekly, data: table, complianceStatus: null, complianceStatusesByDay: null);
        }

        /// <summary>
        /// Finds, for each of the 50 rows, the day whose daily table shows the largest maximum. It
        /// returns that day's maximum, limit, status and time strings, which are cells 1, 2, 4 and
        /// 5 of the 6-cell rows FillRepCHD2800OrCD writes. Days with no matching channel, channels
        /// without exactly 50 rows, rows that are null or not 6 cells, and maxima that don't parse
        /// are all skipped. Ties go to the later day because the comparison is &gt;=, so equal
        /// maxima on days 1 and 4 pick day 4.
        /// </summary>
        private static (string[] dailyMax, string[] limit, string[] status, string[] maxTimeStamp, int[] maxDay) ProcessRepDataSetDailyIEEE2800OrCD(
          HarReportData[] repDataSetCHD,
          int[] sectionIndex)
        {
            float[] maxValues = new float[50];
            string[] dailyMax = new string[50];
            string[] limit = new string[50];
            string[] status = new string[50];
            string[] maxTimeStamp = new string[50];
            int[] maxDay = new int[50];
            for (int row_i = 0; row_i < 50; ++row_i)
            {
                // float.MinValue lets the first parsed value win even when it is negative; maxDay
                // -1 marks rows that no day filled.
                maxValues[row_i] = float.MinValue;
                maxDay[row_i] = -1;
            }
            for (int day_i = 0; day_i < 7; ++day_i)
            {
                if (sectionIndex[day_i] >= 0)
                {
                    int channel_i = sectionIndex[day_i];
                    // A channel without exactly 50 rows can't be lined up with the table's rows,
                    // so that whole day is skipped.
                    if (repDataSetCHD[day_i].Channels[channel_i].Rows == null || repDataSetCHD[day_i].Channels[channel_i].Rows.Count != 50)
                        continue;
                    for (int row_i = 0; row_i < 50; ++row_i)
                    {
                        string[] row = repDataSetCHD[day_i].Channels[channel_i].Rows[row_i];
                        if (row != null && row.Length == 6 && float.TryParse(row[1], out float max) && max >= maxValues[row_i])
                        {
                            maxValues[row_i] = max;
                            maxDay[row_i] = day_i;
                            dailyMax[row_i] = row[1];
                            limit[row_i] = row[2];
                            status[row_i] = row[4];
                            maxTimeStamp[row_i] = row[5];
                        }
                    }
                }
            }
            return (dailyMax, limit, status, maxTimeStamp, maxDay);
        }

        /// <summary>
        /// The same scan for IEEE 519 daily tables with 7-cell rows. It tracks two winners per row
        /// independently. One is the day with the largest value in cell 1, kept with its limit and
        /// status. The other is the day with the largest maximum in cell 5, kept with its time from
        /// cell 6. The tuple's fifth element is the maximum string, and ties go to the later day.
        /// </summary>
        private static (string[] p99Value, int[] p99Day, string[] limit, string[] status, string[] maxValue, int[] maxDay, string[] maxTimeStamp) ProcessRepDataSetIEEE519Daily(
          HarReportData[] repDataSetCHD,
          int[] sectionIndex)
        {
            float[] maxP99Values = new float[50];
            string[] p99Value = new string[50];
            int[] p99Day = new int[50];
            string[] limit = new string[50];
            string[] status = new string[50];
            float[] maxValues = new float[50];
            string[] dailyMax = new string[50];
            int[] maxDay = new int[50];
            string[] maxTimeStamp = new string[50];
            for (int row_i = 0; row_i < 50; ++row_i)
            {
                maxP99Values[row_i] = float.MinValue;
                p99Day[row_i] = -1;
                maxValues[row_i] = float.MinValue;
                maxDay[row_i] = -1;
            }
            for (int day_i = 0; day_i < 7; ++day_i)
            {
                if (sectionIndex[day_i] >= 0)
                {
                    int channel_i = sectionIndex[day_i];
                    if (repDataSetCHD[day_i].Channels[channel_i].Rows == null || repDataSetCHD[day_i].Channels[channel_i].Rows.Count != 50)
                        continue;
                    for (int row_i = 0; row_i < 50; ++row_i)
                    {
                        string[] row = repDataSetCHD[day_i].Channels[channel_i].Rows[row_i];
                        // A row whose cell 1 doesn't parse is skipped entirely, so its maximum in
                        // cell 5 is ignored as well.
                        if (row == null || row.Length != 7 || !float.TryParse(row[1], out float p99))
                            continue;
                        if (p99 >= maxP99Values[row_i])
                        {
                            maxP99Values[row_i] = p99;
                            p99Value[row_i] = row[1];
                            p99Day[row_i] = day_i;
                            limit[row_i] = row[2];
                            status[row_i] = row[4];
                        }
                        if (float.TryParse(row[5], out float max) && max >= maxValues[row_i])
                        {
                            maxValues[row_i] = max;
                            dailyMax[row_i] = row[5];
                            maxDay[row_i] = day_i;
                            maxTimeStamp[row_i] = row[6];
                        }
                    }
                }
            }
            return (p99Value, p99Day, limit, status, dailyMax, maxDay, maxTimeStamp);
        }

        /// <summary>
        /// Fills the 13-column IEEE 519 weekly THD table. Columns 1–6 judge data95 against the
        /// Ieee519P95Weekly limits and show the weekly maximum and its time. Columns 7–10 give the
        /// day with the largest daily cell-1 value, with its limit, daily status and linked date.
        /// Columns 11–12 give the largest daily maximum with its linked date and time. The status
        /// slots follow FillRepCHW2800OrCD.
        /// </summary>
        private static (TableHeaderCell[][] headerCells, string[][] data, string[] complianceStatus, string[] complianceStatusesByDay) FillRepCHW519THD(
          int[] sectionIndex,
          DateTime tStart,
          HarReportData[] repDataSetCHD,
          HarmonicLimits harmonicLimits,
          float[][] harData,
          bool[] flags,
          float[] data95)
        {
            TableHeaderCell[][] harmonicLimitsWeeklyThd = ReportConstants.HeaderCellsIEEE519THDWeekly;
            // The header and row 0 start in the voltage/THD form and switch to the empty form at
            // the end if the inputs are missing.
            harmonicLimitsWeeklyThd[0][0] = ReportConstants.VoltageR3;
            string[][] table = new string[50][];
            for (int row_i = 0; row_i < 50; ++row_i)
                table[row_i] = new string[13];
            table[0][0] = "THD";
            for (int row_i = 1; row_i < 50; ++row_i)
                table[row_i][0] = ReportConstants.h02_h50[row_i - 1];
            // data99 isn't needed here; data95 is the weekly value being judged.
            if (harmonicLimits != null && harData != null && flags != null && data95 != null)
            {
                string[] complianceStatus = new string[2]
                {
          "PASS",
          "PASS"
                };
                string[] complianceStatusesByDay = new string[5];
                for (int slot_i = 1; slot_i < complianceStatusesByDay.Length; ++slot_i)
                    complianceStatusesByDay[slot_i] = "PASS";
                float[] individualHarmonic = harmonicLimits.Ieee519P95Weekly.IndividualHarmonic;
                float maxValue;
                int maxIndex;
                for (int row_i = 1, order_i = 0; row_i < 50; ++row_i, ++order_i)
                {
                    table[row_i][1] = (data95[order_i] * 100f).ToString("F3");
                    table[row_i][2] = (individualHarmonic[order_i] * 100f).ToString("F3");
                    table[row_i][3] = AppMath.PercentWithinLimitWithFlag(harData[order_i], individualHarmonic[order_i], flags, out maxValue, out maxIndex).ToString("F3");
                    if (data95[order_i] > individualHarmonic[order_i])
                    {
                        table[row_i][4] = "FAIL";
                        complianceStatus[0] = "FAIL";
                        complianceStatusesByDay[2] = "FAIL";
                    }
                    else
                        table[row_i][4] = "PASS";
                    table[row_i][5] = (maxValue * 100f).ToString("F3");
                    table[row_i][6] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
                }
                float distortion = harmonicLimits.Ieee519P95Weekly.Distortion;
                table[0][1] = (data95[49] * 100f).ToString("F3");
                table[0][2] = (distortion * 100f).ToString("F3");
                table[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion, flags, out maxValue, out maxIndex).ToString("F3");
                if (data95[49] > distortion)
                {
                    table[0][4] = "FAIL";
                    complianceStatus[0] = "FAIL";
                    complianceStatusesByDay[1] = "FAIL";
                }
                else
                    table[0][4] = "PASS";
                table[0][5] = (maxValue * 100f).ToString("F3");
                table[0][6] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
                (string[] p99Value, int[] p99Day, string[] limit, string[] status, string[] dailyMax, int[] maxDay, string[] maxTimeStamp) = HarReport.ProcessRepDataSetIEEE519Daily(repDataSetCHD, sectionIndex);
                string[] dayLinks = new string[7];
                string[] dayDates = new string[7];
                for (int day_i = 0; day_i < 7; ++day_i)
                {
                    DateTime dayDate = tStart.AddDays(day_i);
                    dayDates[day_i] = dayDate.ToString("MM/dd/yyyy");
                    dayLinks[day_i] = "../Daily/" + dayDate.ToString("yyyyMMdd") + "R" + Share.RecIdStr + "DailyHarCompliance.html";
                }
                for (int row_i = 0; row_i < 50; ++row_i)
                {
                    int p99Day_i = p99Day[row_i];
                    // Columns 7–12 stay null for rows that no daily report supplied.
                    if (p99Day_i >= 0)
                    {
                        table[row_i][7] = p99Value[row_i];
                        table[row_i][8] = limit[row_i];
                        table[row_i][9] = status[row_i];
                        if (status[row_i][0] != 'P')
                        {
                            complianceStatus[1] = "FAIL";
                            if (row_i == 0)
                                complianceStatusesByDay[3] = "FAIL";
                            else
                                complianceStatusesByDay[4] = "FAIL";
                        }
                        // Only the date is shown for this day; the time appears with the daily
                        // maximum in column 12.
                        table[row_i][10] = dayDates[p99Day_i] + "¶a" + dayLinks[p99Day_i];
                        int maxDay_i = maxDay[row_i];
                        // The maximum's day is tracked separately and can differ from the day in
                        // column 10. It is shown only when some day's maximum parsed.
                        if (maxDay_i >= 0)
                        {
                            table[row_i][11] = dailyMax[row_i];
                            table[row_i][12] = dayDates[maxDay_i] + " " + maxTimeStamp[row_i] + "¶a" + dayLinks[maxDay_i];
                        }
                    }
                }
                return (headerCells: harmonicLimitsWeeklyThd, data: table, complianceStatus: complianceStatus, complianceStatusesByDay: complianceStatusesByDay);
            }
            // Empty path: the header and row 0 revert to the "-" form, and both status arrays are
            // null.
            harmonicLimitsWeeklyThd[0][0] = ReportConstants.EmptyR3;
            table[0][0] = "-";
            return (headerCells: harmonicLimitsWeeklyThd, data: table, complianceStatus: null, complianceStatusesByDay: null);
        }

        /// <summary>
        /// Fills the 17-column IEEE 519 weekly TDD table. Columns 1–4 judge data95 against
        /// Ieee519P95Weekly. Columns 5–10 judge data99 against Ieee519P99Weekly and add the weekly
        /// maximum and its time. Columns 11–16 hold the daily aggregation, as in the THD table.
        /// There is no empty path: harmonicLimits, harData, flags, data95 and data99 must all be
        /// non-null, and the dispatcher passes them unchecked.
        /// </summary>
        private static (TableHeaderCell[][] headerCells, string[][] data, string[] complianceStatus, string[] complianceStatusesByDay) FillRepCHW519TDD(
          int[] sectionIndex,
          DateTime tStart,
          HarReportData[] repDataSetCHD,
          HarmonicLimits harmonicLimits,
          float[][] harData,
          bool[] flags,
          float[] data95,
          float[] data99)
        {
            TableHeaderCell[][] harmonicLimitsWeeklyTdd = ReportConstants.HeaderCellsIEEE519TDDWeekly;
            harmonicLimitsWeeklyTdd[0][0] = ReportConstants.CurrentR3;
            string[][] table = new string[50][];
            for (int row_i = 0; row_i < 50; ++row_i)
                table[row_i] = new string[17];
            table[0][0] = "TDD";
            for (int row_i = 1; row_i < 50; ++row_i)
                table[row_i][0] = ReportConstants.h02_h50[row_i - 1];
            string[] complianceStatus = new string[2]
            {
        "PASS",
        "PASS"
            };
            // Seven slots, with slot 0 left null. Slots 1 and 2 are the data95 total and order
            // rows, 3 and 4 the data99 total and order rows, and 5 and 6 the daily total and order
            // rows.
            string[] complianceStatusesByDay = new string[7];
            for (int slot_i = 1; slot_i < complianceStatusesByDay.Length; ++slot_i)
                complianceStatusesByDay[slot_i] = "PASS";
            float[] individualHarmonic95 = harmonicLimits.Ieee519P95Weekly.IndividualHarmonic;
            for (int row_i = 1, order_i = 0; row_i < 50; ++row_i, ++order_i)
            {
                table[row_i][1] = (data95[order_i] * 100f).ToString("F3");
                table[row_i][2] = (individualHarmonic95[order_i] * 100f).ToString("F3");
                // The overload without out parameters is used because the data95 part shows no
                // maximum or time.
                table[row_i][3] = AppMath.PercentWithinLimitWithFlag(harData[order_i], individualHarmonic95[order_i], flags).ToString("F3");
                if (data95[order_i] > individualHarmonic95[order_i])
                {
                    table[row_i][4] = "FAIL";
                    complianceStatus[0] = "FAIL";
                    complianceStatusesByDay[2] = "FAIL";
                }
                else
                    table[row_i][4] = "PASS";
            }
            float distortion95 = harmonicLimits.Ieee519P95Weekly.Distortion;
            table[0][1] = (data95[49] * 100f).ToString("F3");
            table[0][2] = (distortion95 * 100f).ToString("F3");
            table[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion95, flags).ToString("F3");
            if (data95[49] > distortion95)
            {
                table[0][4] = "FAIL";
                complianceStatus[0] = "FAIL";
                complianceStatusesByDay[1] = "FAIL";
            }
            else
                table[0][4] = "PASS";
            // complianceStatus[0] collects failures from both the data95 and the data99 checks.
            float[] individualHarmonic99 = harmonicLimits.Ieee519P99Weekly.IndividualHarmonic;
            float maxValue;
            int maxIndex;
            for (int row_i = 1, order_i = 0; row_i < 50; ++row_i, ++order_i)
            {
                table[row_i][5] = (data99[order_i] * 100f).ToString("F3");
                table[row_i][6] = (individualHarmonic99[order_i] * 100f).ToString("F3");
                table[row_i][7] = AppMath.PercentWithinLimitWithFlag(harData[order_i], individualHarmonic99[order_i], flags, out maxValue, out maxIndex).ToString("F3");
                if (data99[order_i] > individualHarmonic99[order_i])
                {
                    table[row_i][8] = "FAIL";
                    complianceStatus[0] = "FAIL";
                    // Order-row failures of the data99 check go to slot 4; a total-row failure
                    // goes to slot 3.
                    complianceStatusesByDay[4] = "FAIL";
                }
                else
                    table[row_i][8] = "PASS";
                table[row_i][9] = (maxValue * 100f).ToString("F3");
                table[row_i][10] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
            }
            float distortion99 = harmonicLimits.Ieee519P99Weekly.Distortion;
            table[0][5] = (data99[49] * 100f).ToString("F3");
            table[0][6] = (distortion99 * 100f).ToString("F3");
            table[0][7] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion99, flags, out maxValue, out maxIndex).ToString("F3");
            if (data99[49] > distortion99)
            {
                table[0][8] = "FAIL";
                complianceStatus[0] = "FAIL";
                complianceStatusesByDay[3] = "FAIL";
            }
            else
                table[0][8] = "PASS";
            table[0][9] = (maxValue * 100f).ToString("F3");
            table[0][10] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
            (string[] p99Value, int[] p99Day, string[] limit, string[] status, string[] dailyMax, int[] maxDay, string[] maxTimeStamp) = HarReport.ProcessRepDataSetIEEE519Daily(repDataSetCHD, sectionIndex);
            string[] dayLinks = new string[7];
            string[] dayDates = new string[7];
            for (int day_i = 0; day_i < 7; ++day_i)
            {
                DateTime dayDate = tStart.AddDays(day_i);
                dayDates[day_i] = dayDate.ToString("MM/dd/yyyy");
                dayLinks[day_i] = "../Daily/" + dayDate.ToString("yyyyMMdd") + "R" + Share.RecIdStr + "DailyHarCompliance.html";
            }
            for (int row_i = 0; row_i < 50; ++row_i)
            {
                int p99Day_i = p99Day[row_i];
                if (p99Day_i >= 0)
                {
                    table[row_i][11] = p99Value[row_i];
                    table[row_i][12] = limit[row_i];
                    table[row_i][13] = status[row_i];
                    if (status[row_i][0] != 'P')
                    {
                        complianceStatus[1] = "FAIL";
                        if (row_i == 0)
                            complianceStatusesByDay[5] = "FAIL";
                        else
                            complianceStatusesByDay[6] = "FAIL";
                    }
                    // Columns 14 and 16 use the same "¶a" form of display text plus link as the
                    // other weekly tables.
                    table[row_i][14] = dayDates[p99Day_i] + "¶a" + dayLinks[p99Day_i];
                    int maxDay_i = maxDay[row_i];
                    if (maxDay_i >= 0)
                    {
                        table[row_i][15] = dailyMax[row_i];
                        table[row_i][16] = dayDates[maxDay_i] + " " + maxTimeStamp[row_i] + "¶a" + dayLinks[maxDay_i];
                    }
                }
            }
            return (headerCells: harmonicLimitsWeeklyTdd, data: table, complianceStatus: complianceStatus, complianceStatusesByDay: complianceStatusesByDay);
        }

        /// <summary>
        /// Builds a statistics table from harData, whose last element is the row labelled
        /// harTypeStr; the other elements are orders starting at 2, so data index 3 is labelled
        /// "Order-5". Each row gets the minimum, average, maximum and p99Data values, plus p95Data
        /// when given, as percentages. It also returns the data indices (not order numbers) of the
        /// orders with the largest maximum and the largest range, with those values as unscaled
        /// fractions. The last element is excluded from both searches.
        /// </summary>
        public static (string[][] strData, int orderMax, float largestMax, int orderRange, float largestRange) ProcessHarDataVSTHD_STHW(
          float[][] harData,
          float[] p99Data,
          string harTypeStr,
          float[] p95Data = null)
        {
            int length = harData.Length;
            // With a single-element harData the loop doesn't run, so orderMax and orderRange are 0
            // and both largest values stay float.MinValue.
            int total_i = length - 1;
            string[][] table = new string[length][];
            int maxOrder_i = 0;
            float largestMax = float.MinValue;
            int rangeOrder_i = 0;
            float largestRange = float.MinValue;
            for (int order_i = 0; order_i < total_i; ++order_i)
            {
                (float max, float min, float avg) = AppMath.GetStats(harData[order_i]);
                // The range is the maximum minus the minimum. The order with the largest range is
                // returned as orderRange.
                float range = max - min;
                // The strict comparison keeps the earliest order on ties, as does the range check
                // below.
                if (max > largestMax)
                {
                    largestMax = max;
                    maxOrder_i = order_i;
                }
                if (range > largestRange)
                {
                    largestRange = range;
                    rangeOrder_i = order_i;
                }
                // Rows have six cells when p95Data is given and five otherwise: label, minimum,
                // average, maximum, P99 and the optional P95, all in percent.
                if (p95Data != null)
                    table[order_i] = new string[6]
                    {
            "Order-" + (order_i + 2),
            (min * 100f).ToString("F3"),
            (avg * 100f).ToString("F3"),
            (max * 100f).ToString("F3"),
            (p99Data[order_i] * 100f).ToString("F3"),
            (p95Data[order_i] * 100f).ToString("F3")
                    };
                else
                    table[order_i] = new string[5]
                    {
            "Order-" + (order_i + 2),
            (min * 100f).ToString("F3"),
            (avg * 100f).ToString("F3"),
            (max * 100f).ToString("F3"),
            (p99Data[order_i] * 100f).ToString("F3")
                    };
            }
            (float totalMax, float totalMin, float totalAvg) = AppMath.GetStats(harData[total_i]);
            if (p95Data != null)
                table[total_i] = new string[6]
                {
          harTypeStr,
          (totalMin * 100f).ToString("F3"),
          (totalAvg * 100f).ToString("F3"),
          (totalMax * 100f).ToString("F3"),
          (p99Data[total_i] * 100f).ToString("F3"),
          (p95Data[total_i] * 100f).ToString("F3")
                };
            else
                table[total_i] = new string[5]
                {
          harTypeStr,
          (totalMin * 100f).ToString("F3"),
          (totalAvg * 100f).ToString("F3"),
          (totalMax * 100f).ToString("F3"),
          (p99Data[total_i] * 100f).ToString("F3")
                };
            return (strData: table, orderMax: maxOrder_i, largestMax: largestMax, orderRange: rangeOrder_i, largestRange: largestRange);
        }

        /// <summary>
        /// Parses a saved harmonic HTML report into channels. It returns 1 when the file is missing
        /// or its text is under 100 characters, and 0 otherwise. reportData is a new HarReportData
        /// either way, so callers never receive null. Each section that passes its checks adds one
        /// channel with its tnAn string, JSON rows, links, heading text, harmonic type and
        /// standard.
        /// </summary>
        private static int TryReadHarReport(string fPath, out HarReportData reportData)
        {
            reportData = new HarReportData();
            if (!File.Exists(fPath))
                return 1;
            // Reads with FileShare.ReadWrite through the retry helper, so a file that is still
            // open for writing can be read.
            string input = Share.ReadAllTextWithRetry(fPath, FileShare.ReadWrite, 150, 50);
            if (input.Length < 100)
                return 1;
            ReportParser reportParser = new ReportParser(input);
            // At most 2999 sections are examined. A false from NextSection means there is a
            // section to process, and true ends the loop.
            for (int section_i = 1; section_i < 3000; ++section_i)
            {
                if (!reportParser.NextSection())
                {
                    // Sections under 100 characters or without H2 text are skipped.
                    if (reportParser.SectionLength >= 100)
                    {
                        string h2Text = reportParser.GetH2Text();
                        if (!string.IsNullOrEmpty(h2Text))
                        {
                            // The section's comment variables are tried first, where a result >= 0
                            // means they were found. Otherwise the tnAn string is parsed from the
                            // H2 text, with harTypeStr and standard left as the first call set
                            // them.
                            if (reportParser.TryGetVariablesFromComment(out string tnAnStr, out string harTypeStr, out Limits.StandardType standard) >= 0 || ReportParser.TryGetTnAnStrFromH2Text(h2Text, out tnAnStr) == 0)
                            {
                                // With no type from the comment, the type is inferred from the
                                // <thead> text: TRD if present, otherwise TDD, otherwise THD.
                                if (string.IsNullOrEmpty(harTypeStr))
                                {
                                    (int start, int end) = reportParser.GetTagTextIndex("<thead>", "</thead>", reportParser.I2);
                                    // If end < start, the section has no usable <thead> pair and
                                    // is skipped.
                                    if (end >= start)
                                    {
                                        // Moves I2 eight characters past end, the length of
                                        // "</thead>", so the JSON search below starts after the
                                        // header.
                                        reportParser.SetI2(end + 8);
                                        harTypeStr = StringExtensions.IndexOf_SE(input, "TRD", start, end) >= 0 ? "TRD" : (StringExtensions.IndexOf_SE(input, "TDD", start, end) >= 0 ? "TDD" : "THD");
                                    }
                                    else
                                        continue;
                                }
                                string[][] jsonData = reportParser.GetJsonData(reportParser.I2, -1);
                                // A section with no JSON rows adds no channel.
                                if (jsonData != null && jsonData.Length != 0)
                                {
                                    string[] jsonLink = reportParser.GetJsonLink(-1, -1);
                                    reportData.AddChannel(tnAnStr, jsonData, jsonLink, h2Text, HarReport.GetHarmonicType(harTypeStr), standard);
                                }
                            }
                        }
                    }
                }
                else
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Returns the parsed report. When any exception occurs it logs it and returns an empty
        /// HarReportData instead, dropping any channels already read. The return code is ignored,
        /// so a missing or too-short file also yields empty data.
        /// </summary>
        public static HarReportData ReadHarReport(string fPath)
        {
            HarReportData reportData;
            try
            {
                HarReport.TryReadHarReport(fPath, out reportData);
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex, "", false, "ReadHarReport");
                return new HarReportData();
            }
            return reportData;
        }
    }
}
