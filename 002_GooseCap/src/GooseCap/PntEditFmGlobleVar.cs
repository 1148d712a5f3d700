/*
 * Lookup tables for a point editor's normal state, DFR start, SER run and data type choices, with
 * each string array indexed by its matching enum value. ProcessDfrStartTypeTag and IsNormallyOpen
 * both decode a tag character by searching DfrStartTypeTag, whose first half means normally closed
 * and second half normally open.
 */
namespace GooseCap
{
    //=============================================================
    public static class PntEditFmGlobleVar
    {
        //=============================================================
        public static readonly string[] NormalStateTypeStr = { "open", "close" };
        public enum NormalStateType { Open = 0, Close };

        public static readonly string[] DfrStartTypeStr = { "NA", "up", "down", "both", "inhibited" };
        /// <summary>
        /// Ten tags for five DFR start strings: an index i below 5 pairs with DfrStartTypeStr[i]
        /// and a closed normal state, and an index from 5 up pairs with DfrStartTypeStr[i - 5] and
        /// an open one.
        /// </summary>
        public static readonly char[] DfrStartTypeTag = { 'X', 'N', 'A', 'B', 'I', 'x', 'a', 'n', 'b', 'i' };
        public enum DfrStartType { NA = 0, Up, Down, Both, Inhibited };

        public static readonly string[] SerRunTypeStr = { "NA", "Run", "Alarm", "Perpetual" };
        public static readonly char[] SerRunTypeTag = { 'X', 'R', 'A', 'P' };
        public enum SerRunType { NA = 0, Run, Alarm, Perpetual };

        public static readonly string[] DataTypeStr = { "Status value", "Quality", "Timestamp" };
        public static readonly string[] DataTypeTag = { "stVal", "q", "t" };
        public enum DataType { stVal = 0, q, t };

        public static readonly string DefaultNormalStateType = NormalStateTypeStr[1];
        public static readonly string DefaultDfrStartType = DfrStartTypeStr[0];
        public static readonly string DefaultSerRunType = SerRunTypeStr[0];

        /// <summary>
        /// Consecutive indices 0 to 6, each defined from the one before it, so inserting a new one
        /// shifts every later value.
        /// </summary>
        public const int G_I = 0;
        public const int NORMAL_STATE_I = G_I + 1;
        public const int DFR_START_I = NORMAL_STATE_I + 1;
        public const int SER_RUN_I = DFR_START_I + 1;
        public const int TAG_I = SER_RUN_I + 1;
        public const int G_DESC_I = TAG_I + 1;
        public const int DATA_TYPE_I = G_DESC_I + 1;

        /// <summary>
        /// Returns false when the tag is recognised and both ref strings are set, and true when it
        /// is unknown and they are left unchanged; for example 'a' sits at index 6, giving "open"
        /// and DfrStartTypeStr[1], which is "up".
        /// </summary>
        public static bool ProcessDfrStartTypeTag(char tag, ref string normalStateStr, ref string dfrStartStr)
        {
            for (int i = 0; i < DfrStartTypeTag.Length; i++)
            {
                if (DfrStartTypeTag[i] == tag)
                {
                    if (i < DfrStartTypeStr.Length)
                    {
                        normalStateStr = NormalStateTypeStr[(int)NormalStateType.Close];
                        dfrStartStr = DfrStartTypeStr[i];
                    }
                    else
                    {
                        normalStateStr = NormalStateTypeStr[(int)NormalStateType.Open];
                        dfrStartStr = DfrStartTypeStr[i - DfrStartTypeStr.Length];
                    }
                    return false;
                }
            }
            return true;
        }

        public static bool IsNormallyOpen(char tag)
        {
            for (int i = 0; i < DfrStartTypeTag.Length; i++)
            {
                if (DfrStartTypeTag[i] == tag)
                {
                    // An unknown tag falls through to false, the same answer as for a normally
                    // closed tag.
                    if (i < DfrStartTypeStr.Length) return false;
                    else return true;
                }
            }
            return false;
        }
    }
}
