/*
 * Holds the fixed strings and table layouts used to build HTML power-quality reports, and builds
 * the inline assets those pages embed once, when the class is first used. For each report kind it
 * defines a title, a file name and heading strings. For each table it defines a jagged array of
 * TableHeaderCell rows whose spans add up to the column count of a matching enum, and the
 * compliance tables also get a comma-separated string with one entry per column. The static
 * constructor reads a PNG logo and four style and script resources from the assembly manifest. It
 * turns the logo into a base64 data URI and minifies the text through CompressHtml, which strips
 * comments, collapses whitespace and trims spaces around punctuation, in that order.
 */
using System.IO;
using System.Reflection;
using System.Text;

namespace SolmeTo.PowerQuality.Reporting.Html
{
    /// <summary>
    /// One header cell of an HTML table. ColSpan and RowSpan default to 1 and are fixed at
    /// construction, while Text stays writable. Because the shared instances in ReportConstants
    /// appear in several header tables, writing Text on one of them changes every table that uses
    /// it.
    /// </summary>
    public class TableHeaderCell
    {
        public string Text;
        public readonly int ColSpan;
        public readonly int RowSpan;

        public TableHeaderCell(string text, int colSpan = 1, int rowSpan = 1)
        {
            Text = text;
            ColSpan = colSpan;
            RowSpan = rowSpan;
        }
    }

    /// <summary>
    /// A static constructor runs before the first access to any static member that is not a
    /// compile-time const. Reading a table, a header cell or a resource string here therefore also
    /// triggers the resource loading, while const strings are inlined and do not.
    /// </summary>
    public static class ReportConstants
    {
        #region [ Constient definitions ]

