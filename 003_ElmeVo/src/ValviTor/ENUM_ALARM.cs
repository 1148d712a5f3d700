/*
 * Gives each alarm a fixed uint index from 0 to 17, numbered without gaps.
 */
namespace ValviTor
{
    public enum ENUM_ALARM : uint
    {
        ALARM_POWER = 0,
        ALARM_ONLINE = 1,
        ALARM_OFFLINE = 2,
        ALARM_SYNC_LOSS = 3,
        ALARM_DISKFULL = 4,
        ALARM_MSTR_COMM_ERR = 5,
        ALARM_CHSS_COMM_ERR = 6,
        ALARM_TRANS_REC = 7,
        ALARM_DISTURB_REC = 8,
        ALARM_SER_REC = 9,
        ALARM_DSP_TEMP = 10,
        ALARM_CONT_REC = 11,
        ALARM_PC_HEALTH = 12,
        ALARM_ANFAIL = 13,
        ALARM_CROSSTR = 14,
        ALARM_TWFAIL = 15,
        ALARM_PRC030 = 16,
        ALARM_HAR_COMPL = 17,
        /// <summary>
        /// Holds 18, the count of the alarms above it, one past ALARM_HAR_COMPL at 17.
        /// </summary>
        ALARM_MAXN_ALARMS = 18
    }
}
