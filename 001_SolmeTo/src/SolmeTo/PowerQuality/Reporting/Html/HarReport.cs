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
        /// Tables have fifty rows: row 0 is the total distortion and rows 1 to 49 are orders 2 to
        /// 50.
        /// </summary>
        private const int N_HAR_ROWS = 50;
        /// <summary>
        /// Indexed by HarmonicType: THD 0, TRD 1, TDD 2.
        /// </summary>
        public static readonly string[] HarmonicTypeStr = new string[3]
        {
      "THD",
      "TRD",
      "TDD"
        };

        /// <summary>
        /// Builds one daily table of 50 rows. Row 0 is the total distortion (element 49), and rows
        /// 1 to 49 hold elements 0 to 48, orders 2 to 50. Fractions are shown as percent with three
        /// decimals, so 0.0412 becomes "4.120".
        /// </summary>
        public static (TableHeaderCell[][] headerCells, string[][] data, string complianceStatus) ProcessHarDataRepCHD(
          HarmonicLimits harmonicLimits,
          HarReport.HarmonicType harType,
          float[][] harData,
          bool[] flags,
          float[] data99)
        {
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
                            return HarReport.FillRepCHD519(ReportConstants.EmptyR3, "-", null, null, null, null);
                    }
                // Under IEEE 2800 only TRD has a table; THD and TDD get an empty one with status
                // "N/A".
                case Limits.StandardType.IEEE2800:
                    HarReport.HarmonicType harmonicType;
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
                // Customer-defined and other standards use the 2800-style layout for all three
                // types, and NoStandard yields "N/A".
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
        /// Seven columns: label, P99 %, limit %, percent within limit, PASS/FAIL, maximum % and
        /// time of maximum. The status follows the P99 value, not the maximum.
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
            harmonicLimitsDaily[0][0] = headerCell0;
            string[][] strArray = new string[50][];
            for (int index = 0; index < 50; ++index)
                strArray[index] = new string[7];
            for (int index = 1; index < 50; ++index)
                strArray[index][0] = ReportConstants.h02_h50[index - 1];
            strArray[0][0] = tableCell0;
            // Unless every input is given, only the labels are filled and the status is "N/A".
            if (harmonicLimits != null && harData != null && flags != null && data99 != null)
            {
                string complianceStatus = "PASS";
                float[] individualHarmonic1 = harmonicLimits.Ieee519P99Daily.IndividualHarmonic;
                float maxValue;
                int maxIndex;
                // index2 is the table row and index1 the data index one below it, so row 1 reads
                // element 0.
                for (int index2 = 1, index1 = 0; index2 < 50; ++index2, ++index1)
                {
                    strArray[index2][1] = (data99[index1] * 100f).ToString("F3");
                    strArray[index2][2] = (individualHarmonic1[index1] * 100f).ToString("F3");
                    strArray[index2][3] = AppMath.PercentWithinLimitWithFlag(harData[index1], individualHarmonic1[index1], flags, out maxValue, out maxIndex).ToString("F3");
                    // Only a value strictly above the limit fails, so one equal to the limit
                    // passes.
                    if (data99[index1] > individualHarmonic1[index1])
                    {
                        strArray[index2][4] = "FAIL";
                        complianceStatus = "FAIL";
                    }
                    else
                        strArray[index2][4] = "PASS";
                    strArray[index2][5] = (maxValue * 100f).ToString("F3");
                    strArray[index2][6] = AppMath.GetTimeFrom28800Daily(maxIndex);
                }
                // Row 0 is filled last, from element 49, the total distortion.
                float distortion = harmonicLimits.Ieee519P99Daily.Distortion;
                strArray[0][1] = (data99[49] * 100f).ToString("F3");
                strArray[0][2] = (distortion * 100f).ToString("F3");
                strArray[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion, flags, out maxValue, out maxIndex).ToString("F3");
                if (data99[49] > distortion)
                {
                    strArray[0][4] = "FAIL";
                    complianceStatus = "FAIL";
                }
                else
                    strArray[0][4] = "PASS";
                strArray[0][5] = (maxValue * 100f).ToString("F3");
                strArray[0][6] = AppMath.GetTimeFrom28800Daily(maxIndex);
                return (headerCells: harmonicLimitsDaily, data: strArray, complianceStatus: complianceStatus);
            }
            return (headerCells: harmonicLimitsDaily, data: strArray, complianceStatus: "N/A");
        }

        /// <summary>
        /// Six columns: label, maximum %, limit %, percent within limit, PASS/FAIL and time of
        /// maximum. Here the status is judged on the maximum, not a percentile.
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
            string[][] strArray = new string[50][];
            for (int index = 0; index < 50; ++index)
                strArray[index] = new string[6];
            for (int index = 1; index < 50; ++index)
                strArray[index][0] = ReportConstants.h02_h50[index - 1];
            strArray[0][0] = tableCell0;
            if (harmonicLimits != null && harData != null && flags != null && harmonicLimits.Standard != Limits.StandardType.NoStandard)
            {
                string complianceStatus = "PASS";
                float[] individualHarmonic = harmonicLimits.Standard == Limits.StandardType.IEEE2800 ? harmonicLimits.Ieee2800Limits.IndividualHarmonic : harmonicLimits.CustomerDefined.IndividualHarmonic;
                float maxValue;
                int maxIndex;
                for (int index2 = 1, index1 = 0; index2 < 50; ++index2, ++index1)
                {
                    // The percent-within-limit call has to run before columns 1 and 5 are filled,
                    // because it is what sets maxValue and maxIndex for this order.
                    strArray[index2][3] = AppMath.PercentWithinLimitWithFlag(harData[index1], individualHarmonic[index1], flags, out maxValue, out maxIndex).ToString("F3");
                    strArray[index2][1] = (maxValue * 100f).ToString("F3");
                    strArray[index2][2] = (individualHarmonic[index1] * 100f).ToString("F3");
                    if (maxValue > individualHarmonic[index1])
                    {
                        strArray[index2][4] = "FAIL";
                        complianceStatus = "FAIL";
                    }
                    else
                        strArray[index2][4] = "PASS";
                    strArray[index2][5] = AppMath.GetTimeFrom28800Daily(maxIndex);
                }
                float distortion = harmonicLimits.Standard == Limits.StandardType.IEEE2800 ? harmonicLimits.Ieee2800Limits.Distortion : harmonicLimits.CustomerDefined.Distortion;
                strArray[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion, flags, out maxValue, out maxIndex).ToString("F3");
                strArray[0][1] = (maxValue * 100f).ToString("F3");
                strArray[0][2] = (distortion * 100f).ToString("F3");
                if (maxValue > distortion)
                {
                    strArray[0][4] = "FAIL";
                    complianceStatus = "FAIL";
                }
                else
                    strArray[0][4] = "PASS";
                strArray[0][5] = AppMath.GetTimeFrom28800Daily(maxIndex);
                return (headerCells: harmonicLimitsDaily, data: strArray, complianceStatus: complianceStatus);
            }
            return (headerCells: harmonicLimitsDaily, data: strArray, complianceStatus: "N/A");
        }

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
            // The time of day is dropped so that every date, file name and time lookup starts from
            // midnight.
            DateTime date = tLastSunday.Date;
            // Holds, for each of the 7 days, the position of chID among that day's channels, or -1
            // when the day's report is missing or lacks the channel. repDataSetCHD must hold at
            // least 7 entries.
            int[] sectionIndex = new int[7];
            for (int index1 = 0; index1 < 7; ++index1)
            {
                if (repDataSetCHD[index1] == null)
                {
                    sectionIndex[index1] = -1;
                }
                else
                {
                    sectionIndex[index1] = -1;
                    for (int index2 = 0; index2 < repDataSetCHD[index1].Channels.Count; ++index2)
                    {
                        if (repDataSetCHD[index1].Channels[index2].ID.Equals(chID))
                        {
                            sectionIndex[index1] = index2;
                            break;
                        }
                    }
                }
            }
            // A standard and type pair with no table of its own still returns one, with labels
            // only and null statuses.
            switch (harmonicLimits.Standard)
            {
                case Limits.StandardType.IEEE519:
                    switch (harType)
                    {
                        case HarReport.HarmonicType.THD:
                            return HarReport.FillRepCHW519THD(sectionIndex, date, repDataSetCHD, harmonicLimits, harData, flags, data95);
                        case HarReport.HarmonicType.TDD:
                            // This path reads harmonicLimits, harData, flags, data95 and data99
                            // without null checks, so all five must be given.
                            return HarReport.FillRepCHW519TDD(sectionIndex, date, repDataSetCHD, harmonicLimits, harData, flags, data95, data99);
                        default:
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
                // Customer-defined limits, and any other standard, use the 2800-style layout. With
                // NoStandard the table holds labels only.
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
        /// Ten columns. Columns 0 to 5 match the daily 2800-style table but cover the week. Columns
        /// 6 to 9 come from the worst day's saved page: its cells 1, 2 and 4, then date, time and
        /// link.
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
            string[][] strArray = new string[50][];
            for (int index = 0; index < 50; ++index)
                strArray[index] = new string[10];
            for (int index = 1; index < 50; ++index)
                strArray[index][0] = ReportConstants.h02_h50[index - 1];
            strArray[0][0] = tableCell0;
            if (harmonicLimits != null && harData != null && flags != null && harmonicLimits.Standard != Limits.StandardType.NoStandard)
            {
                // Slot 0 judges the weekly data and slot 1 the worst daily results.
                string[] complianceStatus = new string[2]
                {
          "PASS",
          "PASS"
                };
                // Slot 0 is left null. Slot 1 marks a failed weekly total, 2 a failed weekly
                // order, 3 a failed worst-day total and 4 a failed worst-day order.
                string[] complianceStatusesByDay = new string[5];
                for (int index = 1; index < complianceStatusesByDay.Length; ++index)
                    complianceStatusesByDay[index] = "PASS";
                // IEEE 2800 uses Ieee2800Limits, and every other standard that reaches here uses
                // CustomerDefined.
                float[] individualHarmonic = harmonicLimits.Standard == Limits.StandardType.IEEE2800 ? harmonicLimits.Ieee2800Limits.IndividualHarmonic : harmonicLimits.CustomerDefined.IndividualHarmonic;
                float maxValue;
                int maxIndex;
                for (int index2 = 1, index1 = 0; index2 < 50; ++index2, ++index1)
                {
                    // As in the daily table, this call sets maxValue and maxIndex, which columns
                    // 1, 4 and 5 then read.
                    strArray[index2][3] = AppMath.PercentWithinLimitWithFlag(harData[index1], individualHarmonic[index1], flags, out maxValue, out maxIndex).ToString("F3");
                    strArray[index2][1] = (maxValue * 100f).ToString("F3");
                    strArray[index2][2] = (individualHarmonic[index1] * 100f).ToString("F3");
                    if (maxValue > individualHarmonic[index1])
                    {
                        strArray[index2][4] = "FAIL";
                        complianceStatus[0] = "FAIL";
                        complianceStatusesByDay[2] = "FAIL";
                    }
                    else
                        strArray[index2][4] = "PASS";
                    strArray[index2][5] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
                }
                float distortion = harmonicLimits.Standard == Limits.StandardType.IEEE2800 ? harmonicLimits.Ieee2800Limits.Distortion : harmonicLimits.CustomerDefined.Distortion;
                strArray[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion, flags, out maxValue, out maxIndex).ToString("F3");
                strArray[0][1] = (maxValue * 100f).ToString("F3");
                strArray[0][2] = (distortion * 100f).ToString("F3");
                if (maxValue > distortion)
                {
                    strArray[0][4] = "FAIL";
                    complianceStatus[0] = "FAIL";
                    complianceStatusesByDay[1] = "FAIL";
                }
                else
                    strArray[0][4] = "PASS";
                strArray[0][5] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
                (string[] p01Avg, string[] p02_95, string[] p04Max, string[] p03TimeStamp, int[] daySectionIndex) = HarReport.ProcessRepDataSetDailyIEEE2800OrCD(repDataSetCHD, sectionIndex);
                string[] strArray1 = new string[7];
                string[] strArray2 = new string[7];
                for (int index2 = 0; index2 < 7; ++index2)
                {
                    // Day 0 is tStart, the date passed in as tLastSunday, and days 1 to 6 follow
                    // it.
                    DateTime dateTime = tStart.AddDays((double)index2);
                    strArray2[index2] = dateTime.ToString("MM/dd/yyyy");
                    // Links to the daily page named yyyyMMdd, "R", the recorder id string and
                    // "DailyHarCompliance.html". The "../Daily/" prefix only resolves if the
                    // weekly page sits one folder below the parent of "Daily".
                    strArray1[index2] = "../Daily/" + dateTime.ToString("yyyyMMdd") + "R" + Share.RecIdStr + "DailyHarCompliance.html";
                }
                for (int index2 = 0; index2 < 50; ++index2)
                {
                    // This is the day number (0 to 6) whose page gave the worst value for this
                    // row, not a section index. At -1 no day gave a parsable row, and columns 6 to
                    // 9 stay empty.
                    int index3 = daySectionIndex[index2];
                    if (index3 >= 0)
                    {
                        strArray[index2][6] = p01Avg[index2];
                        strArray[index2][7] = p02_95[index2];
                        strArray[index2][8] = p04Max[index2];
                        // Any daily status whose first letter is not 'P' counts as a fail.
                        if (p04Max[index2][0] != 'P')
                        {
                            complianceStatus[1] = "FAIL";
                            if (index2 == 0)
                                complianceStatusesByDay[3] = "FAIL";
                            else
                                complianceStatusesByDay[4] = "FAIL";
                        }
                        // The cell joins the day's date, a space, its time of maximum, the marker
                        // "¶a" and the relative path of that day's page.
                        strArray[index2][9] = strArray2[index3] + " " + p03TimeStamp[index2] + "¶a" + strArray1[index3];
                    }
                }
                return (headerCells: harmonicLimitsWeekly, data: strArray, complianceStatus: complianceStatus, complianceStatusesByDay: complianceStatusesByDay);
            }
            // Missing input gives labels only and null status arrays, where the daily tables give
            // "N/A".
            return (headerCells: harmonicLimitsWeekly, data: strArray, complianceStatus: null, complianceStatusesByDay: null);
        }

        /// <summary>
        /// For each of the 50 rows, picks the day whose saved 2800-style table has the largest cell
        /// 1, and returns that day's cells 1, 2, 4 and 5 plus the day number. Rows that are not 6
        /// cells long, or whose cell 1 does not parse, are ignored. Because of &gt;=, ties go to
        /// the later day.
        /// </summary>
        private static (string[] p01_avg, string[] p02_95, string[] p04_max, string[] p03_timeStamp, int[] sectionIndex) ProcessRepDataSetDailyIEEE2800OrCD(
          HarReportData[] repDataSetCHD,
          int[] sectionIndex)
        {
            float[] numArray = new float[50];
            string[] strArray1 = new string[50];
            string[] strArray2 = new string[50];
            string[] strArray3 = new string[50];
            string[] strArray4 = new string[50];
            int[] numArray1 = new int[50];
            for (int index = 0; index < 50; ++index)
            {
                // Starting at float.MinValue lets any parsed value win, including a negative one.
                numArray[index] = float.MinValue;
                numArray1[index] = -1;
            }
            for (int index1 = 0; index1 < 7; ++index1)
            {
                if (sectionIndex[index1] >= 0)
                {
                    int index2 = sectionIndex[index1];
                    if (repDataSetCHD[index1].Channels[index2].Rows == null || repDataSetCHD[index1].Channels[index2].Rows.Count != 50)
                        continue;
                    for (int index3 = 0; index3 < 50; ++index3)
                    {
                        string[] row = repDataSetCHD[index1].Channels[index2].Rows[index3];
                        // float.TryParse reads with the current culture, as ToString("F3") writes,
                        // so pages must be read under the same number format they were written
                        // with.
                        if (row != null && row.Length == 6 && float.TryParse(row[1], out float result) && result >= numArray[index3])
                        {
                            numArray[index3] = result;
                            numArray1[index3] = index1;
                            strArray1[index3] = row[1];
                            strArray2[index3] = row[2];
                            strArray3[index3] = row[4];
                            strArray4[index3] = row[5];
                        }
                    }
                }
            }
            return (strArray1, strArray2, strArray3, strArray4, numArray1);
        }

        /// <summary>
        /// Runs the same worst-day search over the 7-cell IEEE 519 daily tables, twice and
        /// independently. The first pass goes on cell 1 (P99) and keeps cells 2 and 4. The second
        /// goes on cell 5 (daily maximum) and keeps cell 6. The two passes may pick different days.
        /// </summary>
        private static (string[] p99Value, int[] p99Day, string[] limit, string[] status, string[] maxValue, int[] maxDay, string[] maxTimeStamp) ProcessRepDataSetIEEE519Daily(
          HarReportData[] repDataSetCHD,
          int[] sectionIndex)
        {
            float[] numArray1 = new float[50];
            string[] strArray1 = new string[50];
            int[] numArray2 = new int[50];
            string[] strArray2 = new string[50];
            string[] strArray3 = new string[50];
            float[] numArray3 = new float[50];
            string[] strArray4 = new string[50];
            int[] numArray4 = new int[50];
            string[] strArray5 = new string[50];
            for (int index = 0; index < 50; ++index)
            {
                numArray1[index] = float.MinValue;
                numArray2[index] = -1;
                numArray3[index] = float.MinValue;
                numArray4[index] = -1;
            }
            for (int index1 = 0; index1 < 7; ++index1)
            {
                if (sectionIndex[index1] >= 0)
                {
                    int index2 = sectionIndex[index1];
                    if (repDataSetCHD[index1].Channels[index2].Rows == null || repDataSetCHD[index1].Channels[index2].Rows.Count != 50)
                        continue;
                    for (int index3 = 0; index3 < 50; ++index3)
                    {
                        string[] row = repDataSetCHD[index1].Channels[index2].Rows[index3];
                        if (row == null || row.Length != 7 || !float.TryParse(row[1], out float result1))
                            continue;
                        if (result1 >= numArray1[index3])
                        {
                            numArray1[index3] = result1;
                            strArray1[index3] = row[1];
                            numArray2[index3] = index1;
                            strArray2[index3] = row[2];
                            strArray3[index3] = row[4];
                        }
                        if (float.TryParse(row[5], out float result2) && result2 >= numArray3[index3])
                        {
                            numArray3[index3] = result2;
                            strArray4[index3] = row[5];
                            numArray4[index3] = index1;
                            strArray5[index3] = row[6];
                        }
                    }
                }
            }
            return (strArray1, numArray2, strArray2, strArray3, strArray4, numArray4, strArray5);
        }

        /// <summary>
        /// Thirteen columns. First come label, weekly P95 %, limit %, percent within limit,
        /// PASS/FAIL on P95, and weekly maximum % with its time. Then the worst daily P99 with its
        /// limit, status and day link. Last, the highest daily maximum with its day, time and link.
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
            harmonicLimitsWeeklyThd[0][0] = ReportConstants.VoltageR3;
            string[][] strArray = new string[50][];
            for (int index = 0; index < 50; ++index)
                strArray[index] = new string[13];
            strArray[0][0] = "THD";
            for (int index = 1; index < 50; ++index)
                strArray[index][0] = ReportConstants.h02_h50[index - 1];
            if (harmonicLimits != null && harData != null && flags != null && data95 != null)
            {
                string[] complianceStatus = new string[2]
                {
          "PASS",
          "PASS"
                };
                string[] complianceStatusesByDay = new string[5];
                for (int index = 1; index < complianceStatusesByDay.Length; ++index)
                    complianceStatusesByDay[index] = "PASS";
                float[] individualHarmonic = harmonicLimits.Ieee519P95Weekly.IndividualHarmonic;
                float maxValue;
                int maxIndex;
                for (int index2 = 1, index1 = 0; index2 < 50; ++index2, ++index1)
                {
                    strArray[index2][1] = (data95[index1] * 100f).ToString("F3");
                    strArray[index2][2] = (individualHarmonic[index1] * 100f).ToString("F3");
                    strArray[index2][3] = AppMath.PercentWithinLimitWithFlag(harData[index1], individualHarmonic[index1], flags, out maxValue, out maxIndex).ToString("F3");
                    if (data95[index1] > individualHarmonic[index1])
                    {
                        strArray[index2][4] = "FAIL";
                        complianceStatus[0] = "FAIL";
                        complianceStatusesByDay[2] = "FAIL";
                    }
                    else
                        strArray[index2][4] = "PASS";
                    strArray[index2][5] = (maxValue * 100f).ToString("F3");
                    strArray[index2][6] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
                }
                float distortion = harmonicLimits.Ieee519P95Weekly.Distortion;
                strArray[0][1] = (data95[49] * 100f).ToString("F3");
                strArray[0][2] = (distortion * 100f).ToString("F3");
                strArray[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion, flags, out maxValue, out maxIndex).ToString("F3");
                if (data95[49] > distortion)
                {
                    strArray[0][4] = "FAIL";
                    complianceStatus[0] = "FAIL";
                    complianceStatusesByDay[1] = "FAIL";
                }
                else
                    strArray[0][4] = "PASS";
                strArray[0][5] = (maxValue * 100f).ToString("F3");
                strArray[0][6] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
                (string[] p99Value, int[] p99Day, string[] limit, string[] status, string[] dailyMax, int[] maxDay, string[] maxTimeStamp) = HarReport.ProcessRepDataSetIEEE519Daily(repDataSetCHD, sectionIndex);
                string[] strArray2 = new string[7];
                string[] strArray3 = new string[7];
                for (int index2 = 0; index2 < 7; ++index2)
                {
                    DateTime dateTime = tStart.AddDays((double)index2);
                    strArray3[index2] = dateTime.ToString("MM/dd/yyyy");
                    strArray2[index2] = "../Daily/" + dateTime.ToString("yyyyMMdd") + "R" + Share.RecIdStr + "DailyHarCompliance.html";
                }
                for (int index2 = 0; index2 < 50; ++index2)
                {
                    int index3 = p99Day[index2];
                    if (index3 >= 0)
                    {
                        strArray[index2][7] = p99Value[index2];
                        strArray[index2][8] = limit[index2];
                        strArray[index2][9] = status[index2];
                        if (status[index2][0] != 'P')
                        {
                            complianceStatus[1] = "FAIL";
                            if (index2 == 0)
                                complianceStatusesByDay[3] = "FAIL";
                            else
                                complianceStatusesByDay[4] = "FAIL";
                        }
                        strArray[index2][10] = strArray3[index3] + "¶a" + strArray2[index3];
                        int index4 = maxDay[index2];
                        // The maximum columns are only filled when a P99 day was found for the
                        // row.
                        if (index4 >= 0)
                        {
                            strArray[index2][11] = dailyMax[index2];
                            strArray[index2][12] = strArray3[index4] + " " + maxTimeStamp[index2] + "¶a" + strArray2[index4];
                        }
                    }
                }
                return (headerCells: harmonicLimitsWeeklyThd, data: strArray, complianceStatus: complianceStatus, complianceStatusesByDay: complianceStatusesByDay);
            }
            // With no data, the header and row-0 labels are replaced by empty placeholders.
            harmonicLimitsWeeklyThd[0][0] = ReportConstants.EmptyR3;
            strArray[0][0] = "-";
            return (headerCells: harmonicLimitsWeeklyThd, data: strArray, complianceStatus: null, complianceStatusesByDay: null);
        }

        /// <summary>
        /// Seventeen columns. Columns 1 to 4 hold the weekly P95 check, 5 to 10 the weekly P99
        /// check with maximum and time, and 11 to 16 the worst-day P99 and maximum, laid out as in
        /// the THD table.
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
            string[][] strArray = new string[50][];
            for (int index = 0; index < 50; ++index)
                strArray[index] = new string[17];
            strArray[0][0] = "TDD";
            for (int index = 1; index < 50; ++index)
                strArray[index][0] = ReportConstants.h02_h50[index - 1];
            string[] complianceStatus = new string[2]
            {
        "PASS",
        "PASS"
            };
            // Slot 0 is left null. Slots 1 and 2 hold the P95 total and orders, 3 and 4 the P99
            // total and orders, 5 and 6 the worst-day total and orders.
            string[] complianceStatusesByDay = new string[7];
            for (int index = 1; index < complianceStatusesByDay.Length; ++index)
                complianceStatusesByDay[index] = "PASS";
            float[] individualHarmonic1 = harmonicLimits.Ieee519P95Weekly.IndividualHarmonic;
            for (int index2 = 1, index1 = 0; index2 < 50; ++index2, ++index1)
            {
                strArray[index2][1] = (data95[index1] * 100f).ToString("F3");
                strArray[index2][2] = (individualHarmonic1[index1] * 100f).ToString("F3");
                // The P95 block keeps no maximum; the maximum and its time come from the P99
                // block.
                strArray[index2][3] = AppMath.PercentWithinLimitWithFlag(harData[index1], individualHarmonic1[index1], flags).ToString("F3");
                if (data95[index1] > individualHarmonic1[index1])
                {
                    strArray[index2][4] = "FAIL";
                    complianceStatus[0] = "FAIL";
                    complianceStatusesByDay[2] = "FAIL";
                }
                else
                    strArray[index2][4] = "PASS";
            }
            float distortion1 = harmonicLimits.Ieee519P95Weekly.Distortion;
            strArray[0][1] = (data95[49] * 100f).ToString("F3");
            strArray[0][2] = (distortion1 * 100f).ToString("F3");
            strArray[0][3] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion1, flags).ToString("F3");
            if (data95[49] > distortion1)
            {
                strArray[0][4] = "FAIL";
                complianceStatus[0] = "FAIL";
                complianceStatusesByDay[1] = "FAIL";
            }
            else
                strArray[0][4] = "PASS";
            float[] individualHarmonic3 = harmonicLimits.Ieee519P99Weekly.IndividualHarmonic;
            float maxValue;
            int maxIndex;
            for (int index2 = 1, index3 = 0; index2 < 50; ++index2, ++index3)
            {
                strArray[index2][5] = (data99[index3] * 100f).ToString("F3");
                strArray[index2][6] = (individualHarmonic3[index3] * 100f).ToString("F3");
                strArray[index2][7] = AppMath.PercentWithinLimitWithFlag(harData[index3], individualHarmonic3[index3], flags, out maxValue, out maxIndex).ToString("F3");
                if (data99[index3] > individualHarmonic3[index3])
                {
                    strArray[index2][8] = "FAIL";
                    complianceStatus[0] = "FAIL";
                    complianceStatusesByDay[4] = "FAIL";
                }
                else
                    strArray[index2][8] = "PASS";
                strArray[index2][9] = (maxValue * 100f).ToString("F3");
                strArray[index2][10] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
            }
            float distortion2 = harmonicLimits.Ieee519P99Weekly.Distortion;
            strArray[0][5] = (data99[49] * 100f).ToString("F3");
            strArray[0][6] = (distortion2 * 100f).ToString("F3");
            strArray[0][7] = AppMath.PercentWithinLimitWithFlag(harData[49], distortion2, flags, out maxValue, out maxIndex).ToString("F3");
            if (data99[49] > distortion2)
            {
                strArray[0][8] = "FAIL";
                complianceStatus[0] = "FAIL";
                complianceStatusesByDay[3] = "FAIL";
            }
            else
                strArray[0][8] = "PASS";
            strArray[0][9] = (maxValue * 100f).ToString("F3");
            strArray[0][10] = AppMath.GetTimeFrom1008Weekly(maxIndex, tStart).ToString("MM/dd/yyyy HH:mm");
            (string[] p99Value, int[] p99Day, string[] limit, string[] status, string[] dailyMax, int[] maxDay, string[] maxTimeStamp) = HarReport.ProcessRepDataSetIEEE519Daily(repDataSetCHD, sectionIndex);
            string[] strArray1 = new string[7];
            string[] strArray2 = new string[7];
            for (int index4 = 0; index4 < 7; ++index4)
            {
                DateTime dateTime = tStart.AddDays((double)index4);
                strArray2[index4] = dateTime.ToString("MM/dd/yyyy");
                strArray1[index4] = "../Daily/" + dateTime.ToString("yyyyMMdd") + "R" + Share.RecIdStr + "DailyHarCompliance.html";
            }
            for (int index4 = 0; index4 < 50; ++index4)
            {
                int index5 = p99Day[index4];
                if (index5 >= 0)
                {
                    strArray[index4][11] = p99Value[index4];
                    strArray[index4][12] = limit[index4];
                    strArray[index4][13] = status[index4];
                    if (status[index4][0] != 'P')
                    {
                        complianceStatus[1] = "FAIL";
                        if (index4 == 0)
                            complianceStatusesByDay[5] = "FAIL";
                        else
                            complianceStatusesByDay[6] = "FAIL";
                    }
                    strArray[index4][14] = strArray2[index5] + "¶a" + strArray1[index5];
                    int index6 = maxDay[index4];
                    if (index6 >= 0)
                    {
                        strArray[index4][15] = dailyMax[index4];
                        strArray[index4][16] = strArray2[index6] + " " + maxTimeStamp[index4] + "¶a" + strArray1[index6];
                    }
                }
            }
            return (headerCells: harmonicLimitsWeeklyTdd, data: strArray, complianceStatus: complianceStatus, complianceStatusesByDay: complianceStatusesByDay);
        }

        /// <summary>
        /// Each element before the last is order index+2, so element 0 is "Order-2". The last
        /// element is the total, labeled harTypeStr. harData must not be empty, and p99Data, and
        /// p95Data when given, must be at least as long. Returned order positions are harData
        /// indexes and stay 0 if no element beats float.MinValue.
        /// </summary>
        public static (string[][] strData, int orderMaxAvg, float maxAvg, int orderMax95, float max95) ProcessHarDataVSTHD_STHW(
          float[][] harData,
          float[] p99Data,
          string harTypeStr,
          float[] p95Data = null)
        {
            int length = harData.Length;
            int index1 = length - 1;
            string[][] strArray = new string[length][];
            int index2 = 0;
            float num1 = float.MinValue;
            int index3 = 0;
            float num2 = float.MinValue;
            for (int index4 = 0; index4 < index1; ++index4)
            {
                (float avg, float num17, float max) = AppMath.GetStats(harData[index4]);
                // This is the mean minus the second GetStats value. The order with the largest
                // difference is returned as orderMax95.
                float num18 = avg - num17;
                if (avg > num1)
                {
                    num1 = avg;
                    index2 = index4;
                }
                if (num18 > num2)
                {
                    num2 = num18;
                    index3 = index4;
                }
                // Rows have six cells when p95Data is given and five otherwise: label, second
                // GetStats value, maximum, average, P99 and the optional P95, all in percent.
                if (p95Data != null)
                    strArray[index4] = new string[6]
                    {
            "Order-" + (index4 + 2),
            (num17 * 100f).ToString("F3"),
            (max * 100f).ToString("F3"),
            (avg * 100f).ToString("F3"),
            (p99Data[index4] * 100f).ToString("F3"),
            (p95Data[index4] * 100f).ToString("F3")
                    };
                else
                    strArray[index4] = new string[5]
                    {
            "Order-" + (index4 + 2),
            (num17 * 100f).ToString("F3"),
            (max * 100f).ToString("F3"),
            (avg * 100f).ToString("F3"),
            (p99Data[index4] * 100f).ToString("F3")
                    };
            }
            (float avg1, float num19, float max1) = AppMath.GetStats(harData[index1]);
            if (p95Data != null)
                strArray[index1] = new string[6]
                {
          harTypeStr,
          (num19 * 100f).ToString("F3"),
          (max1 * 100f).ToString("F3"),
          (avg1 * 100f).ToString("F3"),
          (p99Data[index1] * 100f).ToString("F3"),
          (p95Data[index1] * 100f).ToString("F3")
                };
            else
                strArray[index1] = new string[5]
                {
          harTypeStr,
          (num19 * 100f).ToString("F3"),
          (max1 * 100f).ToString("F3"),
          (avg1 * 100f).ToString("F3"),
          (p99Data[index1] * 100f).ToString("F3")
                };
            return (strData: strArray, orderMaxAvg: index2, maxAvg: num1, orderMax95: index3, max95: num2);
        }

        /// <summary>
        /// Returns 1 when the file is missing or shorter than 100 characters, and 0 otherwise, even
        /// if no channel was read. reportData is never null.
        /// </summary>
        private static int TryReadHarReport(string fPath, out HarReportData reportData)
        {
            reportData = new HarReportData();
            if (!File.Exists(fPath))
                return 1;
            // ReadWrite sharing lets the page be read while another process still has it open for
            // writing.
            string input = Share.ReadAllTextWithRetry(fPath, FileShare.ReadWrite, 150, 50);
            if (input.Length < 100)
                return 1;
            ReportParser reportParser = new ReportParser(input);
            // The scan stops after at most 2999 sections.
            for (int index = 1; index < 3000; ++index)
            {
                if (!reportParser.NextSection())
                {
                    // Sections shorter than 100 characters are skipped.
                    if (reportParser.SectionLength >= 100)
                    {
                        string h2Text = reportParser.GetH2Text();
                        if (!string.IsNullOrEmpty(h2Text))
                        {
                            // The channel id and type come from the section's comment. Failing
                            // that, the id is taken from the h2 text, and the type from the table
                            // header below it.
                            if (reportParser.TryGetVariablesFromComment(out string tnAnStr, out string harTypeStr, out Limits.StandardType standard) >= 0 || ReportParser.TryGetTnAnStrFromH2Text(h2Text, out tnAnStr) == 0)
                            {
                                if (string.IsNullOrEmpty(harTypeStr))
                                {
                                    (int start, int end) = reportParser.GetTagTextIndex("<thead>", "</thead>", reportParser.I2);
                                    if (end >= start)
                                    {
                                        // Moves past "</thead>", the 8 characters after end, so
                                        // the JSON search starts after the header.
                                        reportParser.SetI2(end + 8);
                                        // TRD is looked for before TDD, and a header with neither
                                        // is taken as THD.
                                        harTypeStr = StringExtensions.IndexOf_SE(input, "TRD", start, end) >= 0 ? "TRD" : (StringExtensions.IndexOf_SE(input, "TDD", start, end) >= 0 ? "TDD" : "THD");
                                    }
                                    else
                                        continue;
                                }
                                // A section with missing or empty JSON data adds no channel.
                                string[][] jsonData = reportParser.GetJsonData(reportParser.I2, -1);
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
        /// Never throws. Any failure is logged and an empty HarReportData is returned, which is
        /// also the result for a missing file.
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
