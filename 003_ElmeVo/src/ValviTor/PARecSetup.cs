/*
 * Holds a recorder's setup as plain in-memory records. SPARec gathers them: an SRmSetup, a CPARecH
 * header of recording and retention defaults, and arrays of chassis, analog, trigger, event, Tw
 * and PQ line-group records. Most types are bare fields; the only logic is defaults, copying, and
 * small string conversions. CDspProc maps DSP processing names to ENUM_DSP_PROC by table position.
 * CEventRec and CTwaveRec pack and unpack compound description and address strings. Nothing here
 * reads or writes storage, so callers must fill the arrays before indexing them.
 */
using AppDSP_PC;
using ElmeVo;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ValviTor
{
    public static class CDspProc
    {
        /// <summary>
        /// The position of each name is its ENUM_DSP_PROC value, so entries must stay in enum
        /// order; inserting a name shifts every later mapping.
        /// </summary>
        public static readonly string[] Desc = { "Disabled", "RMS", "Hz_Step",
        "0Seq", "+Seq", "-Seq", "HD",
        "THD", "1p-W", "1p-Vr", "1p-PF",
        "3p-W", "3p-Vr", "3p-PF", "Impulse", "Unbalance",
          "Flicker", "Hz", "Hz_Sign",
          "Gen-W", "Gen-Vr", "Gen-PF",
        "Mag", "RVC", "TRD",
        "TDD" };

        public static string GetDesc(int p)
        {
            // Clamps any index outside 1..Length-1 to 0, so negative or too-large values show as
            // "Disabled" instead of throwing; for example, GetDesc(99) returns "Disabled".
            if (p <= 0 || p >= Desc.Length) p = 0;
            return Desc[p];
        }
        public static AppDSP_PC.ENUM_DSP_PROC GetEnum(string dsc)
        {
            // Exact, case-sensitive linear search. "rms" matches nothing, so it falls through to
            // DSP_PROC_NONE, while "RMS" returns (ENUM_DSP_PROC)1.
            for (int i = 0; i < Desc.Length; i++)
                if (dsc == Desc[i]) return (AppDSP_PC.ENUM_DSP_PROC)i;
            return AppDSP_PC.ENUM_DSP_PROC.DSP_PROC_NONE;
        }

    }

    public class SRmSetup
    {
        public short IPPort;
        public short TwIPPort;
        public byte TimeSyncWith;
        public Int32 FaultLedOnInSec;
        public Int32 DiskAlarmMBytes;
        public bool Dnp3AsSlave;
        public bool Dnp3AsMaster;
        public bool ReportAlarmAsSer;
        public Int32 DspTempLimit;
        public bool Pmu;
        public short SyncLossDelayInMin;
        public Int32 NHrDiffToGPS;
        public int NHardDrive;
        public bool AutoDST;
        public bool GooseCap;
        /// <summary>
        /// The array has 18 slots, but each slot is null until a List is assigned, so code must
        /// allocate a slot before adding to it.
        /// </summary>
        public List<int>[] AlarmNum = new List<int>[18];
    }

    public class CPqLineGroup
    {
        public string LineName;

        public List<int> PqPhsAn = new List<int>();
        public bool IsLL;
        public bool IsGen;
        public double LineVDin;

        /// <summary>
        /// The field initializer creates PqPhsAn before this body runs, so SetDefault can call
        /// Clear on it.
        /// </summary>
        public CPqLineGroup()
        {
            SetDefault();
        }
        public void SetDefault()
        {
            LineName = "";
            PqPhsAn.Clear();
            IsLL = false;
            IsGen = false;
            // The default line value is 0.48, the same default CPARecH-related code would see for
            // a fresh line group.
            LineVDin = 0.48;
        }
        /// <summary>
        /// The copy constructor does not call SetDefault; it sets every field from other, so
        /// nothing is left at its default. The list is filled through PqPhsAn.Assign.
        /// </summary>
        public CPqLineGroup(CPqLineGroup other)
        {
            LineName = other.LineName;
            PqPhsAn.Assign(other.PqPhsAn);
            IsLL = other.IsLL;
            IsGen = other.IsGen;
            LineVDin = other.LineVDin;
        }
        public CPqLineGroup Assign(CPqLineGroup rhs)
        {
            // A reference-equality guard skips self-assignment, so the list is never assigned from
            // itself. Returning this allows chained calls.
            if (this != rhs)
            {
                LineName = rhs.LineName;

                PqPhsAn.Assign(rhs.PqPhsAn);
                IsLL = rhs.IsLL;
                IsGen = rhs.IsGen;
                LineVDin = rhs.LineVDin;
            }
            return this;
        }

    }

    public class CSvRecList : List<CSvRec>
    {
        /// <summary>
        /// Sums NAn over all records, so an empty list gives 0. For example, one line-format record
        /// (8) plus one PVM record (1) gives 9.
        /// </summary>
        public int NAn()
        {
            int sum = 0;
            for (int i = 0; i < this.Count; i++)
            {
                sum += base[i].NAn;
            }
            return sum;
        }
    }
    public class CSvRec
    {
        public string SvId = "";
        public string Mac = "";
        public char Format;
        public int NAn;
        public char ValType;
        public int CellWidth;
        public string Sf = "";
        public char Primary;

        public CSvRec()
        {
            SetLineDefault();
        }
        public void SetLineDefault()
        {
            // An existing non-empty Mac survives a reset; only an empty one gets the placeholder.
            if (Mac == "") Mac = "00:00:00:00";
            Format = 'L'; NAn = 8; ValType = 'i'; CellWidth = 8; Primary = 'Y';
            // Eight pipe-separated scale factors, one per channel of the NAn = 8 line format. Keep
            // the count equal to NAn if either changes.
            Sf = "0.001|0.001|0.001|0.001|0.01|0.01|0.01|0.01";
        }
        public void SetPvmDefault()
        {
            if (Mac == "") Mac = "00:00:00:00";
            Format = 'P'; NAn = 1; ValType = 's'; CellWidth = 2; Primary = 'N';
            // The PVM layout has one short channel with a single factor, matching NAn = 1.
            Sf = "1";
        }
        public string FormatStr()
        {
            // Only 'P' reads as PVM; any other character, including an unset '\0', displays as
            // "Line".
            return Format == 'P' ? "PVM" : "Line";
        }
        public string ValTypeStr()
        {
            // Likewise, only 's' means short and everything else shows "int". In PrimaryStr only
            // 'N' shows "No".
            return ValType == 's' ? "short" : "int";
        }
        public string PrimaryStr()
        {
            return Primary == 'N' ? "No" : "Yes";
        }
    }
    public class SChassisRec
    {
        /// <summary>
        /// Eleven slot codes per chassis, each '\0' until set.
        /// </summary>
        public char[] iSlots = new char[11];
        public string IPAddr = "";
        public bool Ignore;
        public bool Ext_1PPS;
        public bool IsGPU;
        public bool DoPq;
        public CSvRecList Sv = new CSvRecList();
    }

    public class CPARecH
    {
        /// <summary>
        /// Restores the same values as the field initializers below. The exceptions are
        /// PowerRoCPrefaultSec and PowerRoCPostfaultSec, which have no initializers: they are 0 on
        /// a new object and only become 10 once SetDefault runs.
        /// </summary>
        public void SetDefault()
        {
            version = 0;
            station = "Dummy Station";
            IsLineFreq50Hz = false; IsCBA = false; IsKm = false;
            NChassis = 0;
            MasterDspi = 0; nAnCh = 0; nEvCh = 0; nTrCh = 0; nTwCh = 0;
            UseExtShunt = false;
            OverwriteOldRec = false;
            AddTRateToExt = false;
            LimitNFaultTo = 0;
            NSerChan = 0;
            SerNMinRestore = 0;
            IsSerOnly = false;
            EvDebounce = 4; EvNoMiss = false;
            SerNMinStop = 0;
            SerNEvStop = 0;
            prefault = 100; postfault = 100; fault_limit = 500; SampRate = 4800;
            ExtdFaultLimit = 10;
            ExtdPrefault = 10;
            ExtdPostfault = 10;
            ExtdSampRate = 0;
            ExtdRmsCyPerPt = 1;
            IsExtdRmsPhs = false;
            ContRecCyclePerPt = 2; ContRecDays = 30; ContOsclgrDays = 3; ContTOscDays = 0; IsContPQData = false;
            TrNEvStop = 0;
            TrNMinStop = 0;
            TrNMinRestore = 0;
            IsTrStopForDisturbOnly = false;
            Daily3sPQDays = 10;
            Daily10mPQDays = 90;
            Weekly2hPQDays = 365;
            DailyPstPQDays = 90;
            WeeklyPltPQDays = 90;
            HarVShortPQDays = 10;
            HarShortPQDays = 90;
            PqdifDays = 3650;
            AutoPQDIF = false;
            IsDoPqHar = true;
            nPqLines = 0;
            PQFlagDays = 730;
            PQWeeklyFlagDays = 3650;
            PowerRoCPrefaultSec = 10;
            PowerRoCPostfaultSec = 10;
        }
        public short version = 0;
        public string station = "Dummy Station";
        public bool IsLineFreq50Hz = false, IsCBA = false, IsKm = false;
        public byte NChassis = 0;
        public short MasterDspi = 0;
        public int nAnCh = 0, nEvCh = 0, nTrCh = 0, nTwCh = 0;
        public bool UseExtShunt = false;
        public bool OverwriteOldRec = false;
        public bool AddTRateToExt = false;
        public uint LimitNFaultTo = 0;
        public int NSerChan = 0;
        public uint SerNEvStop = 0;
        public uint SerNMinStop = 0;
        public uint SerNMinRestore = 0;
        public bool IsSerOnly = false;
        public float EvDebounce = 4.0f;
        public bool EvNoMiss = false;
        public long prefault = 100, postfault = 100, fault_limit = 500;
        public uint SampRate = 4800;
        public long ExtdPrefault = 10, ExtdPostfault = 10, ExtdFaultLimit = 10;
        public uint ExtdSampRate = 0;
        public short ExtdRmsCyPerPt = 1;
        public bool IsExtdRmsPhs = false;
        public short ContRecCyclePerPt = 2, ContRecDays = 30, ContOsclgrDays = 3, ContTOscDays = 0;
        public bool IsContPQData = false;
        public uint TrNEvStop = 0;
        public uint TrNMinStop = 0;
        public uint TrNMinRestore = 0;
        public bool IsTrStopForDisturbOnly = false;
        public short Daily3sPQDays = 10, Daily10mPQDays = 90,
            Weekly2hPQDays = 365,
            DailyPstPQDays = 90, WeeklyPltPQDays = 90,
            HarVShortPQDays = 10, HarShortPQDays = 90;
        public short PqdifDays = 3650;
        public bool AutoPQDIF = false;
        public bool IsDoPqHar = true;
        public short nPqLines = 0;
        public short PQFlagDays = 730;
        public short PQWeeklyFlagDays = 3650;

        /// <summary>
        /// No initializer, so these are 0 until SetDefault is called.
        /// </summary>
        public ushort PowerRoCPrefaultSec, PowerRoCPostfaultSec;
    }

    public class SAnalogRec
    {
        public string adesc = "";
        public string phase = "";
        /// <summary>
        /// Three analog channel indices per record, all 0 initially.
        /// </summary>
        public int[] ach_i = new int[3];
        public char vcflag;
        public float ctpt_ratio;
        public float full_scale;
        public float ExtShunt_mOhm;
        public bool a2ndLoop;
        public float afs;
        public bool doPst;
        public bool doPqFlag;
        public short pqVCh;
        public float pqVDin;
        public float pqFlagHys;
        public float pqVSwell;
        public float pqVDip;
        public float pqVInt;
        public float I_Load;
        public float I_SC;
    }

    public class CEventRec
    {
        public string edesc = "";
        public string aedesc = "";
        public string CrossTrIP = "";
        public char nonc;
        public char estart;
        public char DfrSer;
        public char SerStop;
        public uint SerNEv;
        public uint SerNMinPassed;
        public int SerNMinStop;
        public bool SerRestore;

        public void SetDefault()
        {
            edesc = "SPARE"; nonc = 'o'; estart = 'i';
            // SerNMinStop defaults to -1, which is why it is signed while the other Ser counters
            // are uint. With estart = 'i', DspEvStartType returns 0.
            DfrSer = 'D'; SerStop = 'R'; SerNEv = 0; SerNMinPassed = 0; SerNMinStop = -1; SerRestore = false;
        }
        public uint DspEvStartType()
        {
            // Lowercase 'u', 'd' and 'b' map to 1, 2 and 3; their uppercase forms map to 4, 5 and
            // 6. Any other character, including the default 'i', gives 0.
            switch (estart)
            {
                case 'd':
                    return 2;
                case 'b':
                    return 3;
                case 'u':
                    return 1;
                case 'D':
                    return 5;
                case 'B':
                    return 6;
                case 'U':
                    return 4;
                default:
                    return 0;
            }
        }
        public string GetEvDescForDisplay(bool isAbn)
        {
            // Returns aedesc even when it is empty, unlike GetEvDesc.
            return isAbn ? aedesc : edesc;
        }
        public string GetEvDesc(bool isAbn)
        {
            // Falls back to edesc when no alternate text exists, so the result is non-empty
            // whenever edesc is.
            if (aedesc != "") return isAbn ? aedesc : edesc;
            else return edesc;
        }
        public void Separate_e_and_ae_desc(string desc)
        {
            // The +1 turns IndexOf's -1 into 0 for "not found". For "Brk<a>Trip", IndexOf is 3, so
            // sep is 4: edesc becomes Substring(0,3) = "Brk" and aedesc becomes Substring(6) =
            // "Trip". Only the first "<a>" splits; later ones stay inside aedesc.
            int sep = desc.IndexOf("<a>", StringComparison.Ordinal) + 1;
            if (sep == 0)
            {
                edesc = desc; aedesc = "";
            }
            else
            {
                edesc = desc.Substring(0, sep - 1); aedesc = desc.Substring(sep + 2);
            }
        }
        public string Combine_e_and_ae_desc()
        {
            // This is the inverse of Separate_e_and_ae_desc. The marker is only written when
            // aedesc is non-empty, so a round trip keeps both parts.
            if (aedesc != "") return edesc + "<a>" + aedesc;
            else return edesc;
        }
    }

    public class CTwaveRec
    {
        public string twdesc = "";
        public string BoardIP = "";
        public string OtherEndTwIP = "";
        public string OtherEndIP(ref int tw_i, ref int rid)
        {
            int v_tw_i, v_rid = 0;
            string ipaddr;
            // The pattern is unanchored, so it matches anywhere in the string. For "Tw2@R5@host",
            // group 1 is "2", group 3 is "5" and group 4 is "host"; without the "R5@" part, group
            // 3 fails and rid stays 0.
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(OtherEndTwIP, @"Tw(\d+)@(R(\d+)@)?(\S+)");
            if (m.Success)
            {
                v_tw_i = int.Parse(m.Groups[1].Value);
                if (m.Groups[3].Success) v_rid = int.Parse(m.Groups[3].Value);
                ipaddr = m.Groups[4].Value;
            }
            else return "";

            // Converts the 1-based number in the string to a 0-based index, so "Tw2" yields 1.
            tw_i = v_tw_i - 1;
            rid = v_rid;
            return ipaddr;
        }
        public int OtherEndTwi()
        {
            // Both values start at 0 and a failed match leaves them unchanged. The result is
            // therefore 0 both for "Tw1..." and for text that does not match.
            int tw_i = 0; int rid = 0;
            OtherEndIP(ref tw_i, ref rid);
            return tw_i;
        }
        public int line_i;
        public float line_miles;
        public float ct;
        public float ExtShunt_mOhm;
        public double cf;
        public float tripIfOver;
        public bool Ignore;
        public float tcal_us;
    }

    public class STrigRec
    {
        public string tdesc = "";
        /// <summary>
        /// Six channel indices per trigger; FreqT below holds three values. All start at 0.
        /// </summary>
        public short[] ach_i = new short[6];
        public short trigType;
        public short trigStart;
        public float trigDur;
        public float tripIfOver;
        public float tripIfUnder;
        public float tripIfRocOver;
        public float Hysteresis;
        public float[] FreqT = new float[3];
        public short Priority;
        public short Disturb;
        public float MinRms;
        public float VDinRms;
        public float VSwellRms;
        public float VDipRms;
        public uint TrNEv;
        public uint TrNMinPassed;
        /// <summary>
        /// Signed, unlike TrNEv and TrNMinPassed.
        /// </summary>
        public Int32 TrNMinStop;
        public bool TrRestore;
    }

    public class SPARec
    {
        public SRmSetup s = new SRmSetup();
        public CPARecH h = new CPARecH();

        /// <summary>
        /// These arrays, along with a, t, e, tw and pql below, start as null, so they must be
        /// allocated before use. Only s and h exist on a new SPARec.
        /// </summary>
        public SChassisRec[] c = null;
        public SAnalogRec[] a = null;
        public STrigRec[] t = null;
        public CEventRec[] e = null;
        public CTwaveRec[] tw = null;

        /// <summary>
        /// Holds the PQ line groups.
        /// </summary>
        public CPqLineGroup[] pql = null;
    }
}