        public const string DataLinkSeparator = "¶a";
        #region VeryShorTimeHarmonicStatisticsDailyReport
        /// <summary>
        /// Each report kind below gets four strings: a page title, a file name ending in .html and
        /// two heading texts. Several kinds share the same H2 text.
        /// </summary>
        public const string TitleVSTHD = "Daily VST Harmonic Report";
        public const string FNameVSTHD = "VShortHarDailyReport.html";
        public const string H1VSTHD = "Daily Very Short Time Harmonic Report";
        public const string H2VSTHD = "Very Short Time Harmonic Report";
        #endregion
        #region VeryShorTimeHarmonicStatisticsWeeklyReport
        public const string TitleVSTHW = "Weekly VST Harmonic Report";
        public const string FNameVSTHW = "VShortHarWeeklyReport.html";
        public const string H1VSTHW = "Weekly Very Short Time Harmonic Report"; 
        public const string H2VSTHW = "Very Short Time Harmonic Report";
        #endregion
        #region VeryShorTimeHarmonicStatisticsYearlyReport
        public const string TitleVSTHY = "Yearly VST Harmonic Report";
        public const string FNameVSTHY = "VShortHarYearlyReport.html";
        public const string H1VSTHY = "Yearly Very Short Time Harmonic Report";
        public const string H2VSTHY = "Very Short Time Harmonic Report";
        #endregion
        #region ShorTimeHarmonicStatisticsWeeklyReport
        public const string TitleSTHW = "Weekly ST Harmonic Report";
        public const string FNameSTHW = "ShortHarWeeklyReport.html";
        public const string H1STHW = "Weekly Short Time Harmonic Report";
        public const string H2STHW = "Short Time Harmonic Report";
        #endregion
        #region ShorTimeHarmonicStatisticsYearlyReport
        public const string TitleSTHY = "Yearly ST Harmonic Report";
        public const string FNameSTHY = "ShortHarYearlyReport.html";
        public const string H1STHY = "Yearly Short Time Harmonic Report";
        public const string H2STHY = "Short Time Harmonic Report";
        #endregion
        #region HarmonicComplianceDailyReport
        public const string TitleCHD = "Daily Harmonic Compliance Report";
        public const string FNameCHD = "DailyHarCompliance.html";
        public const string H1CHD = "Daily Harmonic Compliance Report";
        public const string H2CHD = "Daily Harmonic Compliance Report";
        #endregion
        #region HarmonicComplianceWeeklyReport
        public const string TitleCHW = "Weekly Harmonic Compliance Report";
        public const string FNameCHW = "WeeklyHarCompliance.html";
        public const string H1CHW = "Weekly Harmonic Compliance Report";
        public const string H2CHW = "Weekly Harmonic Compliance Report";
        #endregion
        #region HarmonicComplianceYearlyReport
        public const string TitleCHY = "Yearly Harmonic Compliance Report";
        public const string FNameCHY = "YearlyHarCompliance.html";
        public const string H1CHY = "Yearly Harmonic Compliance Report";
        public const string H2CHY = "Yearly Harmonic Compliance Report";
        #endregion
        #region Header Cell Constants
        /// <summary>
        /// The suffix matches the spans: R followed by a number is the row span and C followed by a
        /// number is the column span. For example, VoltageR3 covers three header rows in one
        /// column, and WeeklyValueC2 covers two columns in one row.
        /// </summary>
        public static readonly TableHeaderCell VoltageR3 = new TableHeaderCell("Voltage", 1, 3);
        public static readonly TableHeaderCell VoltageR2 = new TableHeaderCell("Voltage", 1, 2);
        public static readonly TableHeaderCell CurrentR3 = new TableHeaderCell("Current", 1, 3);
        public static readonly TableHeaderCell CurrentR2 = new TableHeaderCell("Current", 1, 2);
        public static readonly TableHeaderCell EmptyR3 = new TableHeaderCell("", 1, 3);
        public static readonly TableHeaderCell EmptyR2 = new TableHeaderCell("", 1, 2);
        public static readonly TableHeaderCell ValueR1 = new TableHeaderCell("Value", 1, 1);
        public static readonly TableHeaderCell LimitR1 = new TableHeaderCell("Limit", 1, 1);
        public static readonly TableHeaderCell PWithinLimitR1 = new TableHeaderCell("% Within Limit", 1, 1);
        public static readonly TableHeaderCell ResultR1 = new TableHeaderCell("Result", 1, 1);
        public static readonly TableHeaderCell TimeR1 = new TableHeaderCell("Time", 1, 1);
        public static readonly TableHeaderCell WeekOfR2 = new TableHeaderCell("Week Of", 1, 2);
        public static readonly TableHeaderCell WeeklyValueC2 = new TableHeaderCell("Weekly Short Time (10 min)", 2, 1);
        public static readonly TableHeaderCell WeeklyP95C2 = new TableHeaderCell("Weekly Short Time (10 min) 95th", 2, 1);
        public static readonly TableHeaderCell WeeklyP99C2 = new TableHeaderCell("Weekly Short Time (10 min) 99th", 2, 1);
        public static readonly TableHeaderCell DailyValueC2 = new TableHeaderCell("Daily Very Short Time (3 sec)", 2, 1);
        public static readonly TableHeaderCell DailyP99C2 = new TableHeaderCell("Daily Very Short Time (3 sec) 99th", 2, 1);
        public static readonly TableHeaderCell THDResultR1 = new TableHeaderCell("THD Result", 1, 1);
        public static readonly TableHeaderCell TRDResultR1 = new TableHeaderCell("TRD Result", 1, 1);
        public static readonly TableHeaderCell TDDResultR1 = new TableHeaderCell("TDD Result", 1, 1);
        public static readonly TableHeaderCell H02H50ResultR1 = new TableHeaderCell("h02 - h50 Result", 1, 1);

        //--Daily
        public static readonly TableHeaderCell[][] HeaderCellsIEEE519Daily = new TableHeaderCell[][]
        {
            new TableHeaderCell[] { EmptyR3, new TableHeaderCell("Very Short Time (3 s) Daily", 6, 1) },
            new TableHeaderCell[] { new TableHeaderCell("99% Value (%)", 4, 1), new TableHeaderCell("Max Value (%)", 2, 1) },
            new TableHeaderCell[] { ValueR1, LimitR1, PWithinLimitR1, ResultR1, ValueR1, TimeR1 }
        };
        /// <summary>
        /// The header above has three rows. EmptyR3 fills the first column in all three, and the
        /// 6-column group splits into 4 + 2 in row two and six single cells in row three, so the
        /// table is 1 + 6 = 7 columns wide. Count stays last, so its value, 7, is the column count.
        /// A member inserted before it needs a matching header cell and a matching entry in the
        /// LineGroupView string.
        /// </summary>
        public enum DataColumnsIEEE519Daily
        {
            Channel, P99Value, P99Limit, P99PWithinLimit, P99Result, MaxValue, MaxTime,

