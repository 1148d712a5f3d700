using System.Linq;

namespace AppDSP_PC
{
    /// <summary>First character of command from PC.</summary>
    public enum DSP_CMD_1ST_CHAR
    {
        /// <summary>
        /// Values are the ASCII characters sent on the wire, so changing one breaks the protocol
        /// with the board.
        /// </summary>
        DSP_CMD_ASK = 'A',
        DSP_CMD_CLEAR = 'C',
        DSP_CMD_DATA = 'D',
        DSP_CMD_MSG = 'M',
        DSP_CMD_SET = 'S'
    }

    /// <summary>Second character of command from PC starting with 'A'.</summary>
    public enum DSP_CMD_2ND_CHAR_ASK
    {
        DSP_ASK_START_CFG = 'C',
        DSP_ASK_INITIALIZE = 'I',
        DSP_ASK_JUST_INITIALIZED_FLAG = 'J',
        DSP_ASK_LED_ALARM_BITS = 'L',
        /// <summary>
        /// Case matters: 'n', 'p' and 'P' are separate commands.
        /// </summary>
        DSP_ASK_PTOFDAY_TESTRUN = 'n',
        DSP_ASK_PTOFDAY_AT_SEC = 'p',
        DSP_ASK_PTOFDAY = 'P',
        DSP_ASK_REVISION = 'R'
    }

    /// <summary>Second character of command from PC starting with 'C'.</summary>
    public enum DSP_CMD_2ND_CHAR_CLEAR
    {
        DSP_CLEAR_JUST_INITIALIZED_FLAG = 'j',
    }

    /// <summary>Second character of command from PC starting with 'D'.</summary>
    public enum DSP_CMD_2ND_CHAR_DATA
    {
        DSP_DATA_LT_RECOVERY = 'l',
        DSP_DATA_LT = 'L',
        DSP_DATA_TOSC = 'M',
        DSP_DATA_ONCE = 'O',
        DSP_DATA_TRIG = 'P',
        DSP_DATA_TRAN = 'T'
    }

    /// <summary>Second character of command from PC starting with 'M'.</summary>
    public enum DSP_CMD_2ND_CHAR_MSG
    {
        /// <summary>
        /// DSP_MSG_NONE is 0, not a character, so it can never match a received message byte.
        /// </summary>
        DSP_MSG_NONE = 0,
        DSP_MSG_1PPS = '1',
        DSP_MSG_CROSSTR = 'C',
        DSP_MSG_ERROR = 'E',
        DSP_MSG_FAULT_PTOFDAY = 'F',
        DSP_MSG_SER_FAULT_PTOFDAY = 'G',
        DSP_MSG_JUST_INITIALIZED_FLAG = 'J',
        DSP_MSG_LT_NEXT_PTOFDAY = 'K',
        DSP_MSG_LED_ALARM_BITS = 'L',
        DSP_MSG_PTOFDAY_AT_SEC = 'p',
        DSP_MSG_PTOFDAY = 'P',
        DSP_MSG_PTOFDAY_TESTRUN = 'n',
        DSP_MSG_REVISION = 'R',
        DSP_MSG_EV_AND_TRIG_FLAGS = 'T'
    }

    /// <summary>Second character of command from PC starting with 'S'.</summary>
    public enum DSP_CMD_2ND_SET
    {
        DSP_SET_ANCH_CFG = 'A',
        DSP_SET_MAX_EVSTATES_CNT = 'B',
        DSP_SET_LED_ALARM = 'C',
        DSP_SET_EV_START_TYPES = 'D',
        DSP_SET_EV_DFR_ENABLED = 'E',
        DSP_SET_LINE_FREQ_50HZ = 'F',
        DSP_SET_EV_SER_ENABLED = 'G',
        DSP_SET_HYSTERESIS = 'H',
        DSP_SET_EV_INPUT_INDEX = 'I',
        DSP_SET_TRIG_ENABLED = 'J',
        DSP_SET_FREQ_STEP_TRIG = 'K',
        /// <summary>
        /// 'k' and 'K' are separate commands, and so are 'u'/'U' and 'v'/'V'.
        /// </summary>
        DSP_SET_MIN_RMS = 'k',
        DSP_SET_LT_EVERY_NSAMP = 'L',
        DSP_SET_PTOFDAY_DIFF = 'M',
        DSP_SET_PTOFDAY = 'N',
        DSP_SET_ALARMS_ON_DEFAULT = 'O',
        DSP_SET_PROCESS_TYPES = 'P',
        DSP_SET_NSAMP_PER_SEC = 'S',
        DSP_SET_TRIG_TYPES = 'T',
        DSP_SET_TRIP_IF_NSAMP_OVER = 'u',
        DSP_SET_TRIP_IF_UNDER = 'U',
        DSP_SET_TRIP_IF_ROC_OVER = 'v',
        DSP_SET_TRIP_IF_OVER = 'V',
        DSP_SET_TRIG_INPUTS = 'W'
    }

    public enum ENUM_DSP_TRIG : int
    {
        DSP_TRIG_OVER = 0,
        DSP_TRIG_UNDER,
        DSP_TRIG_BOTH,
        /// <summary>
        /// DSP_TRIG_NTRIG is the count of trigger types, not a type itself.
        /// </summary>
        DSP_TRIG_NTRIG
    };

