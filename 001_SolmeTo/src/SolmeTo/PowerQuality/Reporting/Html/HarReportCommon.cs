/*
 * Maps harmonic-type codes to HarmonicType, from either a file-name character or a three-letter
 * label, falling back to THD for anything unrecognised.
 */
namespace SolmeTo.PowerQuality.Reporting.Html
{
    public static partial class HarReport
    {
        public enum HarmonicType
        {
            THD,
            TRD,
            TDD,
        }

        /// <summary>
        /// 'R' gives TRD, 'D' gives TDD, and any other character gives THD.
        /// </summary>
        public static HarmonicType GetHarTypeFromFNameChar(char c)
        {
            if (c == 'R')
                return HarmonicType.TRD;
            else if (c == 'D')
                return HarmonicType.TDD;

            return HarmonicType.THD;
        }

        /// <summary>
        /// Only the middle letter is checked, so "TRD" gives TRD. Null, empty or
        /// non-three-character strings give THD.
        /// </summary>
        public static HarmonicType GetHarmonicType(string s)
        {
            if (string.IsNullOrEmpty(s) || s.Length != 3)
                return HarmonicType.THD;

            switch (s[1])
            {
                case 'R':
                    return HarmonicType.TRD;
                case 'D':
                    return HarmonicType.TDD;
            }
            return HarmonicType.THD;
        }
    }
}