            Count
        }
        /// <summary>
        /// Seven comma-separated entries, one for each member of DataColumnsIEEE519Daily before
        /// Count. The same one-entry-per-column rule holds for every LineGroupView string below.
        /// </summary>
        public const string LineGroupViewIEEE519Daily = "-9,-1,1,1,1,-1,5";

        /// <summary>
        /// Two header rows: EmptyR2 covers the first column in both, and the 5-column group sits
        /// over five single cells, giving 1 + 5 = 6 columns.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsIEEE2800_CD_Daily = new TableHeaderCell[][]
        {
            new TableHeaderCell[] { EmptyR2, new TableHeaderCell("Max Very Short Time (3 s) Daily Value (%)", 5, 1) },
            new TableHeaderCell[] { ValueR1, LimitR1, PWithinLimitR1, ResultR1, TimeR1 }
        };
        /// <summary>
        /// Count is 6, equal to the header width above and to the six entries of
        /// LineGroupViewIEEE2800_CD_Daily.
        /// </summary>
        public enum DataColumnsIEEE2800_CD_Daily
        {
            Channel, MaxValue, MaxLimit, PWithinLimit, Result, MaxTime,

            Count
        }
        public const string LineGroupViewIEEE2800_CD_Daily = "-9,-1,1,1,1,1";

        //--Weekly
        public static readonly TableHeaderCell[][] HeaderCellsIEEE519THDWeekly = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { EmptyR3, new TableHeaderCell("Short Time (10 min) Weekly", 6, 1), new TableHeaderCell("Very Short Time (3 s) Daily", 6, 1) },
             new TableHeaderCell[] { new TableHeaderCell("95% Value (%)", 4, 1), new TableHeaderCell("Max Value (%)", 2, 1), new TableHeaderCell("Max 99% Value (%)", 4, 1), new TableHeaderCell("Max Value (%)", 2, 1) },
             new TableHeaderCell[] { ValueR1, LimitR1, PWithinLimitR1, ResultR1, ValueR1, TimeR1, ValueR1, LimitR1, ResultR1, TimeR1, ValueR1, TimeR1 }
        };
        /// <summary>
        /// The header is 1 + 6 + 6 = 13 columns wide. Row two splits the two groups as 4 + 2 and 4
        /// + 2, and row three has twelve single cells, so Count is 13 and
        /// LineGroupViewIEEE519THDWeekly has 13 entries.
        /// </summary>
        public enum DataColumnsIEEE519THDWeekly
        {
            Channel, P95Value, P95Limit, P95PWithinLimit, P95Result, WeeklyMaxValue, WeeklyMaxTime, DailyP99MaxValue, DailyP99MaxLimit, DailyP99MaxResult, DailyP99MaxTime, DailyMaxValue, DailyMaxTime,

            Count
        }
        public const string LineGroupViewIEEE519THDWeekly = "-9,-1,1,1,1,-1,5,-1,7,7,7,-1,11";