    /// <summary>
    /// LED flags occupy bits 4 to 15 and alarm flags bits 16 to 23, so both can be ORed into one
    /// 32-bit word without clashing.
    /// </summary>
    public enum ENUM_DSP_LED : uint
    {
        DSP_LED_SOE_REC = 0x00000010,
        DSP_LED_CONT_REC = 0x00000020,
        DSP_LED_TRANS_REC = 0x00000040,
        DSP_LED_PRINTER_ERR = 0x00000080,
        DSP_LED_CHASSIS_COMM_ERR = 0x00000100,
        DSP_LED_MASTER_COMM_ERR = 0x00000200,
        DSP_LED_DISKFULL = 0x00000400,
        DSP_LED_SYNC_LOSS = 0x00000800,
        DSP_LED_OFFLINE = 0x00001000,
        DSP_LED_1PPS = 0x00002000,
        DSP_LED_ONLINE = 0x00004000,
        DSP_LED_POWER = 0x00008000
    }

    /// <summary>
    /// Each alarm is a single bit, so several can be combined and tested with a mask.
    /// </summary>
    public enum ENUM_DSP_ALARM : uint
    {
        DSP_ALARM_NONE = 0,
        DSP_ALARM1 = 0x00010000,
        DSP_ALARM2 = 0x00020000,
        DSP_ALARM3 = 0x00040000,
        DSP_ALARM4 = 0x00080000,
        DSP_ALARM5 = 0x00100000,
        DSP_ALARM6 = 0x00200000,
        DSP_ALARM7 = 0x00400000,
        DSP_ALARM8 = 0x00800000
    };

    // Check out dsp_global.h at DSP side for details.
    public enum ENUM_DSP_START_TYPES : int
    {
        /// <summary>
        /// The numeric values must match the board's definitions exactly.
        /// </summary>
        DSP_EVENT_NONE = 0,
        DSP_EVENT_RAISE_EDGE = 1,     // rising threshold and below falling threshold
        DSP_EVENT_FALL_EDGE = 2,      // falling threshold and above rising threshold
        DSP_EVENT_BOTH_EDGE = 3,      // both threshold
        DSP_EVENT_PRI_RAISE_EDGE = 4, // priority of rising threshold when rising threshold and above falling threshold
        DSP_EVENT_PRI_FALL_EDGE = 5,  // priority of falling threshold when falling threshold and below rising threshold
        DSP_EVENT_PRI_BOTH_EDGE = 6,  // priority of both threshold when both threshold equal
    };

    // Check out dsp_global.h at DSP side for details.
    public enum ENUM_DSP_PROC : int
    {
        /// <summary>
        /// DSP_PROC_NPROC is the count of processes and must remain last.
        /// </summary>
        DSP_PROC_NONE = 0,        // no process
        DSP_PROC_RMS = 1,         // RMS level measurement
        DSP_PROC_HZ_STEP = 2,     // Hz or step measurement
        DSP_PROC_ZSEQ = 3,        // zero sequence component
        DSP_PROC_PSEQ = 4,        // positive sequence component
        DSP_PROC_NSEQ = 5,        // negative sequence component
        DSP_PROC_MAX_HARMONIC = 6,// maximum harmonic value
        DSP_PROC_THD = 7,         // THD
        DSP_PROC_1PH_W = 8,       // single phase W
        DSP_PROC_1PH_VR = 9,      // single phase VAR 
        DSP_PROC_1PH_PF = 10,     // single phase power factor
        DSP_PROC_3PH_W = 11,      // 3-phase W
        DSP_PROC_3PH_VR = 12,     // 3-phase VAR
        DSP_PROC_3PH_PF = 13,     // 3-phase power factor
        DSP_PROC_IMPULSE = 14,    // impulse
        DSP_PROC_IMBALANCE = 15,  // imbalance
        DSP_PROC_FLICKER = 16,    // flicker
        DSP_PROC_HZ = 17,         // real HZ
        DSP_PROC_HZ_SIGN = 18,    // signed HZ value
        DSP_PROC_GEN_W = 19,      // generator W
        DSP_PROC_GEN_VR = 20,     // generator VAR
        DSP_PROC_GEN_PF = 21,     // generator power factor
        DSP_PROC_MAG = 22,        // magnitude
        DSP_PROC_RVC = 23,        // rapid voltage change
        DSP_PROC_TRD = 24,        // Total Rated current Demand Distortion
        DSP_PROC_TDD = 25,        // Total Demand Distortion
        DSP_PROC_NPROC = 26       // number of process
    }

    /// <summary>
    /// Order sets the values, so inserting a member shifts every state after it.
    /// </summary>
    public enum PQ_STATE : int
    {
        PQ_NORMAL = 0,  // normal
        PQ_DIP,         // dip
        PQ_SWELL,       // swell
        PQ_INTERRUPT,   // interruption
        PQ_MIXED,       // mixed state
        PQ_NONE,        // state that don't fit in above list
        PQ_DIP_PENDING, // subcycle threshold triggered, pending for 1-cycle value completion, if any
        PQ_RVC          // rapid voltage change
    };
}
