/*
 * Holds shared static enums, each with parallel lookup arrays, plus six integer constants. Each
 * array lists its entries in the same order as its enum's members, so casting an enum value to int
 * indexes its display string or tag.
 */
namespace App.Iec61850.GooseCap
{
    public static class PntEditFormGlobleVariable
    {
        public enum DfrStartType { NA, Abnormal, Normal, Both, Inhibited };

        /// <summary>
        /// For example, (int)DfrStartType.Both is 3, which selects "both" here and 'B' in
        /// DfrStartTypeTag, while NA maps to 'x'.
        /// </summary>
        public static readonly string[] DfrStartTypeStr = new string[] {"NA", "abnormal", "normal", "both", "inhibited"};

        public static readonly char[] DfrStartTypeTag = new char[] {'x', 'A', 'N', 'B', 'I'};

        public enum DfrSerType { NA, DFR, SER, Both };

        public static readonly string[] DfrSerTypeStr = new string[] {"NA", "DFR", "SER", "Both"};

        public static readonly string[] DfrSerTypeTag = new string[] {"NA", "DFR", "SER", "Both"};

        public enum SerRunType { NA, Run, Alarm, Perpetual };

        public static readonly string[] SerRunTypeStr = new string[] {"NA", "Run", "Alarm", "Perpetual"};

        public static readonly char[] SerRunTypeTag = new char[] {'x', 'R', 'A', 'P'};

        /// <summary>
        /// stVal, q and t take indices 0 to 2 into DataTypeStr and DataTypeTag.
        /// </summary>
        public enum DataType { stVal, q, t };
        public static readonly string[] DataTypeStr = new string[] {"Status value", "Quality", "Timestamp"};

        public static readonly string[] DataTypeTag = new string[] {"stVal", "q", "t"};

        public const int G_I = 0;

        public const int DFR_START_I = 1;

        public const int SER_RUN_I = 2;

        public const int TAG_I = 3;

        public const int G_DESC_I = 4;

        public const int DATA_TYPE_I = 5;
    }
}