        /// <summary>
        /// Same layout as the THD weekly table, but with an extra four-column 99% block, so the
        /// first group spans 10 columns instead of 6. That gives 1 + 10 + 6 = 17 columns, with row
        /// two splitting them 4 + 4 + 2 + 4 + 2.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsIEEE519TDDWeekly = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { EmptyR3, new TableHeaderCell("Short Time (10 min) Weekly", 10, 1), new TableHeaderCell("Very Short Time (3 s) Daily", 6, 1) },
             new TableHeaderCell[] { new TableHeaderCell("95% Value (%)", 4, 1), new TableHeaderCell("99% Value (%)", 4, 1), new TableHeaderCell("Max Value (%)", 2, 1), new TableHeaderCell("Max 99% Value (%)", 4, 1), new TableHeaderCell("Max Value (%)", 2, 1) },
             new TableHeaderCell[] { ValueR1, LimitR1, PWithinLimitR1, ResultR1, ValueR1, LimitR1, PWithinLimitR1, ResultR1, ValueR1, TimeR1, ValueR1, LimitR1, ResultR1, TimeR1, ValueR1, TimeR1 }
        };
        /// <summary>
        /// Count is 17, matching the header width and the 17 entries of
        /// LineGroupViewIEEE519TDDWeekly.
        /// </summary>
        public enum DataColumnsIEEE519TDDWeekly
        {
            Channel, P95Value, P95Limit, P95PWithinLimit, P95Result, P99Value, P99Limit, P99PWithinLimit, P99Result, WeeklyMaxValue, WeeklyMaxTime, DailyP99MaxValue, DailyP99MaxLimit, DailyP99MaxResult, DailyP99MaxTime, DailyMaxValue, DailyMaxTime,

            Count
        }
        public const string LineGroupViewIEEE519TDDWeekly = "-9,-1,1,1,1,-1,5,5,5,-1,9,-1,11,11,11,-1,15";

        /// <summary>
        /// Custom DateTime format strings: the first keeps hours and minutes in 24-hour form, and
        /// the second keeps only the date. In .NET the '/' is replaced by the formatting culture's
        /// date separator unless an invariant culture is used.
        /// </summary>
        public const string TFormatCHW_STH = "MM/dd/yyyy HH:mm";
        public const string TFormatCHW_VSTH = "MM/dd/yyyy";

        /// <summary>
        /// 1 + 5 + 4 = 10 columns over two rows. The daily group has no % Within Limit cell, so it
        /// spans four columns where the weekly group spans five.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsIEEE2800_CD_Weekly = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { EmptyR2, new TableHeaderCell("Max Short Time (10 min) Weekly Value (%)", 5, 1), new TableHeaderCell("Max Very Short Time (3 s) Daily Value (%)", 4, 1) },
             new TableHeaderCell[] { ValueR1, LimitR1, PWithinLimitR1, ResultR1, TimeR1, ValueR1, LimitR1, ResultR1, TimeR1 }
        };
        /// <summary>
        /// Count is 10, and LineGroupViewIEEE2800_CD_Weekly has ten entries.
        /// </summary>
        public enum DataColumnsIEEE2800_CD_Weekly
        {
            Channel, WeeklyMaxValue, WeeklyMaxLimit, WeeklyPWithinLimit, WeeklyResult, WeeklyTime, DailyMaxValue, DailyMaxLimit, DailyResult, DailyTime,

            Count
        }
        public const string LineGroupViewIEEE2800_CD_Weekly = "-9,-1,1,1,1,1,-1,6,6,6";

        #endregion //--Header Cell Constants

        #region P95P99YearlyReport Yearly
        /// <summary>
        /// WeekOfR2 fills the first column in both rows, and each two-column group sits over two
        /// result cells, so the table is 1 + 2 + 2 = 5 columns, matching
        /// DataColumnsP95P99Yearly.Count. THDResultR1 and H02H50ResultR1 each appear twice in the
        /// second row as the same instance.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsP95P99Yearly = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { WeekOfR2, WeeklyP95C2, DailyP99C2 },
             new TableHeaderCell[] { THDResultR1, H02H50ResultR1, THDResultR1, H02H50ResultR1 }
        };
        /// <summary>
        /// Positions line up with the second header row after WeekOf. The two WeeklyP95 members sit
        /// under THDResultR1 and H02H50ResultR1 of the weekly group, and the two DailyP99 members
        /// sit under the same pair in the daily group.
        /// </summary>
        public enum DataColumnsP95P99Yearly
        {
            WeekOf, WeeklyP95Total, WeeklyP95Idv, DailyP99Total, DailyP99Idv,

            Count
        }

        /// <summary>
        /// Adds a WeeklyP99C2 group, so the width is 1 + 2 + 2 + 2 = 7, matching
        /// DataColumnsP95P99P99Yearly.Count.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsP95P99P99Yearly = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { WeekOfR2, WeeklyP95C2, WeeklyP99C2, DailyP99C2 },
             new TableHeaderCell[] { TDDResultR1, H02H50ResultR1, TDDResultR1, H02H50ResultR1, TDDResultR1, H02H50ResultR1 }
        };
        public enum DataColumnsP95P99P99Yearly
        {
            WeekOf, WeeklyP95Total, WeeklyP95Idv, WeeklyP99Total, WeeklyP99Idv, DailyP99Total, DailyP99Idv,

            Count
        }
        #endregion //--P95P99YearlyReport Yearly

        #region VeryShorTimeHarmonicStatisticsDailyReport Daily
        /// <summary>
        /// A single-row header with five one-by-one cells, one for each DataColumnsVSTHD member
        /// before Count.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsVSTHD = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { new TableHeaderCell("Harmonic", 1, 1), new TableHeaderCell("Min(%)", 1, 1), new TableHeaderCell("Avg(%)", 1, 1), new TableHeaderCell("Max(%)", 1, 1), new TableHeaderCell("99th(%)", 1, 1) }
        };
        public enum DataColumnsVSTHD
        {
            HarOrder, Min, Avg, Max, P99,

            Count
        }
        #endregion //--VeryShorTimeHarmonicStatisticsDailyReport Daily

        #region VeryShorTimeHarmonicStatisticsWeeklyReport Weekly
        /// <summary>
        /// Label texts for THD, TRD and TDD at the max, 99th, 95th and max-of-99th levels. Each one
        /// ends with the unit suffix (%).
        /// </summary>
        public const string Max_THD_P = "Max THD (%)";
        public const string Max_TRD_P = "Max TRD (%)";
        public const string Max_TDD_P = "Max TDD (%)";

        public const string THD_99_P = "THD 99th (%)";
        public const string TRD_99_P = "TRD 99th (%)";
        public const string TDD_99_P = "TDD 99th (%)";

        public const string THD_95_P = "THD 95th (%)";
        public const string TRD_95_P = "TRD 95th (%)";
        public const string TDD_95_P = "TDD 95th (%)";

        public const string Max_THD_99_P = "Max THD 99th (%)";
        public const string Max_TRD_99_P = "Max TRD 99th (%)";
        public const string Max_TDD_99_P = "Max TDD 99th (%)";

        /// <summary>
        /// Seven single cells; the last two have empty text and sit over MaxThdTrd and P99ThdTrd.
        /// They are fresh instances rather than shared ones, so setting their Text affects only
        /// this array. The array itself is static and shared by every report that reads it.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsVSTHW = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { new TableHeaderCell("Date", 1, 1), new TableHeaderCell("Largest Max Order", 1, 1), new TableHeaderCell("Largest Max (%)", 1, 1), new TableHeaderCell("Largest Range Order", 1, 1), new TableHeaderCell("Largest Range (%)", 1, 1), new TableHeaderCell("", 1, 1), new TableHeaderCell("", 1, 1) }
        };
        public enum DataColumnsVSTHW
        {
            Date, MaxOrder, MaxValue, RangeOrder, RangeValue, MaxThdTrd, P99ThdTrd,
            Count
        }
        #endregion //--VeryShorTimeHarmonicStatisticsWeeklyReport Weekly
                   
        #region VeryShorTimeHarmonicStatisticsYearlyReport Yearly
        /// <summary>
        /// Five cells with Count 5; the two empty-text cells sit over MaxThdTrd and MaxP99ThdTrd.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsVSTHY = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { new TableHeaderCell("Week Of", 1, 1), new TableHeaderCell("Largest Max (%)", 1, 1), new TableHeaderCell("Largest Range (%)", 1, 1), new TableHeaderCell("", 1, 1), new TableHeaderCell("", 1, 1) }
        };
        public enum DataColumnsVSTHY
        {
            WeekOf, MaxMax, MaxRange, MaxThdTrd, MaxP99ThdTrd,
            Count
        }
        #endregion //--VeryShorTimeHarmonicStatisticsYearlyReport Yearly

        #region ShorTimeHarmonicStatisticsWeeklyReport
        /// <summary>
        /// The same as HeaderCellsVSTHD plus a 95th(%) cell, giving six columns and Count 6.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsSTHW = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { new TableHeaderCell("Harmonic", 1, 1), new TableHeaderCell("Min(%)", 1, 1), new TableHeaderCell("Avg(%)", 1, 1), new TableHeaderCell("Max(%)", 1, 1), new TableHeaderCell("99th(%)", 1, 1), new TableHeaderCell("95th(%)", 1, 1) }
        };
        public enum DataColumnsSTHW
        {
            HarOrder, Min, Avg, Max, P99, P95,
            Count
        }
        #endregion //--ShorTimeHarmonicStatisticsWeeklyReport

        #region ShorTimeHarmonicStatisticsYearlyReport Yearly
        /// <summary>
        /// Eight cells; the last three have empty text and sit over MaxThdTrd, P99ThdTrd and
        /// P95ThdTrd.
        /// </summary>
        public static readonly TableHeaderCell[][] HeaderCellsSTHY = new TableHeaderCell[][]
        {
             new TableHeaderCell[] { new TableHeaderCell("Week Of", 1, 1), new TableHeaderCell("Largest Max Order", 1, 1), new TableHeaderCell("Largest Max (%)", 1, 1), new TableHeaderCell("Largest Range Order", 1, 1), new TableHeaderCell("Largest Range (%)", 1, 1), new TableHeaderCell("", 1, 1), new TableHeaderCell("", 1, 1), new TableHeaderCell("", 1, 1) }
        };
        public enum DataColumnsSTHY
        {
            WeekOf, MaxOrder, MaxValue, RangeOrder, RangeValue, MaxThdTrd, P99ThdTrd, P95ThdTrd,
            Count
        }
        #endregion //--ShorTimeHarmonicStatisticsYearlyReport

        public const string HTML_HAR_NAME = "har.html";

        /// <summary>
        /// Logo image in HTML format with PNG base64 encoded data.
        /// </summary>
        public static readonly string HtmlAppLogo;

        /// <summary>
        /// The HTML_STYLE format.
        /// </summary>
        public static readonly string HTML_STYLE;

        /// <summary>
        /// The JS_GENERAL format.
        /// </summary>
        public static readonly string JS_GENERAL;

        /// <summary>
        /// The JS_LINE_GROUP format.
        /// </summary>
        public static readonly string JS_LINE_GROUP;

        /// <summary>
        /// The JS_ROW_FILTER format.
        /// </summary>
        public static readonly string JS_ROW_FILTER;

        /// <summary>
        /// The ROW_FILTER_DIV format.
        /// </summary>
        public const string ROW_FILTER_DIV = "<div id='toolBar' class='no-print'>\r\n <button id='rowFilterToggle' class='no-print' type='button'>Filter Rows</button>\r\n <button id='rowFilterReset' class='no-print' type='button'>Reset Filter</button>\r\n <button id='lgViewButton' class='no-print' type='button' hidden>Open Line Group View</button>\r\n <div id='rowFilterPanel' class='no-print' hidden><select id='rowFilterSelect' multiple size='8'></select></div>\r\n</div>";

        /// <summary>
        /// Labels h02 through h50, 49 entries in all, filled by the static constructor.
        /// </summary>
        public static readonly string[] h02_h50;

        #endregion

        #region [ Static ]

        /// <summary>
        /// If a text resource is missing, LoadEmbeddedText throws and the runtime wraps the
        /// exception in TypeInitializationException. Every later access to the class then fails as
        /// well, whereas a missing logo only falls back to a text label.
        /// </summary>
        static ReportConstants()
        {
            HtmlAppLogo = GenerateHtmlAppLogoTag();

            // Resource names are matched exactly, case included, against the manifest of the
            // executing assembly. A name here must therefore equal the resource's manifest name
            // character for character.
            HTML_STYLE = CompressEmbeddedText("RaldeRia.PowerQuality.Reporting.Html.Resources.Style.css");
            JS_GENERAL = CompressEmbeddedText("RaldeRia.PowerQuality.Reporting.Html.Resources.General.js");
            JS_LINE_GROUP = CompressEmbeddedText("RaldeRia.PowerQuality.Reporting.Html.Resources.LineGroup.js");
            JS_ROW_FILTER = CompressEmbeddedText("RaldeRia.PowerQuality.Reporting.Html.Resources.RowFilter.js");

            // Index i holds harmonic order i + 2 formatted with D2, so i = 0 gives "h02", i = 7
            // gives "h09" and i = 48 gives "h50".
            h02_h50 = new string[49];
            for (int i = 0; i < 49; i++)
            {
                h02_h50[i] = $"h{(i + 2):D2}";
            }
        }

        /// <summary>
        /// Has no body. Calling it forces the static constructor to run at a chosen moment, so
        /// resource loading, and any TypeInitializationException, happens there rather than at the
        /// first report.
        /// </summary>
        public static void Init()
        {

        }

        /// <summary>
        /// Loads a manifest text resource and minifies it. It throws the same
        /// InvalidOperationException as LoadEmbeddedText when the name is not found.
        /// </summary>
        private static string CompressEmbeddedText(string resourceLocation)
        {
            return CompressHtml(LoadEmbeddedText(resourceLocation));
        }

        /// <summary>
        /// Reads the whole resource as one string using StreamReader's default UTF-8 decoding,
        /// which also honours a byte order mark. Unlike CompressEmbeddedText, it returns the text
        /// unchanged.
        /// </summary>
        public static string LoadEmbeddedText(string resourceLocation)
        {
            // GetManifestResourceStream returns null rather than throwing for an unknown name,
            // which is why the explicit check follows.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceLocation))
            {
                if (stream == null)
                    throw new System.InvalidOperationException("LoadEmbeddedText - Resource not found: " + resourceLocation);

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
   
        /// <summary>
        /// Builds an img tag with the PNG bytes inlined as a base64 data URI, so the page shows the
        /// logo without a separate file. When the resource is absent it returns a styled text div
        /// instead of throwing.
        /// </summary>
        private static string GenerateHtmlAppLogoTag()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RaldeRia.APP Logo_Square4_Flat.png"))
            {
                if (stream == null)
                    return "<div style='color: darkblue; font-weight: bold; font-family: Arial, sans-serif;'>Northwind Instruments</div>";

                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                // Base64 output is four characters for every three bytes; for example, a 3000-byte
                // PNG becomes a 4000-character string.
                string base64 = System.Convert.ToBase64String(bytes);
                return "<img src='data:image/png;base64," + base64 + "' alt='Logo' style='max-width:150px; height:auto;' />";
            }
        }

        /// <summary>
        /// Compresses the given HTML content by removing comments, extra whitespace,
        /// and newline characters. Returns a string with no inner newlines,
        /// wrapped in a single leading and trailing newline.
        /// </summary>
        /// <param name="input">The HTML content to compress.</param>
        /// <returns>Compressed HTML string.</returns>
        private static string CompressHtml(string input)
        {
            // Null, empty or whitespace-only input yields an empty string, without the surrounding
            // newlines added below. Example: "a { b; } // c\n d" becomes "a { b; } \n d" after
            // comment removal, then "a { b; } d" after collapsing, and "a{b;}d" after symbol
            // trimming. It is returned as "\na{b;}d\n".
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            // 1) Remove all comments (CSS and JS).
            input = RemoveAllComments(input);

            // 2) Collapse all consecutive whitespace (including blank lines) into one space.
            input = CollapseWhitespace(input);

            // 3) Remove spaces around HTML/CSS/JS symbols (e.g. '{', '}', ';', etc.).
            input = RemoveSpacesAroundSymbols(input);

            // Return with a single leading and trailing newline
            return $"\n{input}\n";
        }

        /// <summary>
        /// Removes all comments:
        ///  - JS: /* ... */ or // ...
        ///  - CSS: /* ... */
        /// </summary>
        private static string RemoveAllComments(string input)
        {
            // We'll do a simplistic approach that handles multi-line block comments
            // and single-line // comments. It won't handle every nuance (like
            // comment markers inside strings), but it's often good enough for a
            // utility-level approach.

            var sb = new StringBuilder(input.Length);
            bool inBlockComment = false;
            bool inSingleLineComment = false;

            int i = 0;
            while (i < input.Length)
            {
                // Check for '/* */' blocks
                if (!inBlockComment && !inSingleLineComment &&
                    i + 1 < input.Length &&
                    input[i] == '/' && input[i + 1] == '*')
                {
                    inBlockComment = true;
                    i++; // skip '*'
                    i++;
                    continue;
                }
                else if (inBlockComment &&
                         i + 1 < input.Length &&
                         input[i] == '*' && input[i + 1] == '/')
                {
                    inBlockComment = false;
                    i += 2; // skip '*/'
                    continue;
                }

                // Check for '//' single-line comments
                if (!inBlockComment && !inSingleLineComment &&
                    i + 1 < input.Length &&
                    input[i] == '/' && input[i + 1] == '/')
                {
                    // Only '\r' or '\n' ends this state, so a // comment on the last line with no
                    // trailing newline removes the rest of the input.
                    inSingleLineComment = true;
                    i += 2;
                    continue;
                }
                else if (inSingleLineComment && (input[i] == '\r' || input[i] == '\n'))
                {
                    inSingleLineComment = false;
                    // The newline ending the comment is kept.
                    sb.Append(input[i]);
                    i++;
                    continue;
                }

                // Keep everything else, unless we're in a comment
                if (!inBlockComment && !inSingleLineComment)
                {
                    sb.Append(input[i]);
                }

                i++;
            }

            return sb.ToString();
        }

        private static string RemoveBlockComments(string input)
        {
            var sb = new StringBuilder(input.Length);
            bool inBlockComment = false;

            int i = 0;
            while (i < input.Length)
            {
                if (!inBlockComment && i + 1 < input.Length && input[i] == '/' && input[i + 1] == '*')
                {
                    inBlockComment = true;
                    i++; // skip '*'
                }
                else if (inBlockComment && i + 1 < input.Length && input[i] == '*' && input[i + 1] == '/')
                {
                    inBlockComment = false;
                    i++; // skip '/'
                }
                else if (!inBlockComment)
                {
                    sb.Append(input[i]);
                }
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces consecutive whitespace with a single space, effectively removing blank lines.
        /// </summary>
        private static string CollapseWhitespace(string input)
        {
            // char.IsWhiteSpace covers spaces, tabs, '\r' and '\n', so a run such as "\r\n\t  "
            // becomes a single space. The final Trim removes the space left by a leading or
            // trailing run, so "  a\n\n b " becomes "a b".
            var sb = new StringBuilder(input.Length);
            bool inWhitespace = false;

            foreach (char c in input)
            {
                if (char.IsWhiteSpace(c))
                {
                    if (!inWhitespace)
                    {
                        sb.Append(' ');
                        inWhitespace = true;
                    }
                }
                else
                {
                    sb.Append(c);
                    inWhitespace = false;
                }
            }

            // Trim leading/trailing whitespace
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Determines whether spaces around the given token are removed:
        /// '!', '&amp;', '(', ')', ',', ':', ';', '&lt;', '=', '>', '?', '{', '|', '}'.
        /// </summary>
        private static bool CheckSpecialChars(char c)
        {
            // Only these characters lose the spaces around them. Spaces around '+', '-', '.', '*',
            // '/' and '[' stay, so "a * b" and "calc(a + b)" are left as is.
            switch (c)
            {
                // Symbols are checked one character at a time, so multi-character operators work
                // too. For example, "a && b" becomes "a&&b" because the second '&' finds no space
                // before it, and "x => y" becomes "x=>y".
                case '!':
                case '&':
                case '(':
                case ')':
                case ',':
                case ':':
                case ';':
                case '<':
                case '=':
                case '>':
                case '?':
                case '{':
                case '|':
                case '}':
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Removes spaces around the tokens accepted by <see cref="CheckSpecialChars"/>.
        /// This is a naive approach that may break code that intentionally uses spaces around these characters inside strings.
        /// </summary>
        private static string RemoveSpacesAroundSymbols(string input)
        {
            // 1) Remove a space before these symbols if there's a space
            // 2) Remove a space after them if there's a space
            // This may break JS code in some edge cases (e.g., strings).

            var sb = new StringBuilder(input.Length);
            // Only one space on each side is handled, which is enough after CollapseWhitespace
            // because no two spaces remain adjacent. Example: "if (a) { b(); }" becomes
            // "if(a){b();}".
            int i = 0;

            while (i < input.Length)
            {
                char c = input[i];

                // If it's one of these key delimiters, remove spaces around it.
                if (CheckSpecialChars(c))
                {
                    // Remove trailing space if present
                    if (sb.Length > 0 && sb[sb.Length - 1] == ' ')
                        sb.Length--;

                    sb.Append(c);

                    // Skip any space right after
                    int nextIndex = i + 1;
                    // When a space follows the symbol, this increment plus the one at the loop end
                    // moves past both the symbol and the space, so the space is never appended.
                    if (nextIndex < input.Length && input[nextIndex] == ' ')
                        i++;
                }
                else
                {
                    sb.Append(c);
                }
                i++;
            }

            return sb.ToString();
        }

        #endregion
    }
}
