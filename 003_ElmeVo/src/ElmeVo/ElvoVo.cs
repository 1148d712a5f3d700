/*
 * Declares two enums: ENUM_LINE_PHASE gives each measured line quantity a fixed index, with phase
 * voltages and currents first, then line-to-line, DC and other channels; InfFileStatus reports a
 * file's load state, using negative codes for errors.
 */
using System.Runtime;
using System.IO.Compression;
using System.Runtime.ExceptionServices;

namespace ElmeVo
{
    internal enum ENUM_LINE_PHASE : int
    {
        PHASE_VA = 0,
        PHASE_VB = 1,
        PHASE_VC = 2,
        PHASE_IA = 3,
        PHASE_IB = 4,
        PHASE_IC = 5,
        PHASE_IN = 6,
        PHASE_VN = 7,
        PHASE_IR = 8,
        PHASE_VAB = 9,
        PHASE_VBC = 10,
        PHASE_VCA = 11,
        PHASE_Vdc = 12,
        PHASE_Idc = 13,
        PHASE_Ifd = 14,
        PHASE_Itc = 15,
        PHASE_Vcar = 16,
        PHASE_Vplt = 17,
        PHASE_Vpol = 18,
        PHASE_Ipol = 19,
        /// <summary>
        /// Equals 20, the count of the indices 0 to 19 above it.
        /// </summary>
        N_PHASE_ALL = 20,
    }

    public enum InfFileStatus
    {
        // Summary:
        //     Error cases: negative values.
        NotInitialized = -1,
        FileNotFound = -2,
        FileTooLarge = -3,
        // Summary:
        //     Success case.
        Initialized = 0,
    }
}
