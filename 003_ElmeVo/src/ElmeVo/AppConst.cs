using System;

namespace ElmeVo
{

    public static class AppConst
    {
        // Application versions
        public const string AppSoftwarePackageVersion = "V3.4.5";

        // Application process name
        public const string ClearViewProcessName = "ClearView";
        public const string DalvoBexProcessName = "DalvoBex";
        public const string GooseCapProcessName = "GooseCap";

        public const short PAR_LATEST_VERSION = 2;      // DSP parameters latest version
        public const int MaxSVPerChassis = 3;           // DSP_ANCH_PER_BRD ; DSP_MAX_SV_PARTREAM = DSP_ANCH_PER_BRD
        public static readonly TimeSpan T_10min = TimeSpan.FromMinutes(10.0);

        /// <summary>
        /// Row 0 is the normal phase order and row 1 has phases A and C swapped; both rows must
        /// keep the same column order.
        /// </summary>
        public static readonly string[,] PhaseName = new string[2, 20]{
            {"Va", "Vb", "Vc", "Ia", "Ib", "Ic", "In", "Vn", "Ir", "Vab", "Vbc", "Vca", "Vdc", "Idc", "Ifd", "Itc", "Vcar", "Vplt", "Vpol", "Ipol"},
            {"Vc", "Vb", "Va", "Ic", "Ib", "Ia", "In", "Vn", "Ir", "Vcb", "Vba", "Vac", "Vdc", "Idc", "Ifd", "Itc", "Vcar", "Vplt", "Vpol", "Ipol"}
        };

        public const string FolderPqWeeklyReport = "Weekly";
        public const string FolderPqDailyReport = "Daily";
        public const string FolderPqComplianceReport = "Compliance Report";

        /// <summary>
        /// Must stay in step with the comment's 1 + 50x count; only the constant itself is used.
        /// </summary>
        public const int MAXN_HARMONIC = 49;       // = 1(DC)+50x
        public const int N3SEC_A_DAY = 28800;      /* = 24*3600/3   number of 3sec blocks a day */
        public const int N3SEC_A_10MIN = 200;      /* = 10*60/3;    number of 3sec blocks a 10 min */
        public const int N10MIN_A_DAY = 144;       /* = 24*6        number of 10 min a day */
        public const int N10MIN_A_WEEK = 1008;     /* = 7*24*6      number of 10 min a week */
        public const int MAX_DAYS_A_YEAR = 366;
        public const int MAX_WEEKS_A_YEAR = 54;

        // Hi-res data information.
        public const int PQ_HD_DATA_LENGTH = 200;  /* fit the X axis (Millisec.). Only -100ms~200ms is displayed. */

        public const int N_PQ_PHASE = 6;            /* Ia,Ib,Ic,Va,Vb,Vc */

        public const string GooseCapName = "GooseCap.exe";

        public const string DataPathTag = "DataPath";
        public const string SetupPathTag = "SetupPath";
        public const string RecIDTag = "RecID";
        public const string RecInfFName = "Recorder.inf";

        /* GCMD Extension command definition; consume Port15 traffic only */
        public const string GCMD_extension = "gcmd";

        /* Send Port 15 command */    // 0 = Off, 1 = On
        public const string Cmd_Perpetual_Set = "GSPS.cmd";  //  Fault and disturbance
        public const string Cmd_Perpetual_Clear = "GSPC.cmd";   // Fault and disturbance recovery
        public const string Cmd_Alarm = "GSAL.cmd";   // External Target/Alarm.

        public const string CfgTimeFormat = "dd/MM/yyyy,HH:mm:ss.ffffff";

        public const string RecSetupFolderName = "Setup";
        public const string DrvSerFolderName = "SerData";
        public const string DrvFolderName = "DrvData";
        public const string PQDataFolderName = "PQData";
        public const int DefaultRecID = 0;
        /// <summary>
        /// 10 MiB = 10485760 bytes.
        /// </summary>
        public const long FileSizeThresholdInBytes = 10 * 1024 * 1024;

        public const int DSP_MAXN_BRD_PER_DSP = 10;
        /// <summary>
        /// BMask[n] selects bit n, and NotBMask[n] is its complement for clearing that bit.
        /// </summary>
        public static readonly byte[] BMask = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };               //  mask of each individual bit
        public static readonly byte[] NotBMask = { 0xFE, 0xFD, 0xFB, 0xF7, 0xEF, 0xDF, 0xBF, 0x7F }; //  mask of each individual bit, inverted


        public static void Init()
        {
        }
    }
}
