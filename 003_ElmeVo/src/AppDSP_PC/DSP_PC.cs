namespace AppDSP_PC
{

    public static class DSP_PC
    {
        // DSP_REVISION is the current version of the DSP code revision
        public const uint DSP_REVISION = 0x13e;
	
        public const uint DSP_NSEC_A_DAY = 86400;       // 24*3600
        public const uint DSP_CCLK_FREQ = 100000000;    // Main Clock Frequency = 100MHz.
        public const byte DSP_MAXN_DSP = 40;            // Maximum number of DSP (CPU chassis) in distributed system
        public const int DSP_MAXN_BRD_PER_DSP = 10;

        /* EVCH -> Event Channel, TRCH -> Trigger Channel, TWCH -> Trigger Well Channel, ANCH -> Analogue Channel */
        public const int DSP_ANCH_PER_BRD = 3;     /* maximum analog channels per board */
        public const int DSP_MAXN_ANCH_PER_DSP = 30;// 10*3
 
        public const int DSP_EVCH_PER_BRD = 8;     /* Maximum events (Digital channels) per board */
        public const int DSP_MAXN_EVCH_PER_DSP = 80;// 10*8

        public const int DSP_TRCH_PER_DSP = 30;    /* Number of trigger per DSP */
        /// <summary>
        /// Two 16-bit words are needed to hold 30 trigger bits.
        /// </summary>
        public const int DSP_NTRIGX16 = 2;  //= DSP_TRCH_PER_BRD/16 = 30/16
 
        public const int DSP_TWCH_PER_BRD = 1;     /* Maximum number of Trigger Wells per board */
        public const int DSP_MAXN_TWCH_PER_DSP = 10;// =10*1

        public const uint DSP_FREQ_HZ = 100000000;         /* 100MHz */
        public const uint DSP_MAX_DATA_RATE_HZ = 9600;     /* DSP sends data to CPU at maximum 9600 scans per second */
        public const uint DSP_MAX_SAMP_RATE_HZ = 24000;    /* DSP samples at maximum 24000 scans per second */
        /// <summary>
        /// Largest value that fits in 24 bits.
        /// </summary>
        public const uint DSP_MAX_STORE_SIZE = 0x00ffffff; /* 16777216-1 Maximum store size in scans */


        /*
        * PQ_STATE匯S State Type Chart
        * 狽@復波k{狾l
        * :ササ+ササササササササササササササササササササ+ササササササササササササササササササササササ
        * x Normal State        x Power Normal           x
        * :ササ+ササササササササササササササササササササ+ササササササササササササササササササササササ
        * x Dip               x Voltage Dip            x
        * :ササ+ササササササササササササササササササササ+ササササササササササササササササササササササ
        * x Swell             x Voltage Swell          x
        * :ササ+ササササササササササササササササササササ+ササササササササササササササササササササササ
        * x Interruption      x Voltage Interruption   x
        * :ササ+ササササササササササササササササササササ+ササササササササササササササササササササササ
        * x Mix               x Events Detected /      x
        * x                   x Perturbation Detected  x
        * :ササ+ササササササササササササササササササササ+ササササササササササササササササササササササ
        * x -                 x Undefined              x
        * :ササ+ササササササササササササササササササササ+ササササササササササササササササササササササ
        * x Dip Pending        x Dipe pending           x
        * :ササ+ササササササササササササササササササササ+ササササササササササササササササササササササ
        * x RVC               x Recovered              x
        * :ササ+ササササササササササササササササササササ+ササササササササササササササササササササササ
        * 狭@復波k{狁l
        */

        public static readonly string[] PqFlagStateStr = {    "Normal",
                                                        "Dip",
                                                        "Swell",
                                                        "Interruption",
                                                        "Mixed",
                                                        "-",
                                                        "Dip Pending",
                                                        "RVC"};

        public static readonly char[] PqFlagStateChar = {    'N',
                                                            'D',
                                                            'S',
                                                            'I',
                                                            'M',
                                                            '-',
                                                            'd',
                                                            'R'};
        /// <summary>
        /// Maps a one-letter state code back to its PQ_STATE by position in PqFlagStateChar, so the
        /// array order must match the enum order. Codes are case-sensitive: 'D' is Dip and 'd' is
        /// Dip Pending.
        /// </summary>
        public static PQ_STATE GetPqState(char stateChar)
        {
            for (int i = 0; i < PqFlagStateChar.Length; i++)
            {
                if (PqFlagStateChar[i] == stateChar)
                    return (PQ_STATE)i;
            }
            // Any character not in the table, including '-', yields PQ_NONE rather than throwing.
            return PQ_STATE.PQ_NONE;
        }
        /// <summary>
        /// Combines three phase states into one line state. Mixed is never returned, and a lone
        /// phase in Interruption does not count unless another rule applies.
        /// </summary>
        public static PQ_STATE PqLineState(PQ_STATE phaseA, PQ_STATE phaseB, PQ_STATE phaseC)
        {
            int countInterrupt = 0, countDip = 0, countSwell = 0, countDipPen = 0, countRVC = 0;
            PQ_STATE[] states = { phaseA, phaseB, phaseC};

            for (int i = 0; i < 3; i++)
            {
                switch (states[i])
                {
                    case PQ_STATE.PQ_DIP:
                        countDip++;
                        break;
                    case PQ_STATE.PQ_SWELL:
                        countSwell++;
                        break;
                    case PQ_STATE.PQ_INTERRUPT:
                        countInterrupt++;
                        break;
                    case PQ_STATE.PQ_DIP_PENDING:
                        countDipPen++;
                        break;
                    case PQ_STATE.PQ_RVC:
                        countRVC++;
                        break;
                    // One unset phase makes the whole line unknown, so the remaining phases are
                    // not examined.
                    case PQ_STATE.PQ_NONE:     //value not updated
                        return PQ_STATE.PQ_NONE; //no need to continue.
                }
            }

            // Interruption needs all three phases; with two interrupted and one normal the result
            // is Normal.
            if (countInterrupt == 3) return PQ_STATE.PQ_INTERRUPT;
            // Priority order is Dip, Dip Pending, Swell, RVC; for example Dip, Swell, RVC gives
            // Dip.
            if (countDip > 0) return PQ_STATE.PQ_DIP;
            if (countDipPen > 0) return PQ_STATE.PQ_DIP_PENDING;
            if (countSwell > 0) return PQ_STATE.PQ_SWELL;
            if (countRVC > 0) return PQ_STATE.PQ_RVC;

            return PQ_STATE.PQ_NORMAL;
        }
    }
}
