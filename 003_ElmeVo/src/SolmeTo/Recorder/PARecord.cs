/*
 * Loads, saves and queries one recorder's setup, kept as a text file of key=value lines whose
 * values are comma-separated fields. ReadRec clears the in-memory record and reads the Header and
 * RmSetup lines. It then sizes the chassis array from the header and each channel array from the
 * chassis slot letters, and fills analog, trigger, event, TW, sampled-value and PQ-line entries in
 * that order. WriteRec emits the same keys in the same order, and WriteRnCnGpu writes a separate
 * file for each chassis that has SV streams. Most query methods derive channel counts from each
 * chassis' ten slot characters, so counts, array sizes and analog index ranges agree only while
 * slots and arrays agree. Methods returning bool use true for failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.InteropServices;

using SolmeTo.Shared;
using ValviTor;
using ElmeVo;
using Share = SolmeTo.Shared.Share;

namespace SolmeTo.Recorder
{
    /// <summary>
    /// Wraps one SPARec (header h, setup s and the c/a/t/e/tw/pql arrays) together with the file
    /// paths built from Dir and RecID. It also holds derived totals and a DspAlarm object that
    /// mirrors the alarm lists.
    /// </summary>
    public class PARecord
    {
        /// <summary>
        /// Folder that holds the .par file. Init substitutes the Setup folder under Share.BINDir
        /// when it is given an empty string.
        /// </summary>
        public string Dir = "";
        public int RecID = 0;
        /// <summary>
        /// Running total of SV stream counts declared by GPU chassis rows in ReadChassisCfg. It is
        /// only added to there, so reading another file into the same object adds to the earlier
        /// total.
        /// </summary>
        public int NSvStream { get; set; } = 0;
        /// <summary>
        /// Message from the last failed save, set through ErrMsg. The read path in this class never
        /// sets it.
        /// </summary>
        public string Err = "";
        public SPARec Rec = new SPARec();
        /// <summary>
        /// Path of the .par file. Init builds it from RecID, ReadRec rebuilds it from RecID or a
        /// given name, and WriteRec uses it when no name is passed.
        /// </summary>
        public string FullFileName = "";
        /// <summary>
        /// Companion .ini path built by Init with the same two-digit ID. This class only composes
        /// the path.
        /// </summary>
        public string FullFileNameExCal = "";

        /// <summary>
        /// Mirrors Rec.s.AlarmNum. SetDefaultAlarmNum and ReadHeader call Initialize on it after
        /// they change the alarm lists.
        /// </summary>
        public CDspAlarm DspAlarm = new CDspAlarm();

        /// <summary>
        /// Free text kept under the Note key. ReadRec fills it only after every section parses, and
        /// WriteRec stores it only when it is non-empty.
        /// </summary>
        public string Note = "";

        /// <summary>
        /// Init resets this limit to 35000. The other Least* limits stay at zero in this class.
        /// </summary>
        public double LeastOutWordPerSec = 0;   // overwrite ncWaveform_cycles setting at 64 samples/c 
        public double LeastDspBufferInSec = 0;
        public double LeastInPerSec = 0;
        public double LeastExtInPerSec = 0;

        public double LeastOutInRatio = 0;
        public double LeastInOutDiffInWord = 0;

        /// <summary>
        /// Samples per power cycle, by integer division of the sample rate by the line frequency. A
        /// SampRate of 3840 at 60 Hz gives 64, and 5000 at 60 Hz gives 83 because the fraction is
        /// dropped.
        /// </summary>
        public int SampPerCy()
        {
            return (int)(Rec.h.SampRate / LineFrequency());
        }
        
        public int GetRecID()
        {
            return RecID;
        }

        /// <summary>
        /// ei is a zero-based event index, and Rec.e must hold more than ei entries. Compares the
        /// channel's DfrSer letter with c.
        /// </summary>
        public bool IsDfrSer(int ei, char c)
        {
            return Rec.e[ei].DfrSer == c;
        }

        // Convenient wraps

        public byte LineFrequency()
        {
            // The result is only 50 or 60, so SampPerCy never divides by zero.
            return Rec.h.IsLineFreq50Hz ? (byte)50 : (byte)60;
        }

        public bool IsContRecActive()
        {
            // Continuous recording counts as active only with analog channels present, a nonzero
            // extended sample rate, and at least one of the two retention day counts nonzero.
            return Rec.h.nAnCh != 0 && Rec.h.ExtdSampRate != 0 && (Rec.h.ContRecDays != 0 || Rec.h.ContOsclgrDays != 0);
        }

        public bool IsSerAutoStop()
        {
            // Both the event-count threshold and the minute window must be nonzero. A zero in
            // either turns SER auto-stop off.
            return ((Rec.h.SerNEvStop != 0) && (Rec.h.SerNMinStop != 0));
        }

        public bool IsTrAutoStop()
        {
            // Same rule as IsSerAutoStop, applied to the trigger stop thresholds.
            return ((Rec.h.TrNEvStop != 0) && (Rec.h.TrNMinStop != 0));
        }

        /// <summary>
        /// Stores the message and returns true, so a caller can write return ErrMsg(...) to report
        /// failure under the true-means-error convention.
        /// </summary>
        private bool ErrMsg(string mess)
        {
            Err = mess;
            return true;
        }
      
        public PARecord(string _dir, int recId)
        {
            Init(_dir, recId);
        }

        /// <summary>
        /// Sets the paths and an empty record. Every array is null and every count zero, so
        /// slot-based counters return 0 until InitChassis or ReadRec builds the chassis array.
        /// </summary>
        public void Init(string _dir, int recId)
        {
            if (_dir.Length == 0) Dir = Path.Combine(Share.BINDir, "Setup"); else Dir = _dir;
            RecID = recId;
            // The ID is padded to two digits: RecID 3 in folder D gives D\R03.par, and the next
            // line gives D\R03ExCal.ini.
            FullFileName = string.Format(@"{0}\R{1:D2}.par", Dir, RecID);
            FullFileNameExCal = string.Format(@"{0}\R{1:D2}ExCal.ini", Dir, RecID);

            Rec.c = null;
            Rec.a = null;
            Rec.t = null;
            Rec.e = null;
            Rec.tw = null;
            Rec.pql = null;

            Rec.h.version = 2;
            Rec.h.NChassis = 0;
            Rec.h.MasterDspi = 0;
            Rec.h.nEvCh = 0;
            Rec.h.nAnCh = 0;
            Rec.h.nTrCh = 0;
            Rec.h.nTwCh = 0;

            LeastOutWordPerSec = 35000;
        }
       
        /// <summary>
        /// Same clearing as Init plus nPqLines, but version and the file paths are left untouched.
        /// ReadRec ignores its false result.
        /// </summary>
        private bool FreeRec()
        {
            Rec.c = null;
            Rec.a = null;
            Rec.t = null;
            Rec.e = null;
            Rec.tw = null;
            Rec.pql = null;

            Rec.h.NChassis = 0;
            Rec.h.nAnCh = 0;
            Rec.h.nTrCh = 0;
            Rec.h.nEvCh = 0;
            Rec.h.nTwCh = 0;
            Rec.h.nPqLines = 0;

            return false;
        }
        
        /// <summary>
        /// Returns false on success. A non-empty rmName replaces the numeric ID in the file name,
        /// and FullFileName keeps the new path, so a later WriteRec() writes to that same file.
        /// </summary>
        public bool ReadRec(string rmName)
        {
            List<string> flist = new List<string>();

            // With a string argument the D2 format has no effect, so rmName "X1" gives R X1 joined
            // as RX1.par, while RecID 7 gives R07.par.
            if (rmName.Length == 0) FullFileName = string.Format(@"{0}\R{1:D2}.par", Dir, RecID); else FullFileName = string.Format(@"{0}\R{1:D2}.par", Dir, rmName);
            FreeRec();
            // Each section is later looked up by key from these loaded lines through Values.
            flist.LoadFromFile(FullFileName);

            // The order is required. The header sets NChassis and nPqLines, ReadChassisCfg sizes
            // every array from them and from the slots, and the channel readers then index those
            // arrays. Each reader here returns false, so all of them run.
            if (ReadHeader(flist) ||
                ReadChassisCfg(flist) ||
                ReadAnChRec(flist) ||
                ReadTrChRec(flist) ||
                ReadEvChRec(flist) ||
                ReadTwChRec(flist) ||
                ReadSvRec(flist) ||
                ReadPqLineGroup(flist))
                return true;
            // Reached only when no section reported failure.
            Note = flist.Values("Note");
            return false; // No error
        }

        /// <summary>
        /// Fills pql[start..end] inclusive with fresh groups set to their defaults. The caller must
        /// have sized pql to cover end.
        /// </summary>
        private void pqLine_default(int start, int end)
        {
            for (int i = start; i <= end; ++i)
            {
                Rec.pql[i] = new CPqLineGroup();
                Rec.pql[i].SetDefault();
            }
        }

        /// <summary>
        /// Parses the Header line by position and then the RmSetup line. Missing trailing fields
        /// keep defaults, so a file written with fewer fields still loads. Non-numeric text makes a
        /// Parse call throw out of ReadRec.
        /// </summary>
        private bool ReadHeader(List<string> flist)
        {
            List<string> Values = new List<string>();

            // The defaults set here are what remains for any field past the end of a shorter
            // Header line.
            Rec.h.SetDefault();
            Values.CommaText(flist.Values("Header"));

            if (Values == null) return false;
            // The single-pass do/while lets each missing field break out at once. A header with 19
            // values stops after SampRate, and fields from ExtdPrefault onward keep their
            // defaults.
            do
            {
                if (Values.Count > 0) Rec.h.version = Int16.Parse(Values[0]); else break;

                if (Values.Count > 1) Rec.h.station = Values[1]; else break;
                if (Values.Count > 2) Rec.h.IsLineFreq50Hz = Int16.Parse(Values[2]) != 0; else break;
                if (Values.Count > 3) Rec.h.NChassis = byte.Parse(Values[3]); else break;
                if (Values.Count > 4) Rec.h.nAnCh = Int16.Parse(Values[4]); else break;
                if (Values.Count > 5) Rec.h.nEvCh = Int16.Parse(Values[5]); else break;
                if (Values.Count > 6) Rec.h.nTrCh = Int16.Parse(Values[6]); else break;
                if (Values.Count > 7) Rec.h.UseExtShunt = Int16.Parse(Values[7]) != 0; else break;

                if (Values.Count > 8) Rec.h.OverwriteOldRec = Int16.Parse(Values[8]) != 0; else break;
                if (Values.Count > 9) Rec.h.NSerChan = Int16.Parse(Values[9]); else break;
                if (Values.Count > 10) Rec.h.IsSerOnly = Int16.Parse(Values[10]) != 0; else break;

                if (Values.Count > 11) Rec.h.SerNEvStop = UInt32.Parse(Values[11]); else break;
                if (Values.Count > 12) Rec.h.SerNMinStop = UInt32.Parse(Values[12]); else break;
                if (Values.Count > 13) Rec.h.SerNMinRestore = UInt32.Parse(Values[13]); else break;

                if (Values.Count > 14) Rec.h.EvDebounce = float.Parse(Values[14]); else break;

                if (Values.Count > 15) Rec.h.prefault = long.Parse(Values[15]); else break;
                if (Values.Count > 16) Rec.h.postfault = long.Parse(Values[16]); else break;
                if (Values.Count > 17) Rec.h.fault_limit = long.Parse(Values[17]); else break;
                if (Values.Count > 18) Rec.h.SampRate = UInt32.Parse(Values[18]); else break;

                if (Values.Count > 19) Rec.h.ExtdPrefault = long.Parse(Values[19]); else break;
                if (Values.Count > 20) Rec.h.ExtdPostfault = long.Parse(Values[20]); else break;
                if (Values.Count > 21) Rec.h.ExtdFaultLimit = long.Parse(Values[21]); else break;
                if (Values.Count > 22) Rec.h.ExtdSampRate = UInt32.Parse(Values[22]); else break;

                if (Values.Count > 23) Rec.h.ExtdRmsCyPerPt = Int16.Parse(Values[23]); else break;
                if (Values.Count > 24) Rec.h.ContRecCyclePerPt = Int16.Parse(Values[24]); else break;
                if (Values.Count > 25) Rec.h.ContRecDays = Int16.Parse(Values[25]); else break;
                if (Values.Count > 26) Rec.h.ContOsclgrDays = Int16.Parse(Values[26]); else break;

                if (Values.Count > 27) Rec.h.TrNEvStop = UInt32.Parse(Values[27]); else break;
                if (Values.Count > 28) Rec.h.TrNMinStop = UInt32.Parse(Values[28]); else break;
                if (Values.Count > 29) Rec.h.TrNMinRestore = UInt32.Parse(Values[29]); else break;
                if (Values.Count > 30) Rec.h.IsTrStopForDisturbOnly = Int16.Parse(Values[30]) != 0; else break;

                if (Values.Count > 31) Rec.h.ContTOscDays = Int16.Parse(Values[31]); else break;
                if (Values.Count > 32) Rec.h.LimitNFaultTo = UInt32.Parse(Values[32]); else break;
                if (Values.Count > 33)
                {
                    // A negative master index is clamped to 0, so later code can use it as a
                    // chassis index.
                    Rec.h.MasterDspi = Int16.Parse(Values[33]);
                    if (Rec.h.MasterDspi < 0) Rec.h.MasterDspi = 0;
                }
                else break;

                if (Values.Count > 34) Rec.h.IsExtdRmsPhs = Int16.Parse(Values[34]) != 0; else break;
                if (Values.Count > 35) Rec.h.EvNoMiss = Int16.Parse(Values[35]) != 0; else break;

                if (Values.Count > 36) Rec.h.IsContPQData = Int16.Parse(Values[36]) != 0; else break;
                if (Values.Count > 37) Rec.h.IsCBA = Int16.Parse(Values[37]) != 0; else break;
                // Unlike the neighbouring flags, only the exact value 1 sets IsKm. A stored 2
                // reads as false here, while it would read as true under the != 0 tests.
                if (Values.Count > 38) Rec.h.IsKm = Int16.Parse(Values[38]) == 1; else break;
                if (Values.Count > 39) Rec.h.AddTRateToExt = Int16.Parse(Values[39]) != 0; else break;

                if (Values.Count > 40) Rec.h.Daily3sPQDays = Int16.Parse(Values[40]); else break;
                if (Values.Count > 41) Rec.h.Daily10mPQDays = Int16.Parse(Values[41]); else break;
                if (Values.Count > 42) Rec.h.Weekly2hPQDays = Int16.Parse(Values[42]); else break;

                if (Values.Count > 43) Rec.h.DailyPstPQDays = Int16.Parse(Values[43]); else break;
                if (Values.Count > 44) Rec.h.WeeklyPltPQDays = Int16.Parse(Values[44]); else break;

                if (Values.Count > 45) Rec.h.HarVShortPQDays = Int16.Parse(Values[45]); else break;
                if (Values.Count > 46) Rec.h.HarShortPQDays = Int16.Parse(Values[46]); else break;

                if (Values.Count > 47)
                {
                    // A zero or negative retention is replaced by 3650 days.
                    Rec.h.PqdifDays = Int16.Parse(Values[47]);
                    if (Rec.h.PqdifDays < 1) Rec.h.PqdifDays = 3650;
                }
                else break;

                // The two flags have opposite defaults for odd text. AutoPQDIF is true only for
                // "1", while IsDoPqHar is true for anything except "0", including an empty field.
                if (Values.Count > 48) Rec.h.AutoPQDIF = Values[48] == "1"; else break;
                if (Values.Count > 49) Rec.h.IsDoPqHar = Values[49] != "0"; else break;

                if (Values.Count > 50) Rec.h.nPqLines = Int16.Parse(Values[50]); else break;
                if (Values.Count > 51) Rec.h.PQFlagDays = Int16.Parse(Values[51]); else break;
                if (Values.Count > 52) Rec.h.PQWeeklyFlagDays = Int16.Parse(Values[52]); else break;

                if (Values.Count > 53) Rec.h.PowerRoCPrefaultSec = ushort.Parse(Values[53]); else break;
                if (Values.Count > 54) Rec.h.PowerRoCPostfaultSec = ushort.Parse(Values[54]); else
                {
                    // PowerRoCPostfaultSec field introduced in version 227.00, no compatibility issue needs addressing
                }
            } while (false);

            // The second section, RmSetup, is parsed with its own defaults.
            Values.Clear();
            // Sets every RmSetup field first, so each early return below leaves the rest at these
            // defaults. Those returns give false, meaning "no error".
            RmSetup_default();
            Values.CommaText(flist.Values("RmSetup"));

            if (Values == null) return false;
            // Each return false in this section ends parsing early but still counts as success for
            // ReadRec.
            if (Values.Count > 0) Rec.s.IPPort = Int16.Parse(Values[0]); else return false;

            if (Values.Count > 1) Rec.s.TimeSyncWith = Byte.Parse(Values[1]); else return false;

            // Rebuilds the 18 default alarm lists before field 2 overrides parts of them.
            SetDefaultAlarmNum();

            bool v11OrLater;
            // Field 2 has two layouts. A bare "0" or "1" marks the later layout, which also
            // carries two extra alarm flags at fields 7 and 8. Any other text is the encoded list
            // of alarm lists.
            if (Values.Count > 2)
            {
                string ctxt = Values[2];// text saved as 2nd level comma text in one cell of csv
                v11OrLater = ctxt == "0" || ctxt == "1";
                if (v11OrLater)
                    Rec.s.AlarmNum[9][0] = ctxt == "1" ? 0 : 8;
                else
                    Assign_Rec_s_AlarmNum(ctxt);

            }
            else return false;

            if (Values.Count > 3) Rec.s.FaultLedOnInSec = Int16.Parse(Values[3]); else return false;
            if (Values.Count > 4) Rec.s.DiskAlarmMBytes = Int16.Parse(Values[4]); else return false;
            if (Values.Count > 5) Rec.s.Dnp3AsSlave = Int16.Parse(Values[5]) != 0; else return false;
            if (Values.Count > 6) Rec.s.Dnp3AsMaster = Int16.Parse(Values[6]) != 0; else return false;

            // ci shifts every later field. In the later layout ReportAlarmAsSer sits at field 9,
            // otherwise at field 7, which is where WriteHeader puts it.
            int ci = 7;
            if (v11OrLater) // field introduced in file version V11.
            {
                if (Values.Count > ci)
                {
                    string ctxt = Values[ci++];
                    // The stored flag sets the first entry of alarm list 10 to 3 or 0.
                    Rec.s.AlarmNum[10][0] = ctxt == "1" ? 3 : 0;
                }
                else return false;

                if (Values.Count > ci)
                {
                    string ctxt = Values[ci++];
                    // The stored flag sets the first entry of alarm list 8 to 6 or 0.
                    Rec.s.AlarmNum[8][0] = ctxt == "1" ? 6 : 0;
                }
                else return false;
            }

            if (Values.Count > ci) Rec.s.ReportAlarmAsSer = Int16.Parse(Values[ci++]) != 0; else return false;
            if (Values.Count > ci) Rec.s.DspTempLimit = Int16.Parse(Values[ci++]); else return false;
            if (Values.Count > ci) Rec.s.Pmu = Int16.Parse(Values[ci++]) != 0; else return false;

            // Refreshes DspAlarm once the alarm lists are settled. This matters because the
            // branches above change AlarmNum after SetDefaultAlarmNum has already initialized it.
            DspAlarm.Initialize(Rec.s.AlarmNum);

            if (Values.Count > ci) Rec.s.SyncLossDelayInMin = Int16.Parse(Values[ci++]); else return false;
            if (Values.Count > ci) Rec.s.NHrDiffToGPS = Int16.Parse(Values[ci++]); else return false;
            if (Values.Count > ci) Rec.s.NHardDrive = Int16.Parse(Values[ci++]); else return false;

            // to be backward compact, following fields added after version 225.07
            if (Values.Count > ci) Rec.s.TwIPPort = Int16.Parse(Values[ci++]); else return false;
            if (Values.Count > ci) Rec.s.AutoDST = Int16.Parse(Values[ci++]) != 0; else return false;
            // Copies the flag into process-wide shared state as soon as it is read.
            Share.AutoDST = Rec.s.AutoDST;
            if (Values.Count > ci) Rec.s.GooseCap = Int16.Parse(Values[ci++]) != 0; else
            {
                // GooseCap field introduced in 227.00, no compibility issue need to addressed
            }
            // Header parsing never reports failure. Bad numbers throw instead of returning true.
            return false;
        }

        /// <summary>
        /// Rebuilds the chassis array at the size given by the header and overlays each C&lt;n&gt;
        /// row. It then resizes every channel array from the slot letters, which replaces the
        /// channel counts read from the header.
        /// </summary>
        private bool ReadChassisCfg(List<string> flist)
        {
            List<string> Values = new List<string>();
            string s;

            // Clamps NChassis to 1..40 and fills default chassis, so the loop below always has at
            // least one entry.
            InitChassis();
            for (int i = 0; i < Rec.c.Length; i++)
            {
                Values.CommaText(flist.Values(string.Format("C{0}", i + 1)));
                // A row that is missing or has fewer than two fields leaves that chassis at its
                // defaults, including DoPq false.
                if (Values.Count < 2) continue;

                s = Values[0];
                // Only the first ten characters are kept as slot letters. A shorter string makes
                // Substring throw ArgumentOutOfRangeException.
                Rec.c[i].iSlots = s.Substring(0, 10).ToCharArray();
                Rec.c[i].IPAddr = Values[1];
                if (Values.Count > 2) Rec.c[i].Ext_1PPS = Values[2] == "1";
                if (Values.Count > 3) Rec.c[i].Ignore = Values[3] == "1";

                if (Values.Count > 4) Rec.c[i].IsGPU = Values[4] == "GPU";

                // A chassis present in the file starts with DoPq on. The GPU and field-6 rules
                // below may turn it off.
                Rec.c[i].DoPq = true;
                if (Values.Count > 5)
                {
                    // assigned DoPq to respective chassis
                    // not to set global host.DoPq
                    if (Rec.c[i].IsGPU)
                    {
                        // For a GPU chassis, field 5 is its SV stream count. The Sv list is
                        // resized to it, and it is added to the NSvStream total.
                        int NSv = int.Parse(Values[5]);
                        Rec.c[i].Sv.SetCount<CSvRec>(NSv);
                        NSvStream += NSv;
                        Rec.c[i].DoPq = false;  // can't save host because not existed yet
                    }
                    else
                    {
                        Rec.c[i].Sv.Clear();
                    }
                }
                // Field 6 sets DoPq only for a non-GPU chassis. A GPU chassis always ends with
                // DoPq false.
                if (Values.Count > 6)
                {
                    if (Rec.c[i].IsGPU)
                    {
                        Rec.c[i].DoPq = false;
                    }
                    else
                    {
                        Rec.c[i].DoPq = Values[6] == "1";
                    }
                }
            }

            // Array sizes follow the slots, not the header: each Init* call with no argument
            // recounts from iSlots. InitPqLine without an argument keeps the header's nPqLines.
            InitAnCh();
            InitTrCh();
            InitEvCh();
            InitTwCh();
            InitPqLine();

            return false;
        }
              
        /// <summary>
        /// Reads the A&lt;n&gt; rows into the default-filled analog array. A row ends at its first
        /// missing field, and later fields keep the defaults from achan_default.
        /// </summary>
        private bool ReadAnChRec(List<string> flist)
        {
            int i, ci;
            List<string> Values = new List<string>();

            for (i = 0; i < Rec.h.nAnCh; i++)
            {
                Values.CommaText(flist.Values(String.Format("A{0}", i + 1)));
                ci = 0;
                if (Values.Count > ci) Rec.a[i].adesc = Values[ci++]; else continue;
                // Only the first character of the field is kept as the channel type flag.
                if (Values.Count > ci) Rec.a[i].vcflag = Values[ci++][0]; else continue;
                if (Values.Count > ci) Rec.a[i].ctpt_ratio = Single.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].full_scale = Single.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].ExtShunt_mOhm = Single.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].phase = Values[ci++]; else continue;

                if (Values.Count > ci) Rec.a[i].ach_i[0] = Int32.Parse(Values[ci++]); else continue;

                // Bit 0x1000 of a non-negative first input index carries the a2ndLoop flag, and
                // the low 12 bits are the index. A stored 4099 gives a2ndLoop true and index 3.
                // WriteAnChRec reverses this.
                if (Rec.a[i].ach_i[0] >= 0)
                {
                    Rec.a[i].a2ndLoop = (Rec.a[i].ach_i[0] & 0x1000) != 0;
                    Rec.a[i].ach_i[0] &= 0xfff;
                }
                else
                    Rec.a[i].a2ndLoop = false;

                if (Values.Count > ci) Rec.a[i].ach_i[1] = Int32.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].ach_i[2] = Int32.Parse(Values[ci++]); else continue;

                if (Values.Count > ci) Rec.a[i].afs = Single.Parse(Values[ci++]); else continue;

                if (Values.Count > ci) Rec.a[i].doPst = Values[ci++] == "1"; else continue;
                if (Values.Count > ci) Rec.a[i].doPqFlag = Values[ci++] == "1"; else continue;

                if (Values.Count > ci) Rec.a[i].pqVCh = Int16.Parse(Values[ci++]); else continue;

                if (Values.Count > ci) Rec.a[i].pqVDin = Single.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].pqFlagHys = Single.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].pqVSwell = Single.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].pqVDip = Single.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].pqVInt = Single.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].I_Load = Single.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.a[i].I_SC = Single.Parse(Values[ci++]); else continue;
            }
            return false;
        }
       
        /// <summary>
        /// Reads the T&lt;n&gt; rows into the trigger array sized by InitTrCh.
        /// </summary>
        private bool ReadTrChRec(List<string> flist)
        {
            int i, ci, ig;
            List<string> Values = new List<string>();

            for (i = 0; i < Rec.h.nTrCh; i++)
            {
                Values.CommaText(flist.Values(String.Format("T{0}", i + 1)));
                ci = 0;
                if (Values.Count > ci) Rec.t[i].tdesc = Values[ci++]; else continue;

                if (Values.Count > ci)
                {
                    // The first input index seeds the other five as consecutive values: 4 gives 5
                    // through 9. Explicit fields later in the row overwrite them when present.
                    Rec.t[i].ach_i[0] = Int16.Parse(Values[ci++]);
                    for (ig = 1; ig < 6; ++ig)
                        Rec.t[i].ach_i[ig] = (Int16)(Rec.t[i].ach_i[0] + ig);
                }
                else continue;

                if (Values.Count > ci) Rec.t[i].trigType = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].trigStart = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].trigDur = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].tripIfOver = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].tripIfUnder = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].tripIfRocOver = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].Hysteresis = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].Priority = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].FreqT[0] = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].FreqT[1] = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].FreqT[2] = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].Disturb = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].MinRms = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].ach_i[1] = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].ach_i[2] = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].ach_i[3] = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].ach_i[4] = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].ach_i[5] = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].VDinRms = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].VSwellRms = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.t[i].VDipRms = float.Parse(Values[ci++]); else continue;
            }
            return false;
        }

        /// <summary>
        /// Rec.e is null when the slots hold no E boards, and the guard skips the section then.
        /// </summary>
        private bool ReadEvChRec(List<string> flist)
        {
            if (Rec.e == null) return false;
            int i, ci;
            List<string> Values = new List<string>();

            for (i = 0; i < Rec.h.nEvCh; i++)
            {
                Values.CommaText(flist.Values(String.Format("E{0}", i + 1)));

                ci = 0;
                // The stored text holds the event description and the ae description in one field.
                // CEventRec splits it, and Combine_e_and_ae_desc rejoins it on write.
                if (Values.Count > ci) Rec.e[i].Separate_e_and_ae_desc(Values[ci++]); else continue;
                // The single-letter flags take the first character of their fields.
                if (Values.Count > ci) Rec.e[i].nonc = Values[ci++][0]; else continue;
                if (Values.Count > ci) Rec.e[i].estart = Values[ci++][0]; else continue;
                if (Values.Count > ci) Rec.e[i].DfrSer = Values[ci++][0]; else continue;
                if (Values.Count > ci) Rec.e[i].SerStop = Values[ci++][0]; else continue;
                if (Values.Count > ci) Rec.e[i].CrossTrIP = Values[ci++]; else continue;
            }
            return false;
        }

        /// <summary>
        /// Reads the Tw&lt;n&gt; rows. Rec.tw is null when no T or W slots exist.
        /// </summary>
        private bool ReadTwChRec(List<string> flist)
        {
            if (Rec.tw == null) return false;
            int i, ci;
            List<string> Values = new List<string>();

            for (i = 0; i < Rec.h.nTwCh; i++)
            {
                Values.CommaText(flist.Values(String.Format("Tw{0}", i + 1)));

                ci = 0;
                if (Values.Count > ci) Rec.tw[i].twdesc = Values[ci++]; else continue;

                if (Values.Count > ci) Rec.tw[i].line_i = Int16.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.tw[i].line_miles = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.tw[i].ct = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.tw[i].ExtShunt_mOhm = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.tw[i].cf = Double.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.tw[i].BoardIP = Values[ci++]; else continue;

                if (Values.Count > ci) Rec.tw[i].OtherEndTwIP = Values[ci++]; else continue;
                if (Values.Count > ci) Rec.tw[i].tripIfOver = float.Parse(Values[ci++]); else continue;
                if (Values.Count > ci) Rec.tw[i].Ignore = Values[ci++] == "1"; else continue;
                if (Values.Count > ci) Rec.tw[i].tcal_us = float.Parse(Values[ci++]); else continue;
            }

            return false;
        }
             
        /// <summary>
        /// Reads one row per SV stream of each chassis, keyed like C2S1 for stream 1 of chassis 2.
        /// The Sv lists were sized from the GPU stream counts in ReadChassisCfg.
        /// </summary>
        private bool ReadSvRec(List<string> flist)
        {
            if (Rec.c == null) return false;
            int i, j, ci;
            List<string> Values = new List<string>();

            for (i = 0; i < Rec.h.NChassis; ++i)
            {
                for(j=0; j<Rec.c[i].Sv.Count; ++j)
                {
                    Values.CommaText(flist.Values(CnSn(i,j)));

                    ci = 0;
                    if (Values.Count > ci) Rec.c[i].Sv[j].SvId = Values[ci++]; else continue;
                    if (Values.Count > ci) Rec.c[i].Sv[j].Mac = Values[ci++]; else continue;
                    if (Values.Count > ci) Rec.c[i].Sv[j].Format = Values[ci++][0]; else continue;
                    if (Values.Count > ci) Rec.c[i].Sv[j].NAn = Int16.Parse(Values[ci++]); else continue;
                    if (Values.Count > ci) Rec.c[i].Sv[j].ValType = Values[ci++][0]; else continue;
                    if (Values.Count > ci) Rec.c[i].Sv[j].CellWidth = Int16.Parse(Values[ci++]); else continue;
                    if (Values.Count > ci) Rec.c[i].Sv[j].Primary = Values[ci++][0]; else continue;
                    if (Values.Count > ci) Rec.c[i].Sv[j].Sf = Values[ci++]; else continue;   // NANO_1_MICRO=0,MICRO_1=6,MILLI_1=3
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the L&lt;n&gt; rows into the PQ line groups created by InitPqLine.
        /// </summary>
        private bool ReadPqLineGroup(List<string> flist)
        {
            int i, ci;
            List<string> Values = new List<string>();

            for (i = 0; i < Rec.h.nPqLines; i++)
            {
                Values.CommaText(flist.Values(String.Format("L{0}", i + 1)));
                ci = 0;
                if (Values.Count > ci) Rec.pql[i].LineName = Values[ci++]; else continue;
                if (Values.Count > ci)
                {
                    string s = Values[ci++];
                    Rec.pql[i].PqPhsAn.Clear();
                    // The phase/analog list is kept only if it parses to exactly six entries,
                    // otherwise it is left empty. GetPqLineIndex and GetPqLineAnCh skip any group
                    // whose count is not six.
                    if (Rec.pql[i].PqPhsAn.AddCommaText(s, -1) != 6)
                        Rec.pql[i].PqPhsAn.Clear();
                }
                else continue;
                if (Values.Count > ci) Rec.pql[i].IsLL = Values[ci++] == "1"; else continue;
                if (Values.Count > ci) Rec.pql[i].IsGen = Values[ci++] == "1"; else continue;
                if (Values.Count > ci) Rec.pql[i].LineVDin = Double.Parse(Values[ci++]); else continue;
            }

            return false;
        }
               
        /// <summary>
        /// Returns true on failure, with the message in Err. Before writing it refreshes the SER
        /// totals, so the header reflects the current event flags.
        /// </summary>
        public bool WriteRec(string fname = "")
        {
            List<string> ctxtList = new List<string>();
            int NEv;

            NEv = TotalNEvSER();
            // Counts event channels not marked 'D', so channels serving both roles are included.
            Rec.h.NSerChan = NEv;    // same as NEvCh but some are DFR not SER
            // Marks the record as SER-only when some SER events exist and no analog channel or DFR
            // event does. For example, every event flagged 'S' with nAnCh 0 gives true.
            Rec.h.IsSerOnly = NEv > 0 && Rec.h.nAnCh <= 0 && TotalNEvDFR() <= 0;
            // Sections are written in the order ReadRec reads them. The header line is built
            // before WriteChassisCfg recounts the channels from the slots, and the channel writers
            // after it use the recounted values.
            if (WriteHeader(ctxtList) ||
                WriteChassisCfg(ctxtList) ||
                WriteAnChRec(ctxtList) ||
                WriteTrChRec(ctxtList) ||
                WriteEvChRec(ctxtList) ||
                WriteTwChRec(ctxtList) ||
                WriteSvRec(ctxtList) ||
                WritePqLineGroup(ctxtList))
                return true;

            if (Note != "") ctxtList.SetValues("Note", Note);

            if (fname == "") fname = FullFileName;
            // A true result from the save is treated as failure, and its Share.Err text is copied
            // into Err.
            if (Share.SaveListToFileNBackups(ctxtList, fname)) return ErrMsg(Share.Err);
            return false;
        }
        
        /// <summary>
        /// Builds the Header line as 55 fields in the exact positions ReadHeader reads. After it
        /// comes the RmSetup line as 16 fields.
        /// </summary>
        private bool WriteHeader(List<string> flist)
        {
            List<string> Values = new List<string>();

            Values.Add(Rec.h.version.ToString());
            Values.Add(Rec.h.station.Quoted());
            Values.Add(Rec.h.IsLineFreq50Hz ? "1" : "0");
            Values.Add(Rec.h.NChassis.ToString());
            Values.Add(Rec.h.nAnCh.ToString());
            Values.Add(Rec.h.nEvCh.ToString());
            Values.Add(Rec.h.nTrCh.ToString());
            Values.Add(Rec.h.UseExtShunt ? "1" : "0");

            Values.Add(Rec.h.OverwriteOldRec ? "1" : "0");
            Values.Add(Rec.h.NSerChan.ToString());
            Values.Add(Rec.h.IsSerOnly ? "1" : "0");

            Values.Add(Rec.h.SerNEvStop.ToString());
            Values.Add(Rec.h.SerNMinStop.ToString());
            Values.Add(Rec.h.SerNMinRestore.ToString());
            // Floats are written with six fixed decimals, here and in the channel writers.
            Values.Add(string.Format("{0:F6}", Rec.h.EvDebounce));

            Values.Add(Rec.h.prefault.ToString());
            Values.Add(Rec.h.postfault.ToString());
            Values.Add(Rec.h.fault_limit.ToString());
            Values.Add(Rec.h.SampRate.ToString());

            Values.Add(Rec.h.ExtdPrefault.ToString());
            Values.Add(Rec.h.ExtdPostfault.ToString());
            Values.Add(Rec.h.ExtdFaultLimit.ToString());
            Values.Add(Rec.h.ExtdSampRate.ToString());
            Values.Add(Rec.h.ExtdRmsCyPerPt.ToString());
            Values.Add(Rec.h.ContRecCyclePerPt.ToString());
            Values.Add(Rec.h.ContRecDays.ToString());
            Values.Add(Rec.h.ContOsclgrDays.ToString());

            Values.Add(Rec.h.TrNEvStop.ToString());
            Values.Add(Rec.h.TrNMinStop.ToString());
            Values.Add(Rec.h.TrNMinRestore.ToString());
            Values.Add(Rec.h.IsTrStopForDisturbOnly ? "1" : "0");

            Values.Add(Rec.h.ContTOscDays.ToString());
            Values.Add(Rec.h.LimitNFaultTo.ToString());

            Values.Add(Rec.h.MasterDspi.ToString());
            Values.Add(Rec.h.IsExtdRmsPhs ? "1" : "0");
            Values.Add(Rec.h.EvNoMiss ? "1" : "0");

            Values.Add(Rec.h.IsContPQData ? "1" : "0");
            Values.Add(Rec.h.IsCBA ? "1" : "0");
            Values.Add(Rec.h.IsKm ? "1" : "0");
            Values.Add(Rec.h.AddTRateToExt ? "1" : "0");

            Values.Add(Rec.h.Daily3sPQDays.ToString());
            Values.Add(Rec.h.Daily10mPQDays.ToString());
            Values.Add(Rec.h.Weekly2hPQDays.ToString());
            Values.Add(Rec.h.DailyPstPQDays.ToString());
            Values.Add(Rec.h.WeeklyPltPQDays.ToString());
            Values.Add(Rec.h.HarVShortPQDays.ToString());
            Values.Add(Rec.h.HarShortPQDays.ToString());

            Values.Add(Rec.h.PqdifDays.ToString());
            if (Rec.h.AutoPQDIF) Values.Add("1"); else Values.Add("0");
            if (Rec.h.IsDoPqHar) Values.Add("1"); else Values.Add("0");

            Values.Add(Rec.h.nPqLines.ToString());
            Values.Add(Rec.h.PQFlagDays.ToString());
            Values.Add(Rec.h.PQWeeklyFlagDays.ToString());
            Values.Add(Rec.h.PowerRoCPrefaultSec.ToString());
            Values.Add(Rec.h.PowerRoCPostfaultSec.ToString());

            flist.Add("Header=" + Values.ToCommaText());

            Values.Clear();
            Values.Add(Rec.s.IPPort.ToString());
            Values.Add(Rec.s.TimeSyncWith.ToString());
            // The alarm field is always the encoded list form, never a bare "0" or "1". ReadHeader
            // therefore takes its list branch and expects ReportAlarmAsSer next, which matches the
            // order below.
            Values.Add(EncodeAlarmsToStore());
            Values.Add(Rec.s.FaultLedOnInSec.ToString());
            Values.Add(Rec.s.DiskAlarmMBytes.ToString());
            Values.Add(Rec.s.Dnp3AsSlave ? "1" : "0");
            Values.Add(Rec.s.Dnp3AsMaster ? "1" : "0");
            Values.Add(Rec.s.ReportAlarmAsSer ? "1" : "0");
            Values.Add(Rec.s.DspTempLimit.ToString());
            Values.Add(Rec.s.Pmu ? "1" : "0");
            Values.Add(Rec.s.SyncLossDelayInMin.ToString());
            Values.Add(Rec.s.NHrDiffToGPS.ToString());
            Values.Add(Rec.s.NHardDrive.ToString());
            Values.Add(Rec.s.TwIPPort.ToString());
            Values.Add(Rec.s.AutoDST ? "1" : "0");
            // Writing also pushes the flag into shared state, as reading does.
            Share.AutoDST = Rec.s.AutoDST;
            Values.Add(Rec.s.GooseCap ? "1" : "0");
            flist.Add("RmSetup=" + Values.ToCommaText());

            return false;
        }
        
        /// <summary>
        /// Writes one C&lt;n&gt; row per chassis: slots, address, two flags, GPU or DSP, SV stream
        /// count and DoPq. A DSP chassis always records 0 streams, and the reader clears its Sv
        /// list.
        /// </summary>
        private bool WriteChassisCfg(List<string> flist)
        {
            if (Rec.c == null) return false;
            List<string> Values = new List<string>();

            for (int ci = 0; ci < Rec.h.NChassis; ci++)
            {
                Values.Clear();
                Values.Add(new string(Rec.c[ci].iSlots));
                Values.Add(Rec.c[ci].IPAddr);

                if (Rec.c[ci].Ext_1PPS) Values.Add("1"); else Values.Add("0");
                if (Rec.c[ci].Ignore) Values.Add("1"); else Values.Add("0");

                if (Rec.c[ci].IsGPU) Values.Add("GPU"); else Values.Add("DSP");

                if (Rec.c[ci].IsGPU) Values.Add(Rec.c[ci].Sv.Count.ToString()); else Values.Add("0");
                // always assign DoPq values because DoPq for GPU will be determined host.DoPq
                if (Rec.c[ci].DoPq) Values.Add("1"); else Values.Add("0");

                flist.Add(string.Format("C{0}={1}", ci + 1, Values.ToCommaText()));
            }

            // Recounts all channel totals from the slot letters, so the channel rows written next
            // match the slot layout.
            Rec.h.nAnCh = NAnCh();
            Rec.h.nTrCh = NTrCh();
            Rec.h.nEvCh = NEvCh();
            Rec.h.nTwCh = NTwCh();

            return false;
        }
        
        /// <summary>
        /// Writes the A&lt;n&gt; rows in the field order ReadAnChRec expects.
        /// </summary>
        private bool WriteAnChRec(List<string> flist)
        {
            if (Rec.a == null) return false;
            List<string> Values = new List<string>();
            int i, n;

            for (i = 0; i < Rec.h.nAnCh; i++)
            {
                Values.Clear();

                Values.Add(Rec.a[i].adesc.Quoted());
                Values.Add(Rec.a[i].vcflag.ToString());

                Values.Add(string.Format("{0:F6}", Rec.a[i].ctpt_ratio));
                Values.Add(string.Format("{0:F6}", Rec.a[i].full_scale));
                Values.Add(string.Format("{0:F6}", Rec.a[i].ExtShunt_mOhm));

                Values.Add(Rec.a[i].phase);

                // Re-packs the a2ndLoop flag into bit 0x1000 of a non-negative index: index 3 with
                // the flag set becomes 4099. Negative indices are written unchanged.
                n = Rec.a[i].ach_i[0];
                if (n >= 0)
                    if (Rec.a[i].a2ndLoop) n |= 0x1000;

                Values.Add(n.ToString());

                Values.Add(Rec.a[i].ach_i[1].ToString());
                Values.Add(Rec.a[i].ach_i[2].ToString());

                Values.Add(string.Format("{0:F6}", Rec.a[i].afs));

                if (Rec.a[i].doPst) Values.Add("1"); else Values.Add("0");
                if (Rec.a[i].doPqFlag) Values.Add("1"); else Values.Add("0");
                Values.Add(string.Format("{0}", Rec.a[i].pqVCh));
                Values.Add(string.Format("{0:F6}", Rec.a[i].pqVDin));
                Values.Add(string.Format("{0:F6}", Rec.a[i].pqFlagHys));
                Values.Add(string.Format("{0:F6}", Rec.a[i].pqVSwell));
                Values.Add(string.Format("{0:F6}", Rec.a[i].pqVDip));
                Values.Add(string.Format("{0:F6}", Rec.a[i].pqVInt));
                Values.Add(string.Format("{0:F6}", Rec.a[i].I_Load));
                Values.Add(string.Format("{0:F6}", Rec.a[i].I_SC));

                flist.Add(string.Format("A{0}={1}", i + 1, Values.ToCommaText()));
            }
            return false;
        }

        /// <summary>
        /// Writes the T&lt;n&gt; rows. The first input index goes in field 1 and the other five go
        /// near the end, matching ReadTrChRec's seeding followed by overwrite.
        /// </summary>
        private bool WriteTrChRec(List<string> flist)
        {
            if (Rec.t == null) return false;
            List<string> Values = new List<string>();

            for (int i = 0; i < Rec.h.nTrCh; i++)
            {
                Values.Clear();
                Values.Add(Rec.t[i].tdesc.Quoted());
                Values.Add(Rec.t[i].ach_i[0].ToString());
                Values.Add(Rec.t[i].trigType.ToString());
                Values.Add(Rec.t[i].trigStart.ToString());
                Values.Add(string.Format("{0:F6}", Rec.t[i].trigDur));
                Values.Add(string.Format("{0:F6}", Rec.t[i].tripIfOver));
                Values.Add(string.Format("{0:F6}", Rec.t[i].tripIfUnder));
                Values.Add(string.Format("{0:F6}", Rec.t[i].tripIfRocOver));
                Values.Add(string.Format("{0:F6}", Rec.t[i].Hysteresis));
                Values.Add(Rec.t[i].Priority.ToString());
                Values.Add(string.Format("{0:F6}", Rec.t[i].FreqT[0]));
                Values.Add(string.Format("{0:F6}", Rec.t[i].FreqT[1]));
                Values.Add(string.Format("{0:F6}", Rec.t[i].FreqT[2]));
                Values.Add(Rec.t[i].Disturb.ToString());
                Values.Add(string.Format("{0:F6}", Rec.t[i].MinRms));
                Values.Add(Rec.t[i].ach_i[1].ToString());
                Values.Add(Rec.t[i].ach_i[2].ToString());
                Values.Add(Rec.t[i].ach_i[3].ToString());
                Values.Add(Rec.t[i].ach_i[4].ToString());
                Values.Add(Rec.t[i].ach_i[5].ToString());
                Values.Add(string.Format("{0:F6}", Rec.t[i].VDinRms));
                Values.Add(string.Format("{0:F6}", Rec.t[i].VSwellRms));
                Values.Add(string.Format("{0:F6}", Rec.t[i].VDipRms));
                flist.Add(string.Format("T{0}={1}", i + 1, Values.ToCommaText()));
            }
            return false;
        }

        /// <summary>
        /// Writes the E&lt;n&gt; rows, with both descriptions rejoined into one quoted field.
        /// </summary>
        private bool WriteEvChRec(List<string> flist)
        {
            if (Rec.e == null) return false;
            List<string> Values = new List<string>();

            for (int i = 0; i < Rec.h.nEvCh; i++)
            {
                Values.Clear();
                Values.Add(Rec.e[i].Combine_e_and_ae_desc().Quoted());
                Values.Add(Rec.e[i].nonc.ToString());
                Values.Add(Rec.e[i].estart.ToString());
                Values.Add(Rec.e[i].DfrSer.ToString());
                Values.Add(Rec.e[i].SerStop.ToString());
                Values.Add(Rec.e[i].CrossTrIP);
                flist.Add(string.Format("E{0}={1}", i + 1, Values.ToCommaText()));
            }
            return false;
        }

        /// <summary>
        /// Writes the Tw&lt;n&gt; rows. Floats here use default ToString formatting rather than six
        /// decimals.
        /// </summary>
        private bool WriteTwChRec(List<string> flist)
        {
            if (Rec.tw == null) return false;
            List<string> Values = new List<string>();

            for (int i = 0; i < Rec.h.nTwCh; i++)
            {
                Values.Clear();
                Values.Add(Rec.tw[i].twdesc.Quoted());
                Values.Add(Rec.tw[i].line_i.ToString());

                Values.Add(Rec.tw[i].line_miles.ToString());
                Values.Add(Rec.tw[i].ct.ToString());
                Values.Add(Rec.tw[i].ExtShunt_mOhm.ToString());
                // cf gets 15 fixed decimals so the double is stored with more digits than the
                // default format gives.
                Values.Add(Rec.tw[i].cf.ToString("F15"));
                Values.Add(Rec.tw[i].BoardIP);

                Values.Add(Rec.tw[i].OtherEndTwIP);
                Values.Add(Rec.tw[i].tripIfOver.ToString());
                Values.Add(Rec.tw[i].Ignore ? "1" : "0");
                Values.Add(Rec.tw[i].tcal_us.ToString());

                flist.Add(string.Format("Tw{0}={1}", i + 1, Values.ToCommaText()));
            }
            return false;
        }

        /// <summary>
        /// Writes one C&lt;n&gt;S&lt;m&gt; row per SV stream, in the same chassis and stream order
        /// ReadSvRec follows.
        /// </summary>
        private bool WriteSvRec(List<string> flist)
        {
            if (Rec.c == null) return false;
            List<string> Values = new List<string>();

            for (int i = 0; i < Rec.h.NChassis; i++)
            {
                for (int j = 0; j < Rec.c[i].Sv.Count; j++)
                {
                    Values.Clear();
                    Values.Add(Rec.c[i].Sv[j].SvId.Quoted());
                    Values.Add(Rec.c[i].Sv[j].Mac.Quoted());
                    Values.Add(Rec.c[i].Sv[j].Format.ToString());
                    Values.Add(Rec.c[i].Sv[j].NAn.ToString());
                    Values.Add(Rec.c[i].Sv[j].ValType.ToString());
                    Values.Add(Rec.c[i].Sv[j].CellWidth.ToString());
                    Values.Add(Rec.c[i].Sv[j].Primary.ToString());
                    Values.Add(Rec.c[i].Sv[j].Sf);

                    flist.Add(CnSn(i, j) + "=" + Values.ToCommaText());
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the L&lt;n&gt; rows. The six phase/analog numbers go in as one quoted comma-text
        /// field, which ReadPqLineGroup parses back and keeps only if there are exactly six.
        /// LineVDin keeps three decimals.
        /// </summary>
        private bool WritePqLineGroup(List<string> flist)
        {
            List<string> Values = new List<string>();

            for (int i = 0; i < Rec.h.nPqLines; i++)
            {
                Values.Clear();
                Values.Add(Rec.pql[i].LineName.Quoted());
                Values.Add(Rec.pql[i].PqPhsAn.CommaText().Quoted());

                if (Rec.pql[i].IsLL) Values.Add("1"); else Values.Add("0");
                if (Rec.pql[i].IsGen) Values.Add("1"); else Values.Add("0");
                Values.Add(string.Format("{0:F3}", Rec.pql[i].LineVDin));

                flist.Add(string.Format("L{0}={1}", i + 1, Values.ToCommaText()));
            }

            return false;
        }

        /// <summary>
        /// Decodes the list-of-lists alarm text into up to 18 lists. An empty inner text gives a
        /// single 0, and missing trailing lists are padded with a single 0 each. Extra terms past
        /// 18 are ignored.
        /// </summary>
        private void Assign_Rec_s_AlarmNum(string ctxt)
        {   // alarmNumInText = "1*8,0*10";  each N character is 8 ( first root CommaText deal with comma inside 
            List<string> v = new List<string>();
            string t;
            int i;

            v.CommaText(Share.DecodeCommaText(ctxt));   // assume 18 terms
            for (i = 0; i < v.Count && i < 18; ++i)
            {
                Rec.s.AlarmNum[i].Clear();
                t = Share.Decode2ndCommaText(v[i]);
                if (t.Length != 0)
                    Rec.s.AlarmNum[i].CommaText(t, -1);
                else
                    Rec.s.AlarmNum[i].Add(0);

            }
            // Pads the remaining lists, so all 18 always exist after this call.
            for (; i < 18; ++i)
            {
                Rec.s.AlarmNum[i].Clear();
                Rec.s.AlarmNum[i].Add(0);
            }
        }

        /// <summary>
        /// Defaults for every RmSetup field. ReadHeader relies on these for any field missing from
        /// the line. With IPPort 4310, LoopBackIPPort gives 4309.
        /// </summary>
        private void RmSetup_default()
        {
            Rec.s.IPPort = 4310;
            Rec.s.TwIPPort = 5310;
            Rec.s.TimeSyncWith = 1;
            Rec.s.NHrDiffToGPS = 0;
            Rec.s.AutoDST = false;
            Share.AutoDST = false;
            SetDefaultAlarmNum();
            Rec.s.DspTempLimit = 70;
            Rec.s.ReportAlarmAsSer = false;
            Rec.s.FaultLedOnInSec = 10;
            Rec.s.SyncLossDelayInMin = 0;
            Rec.s.DiskAlarmMBytes = 100;
            Rec.s.NHardDrive = 0;
            Rec.s.Pmu = false;
            Rec.s.GooseCap = false;
            Rec.s.Dnp3AsSlave = false;
            Rec.s.Dnp3AsMaster = false;
        }

        /// <summary>
        /// Creates 18 fresh lists holding 1, 2 … 8 and then ten lists holding 0, and re-initializes
        /// DspAlarm from them.
        /// </summary>
        public void SetDefaultAlarmNum()
        {   // 1 to 8, then 10 x 0
            int i;
            for (i = 0; i < 18; ++i) Rec.s.AlarmNum[i] = new List<int>();
            for (i = 0; i < 8; ++i) Rec.s.AlarmNum[i].Add(i+1);
            for (; i < 18; ++i) Rec.s.AlarmNum[i].Add(0);
            DspAlarm.Initialize(Rec.s.AlarmNum);
        }

        /// <summary>
        /// Clamps the chassis count to 1..40 and replaces the chassis array with default entries.
        /// </summary>
        public void InitChassis()
        {
            if (Rec.h.NChassis < 1)
                Rec.h.NChassis = 1;
            else if (Rec.h.NChassis > 40)
                Rec.h.NChassis = 40;
            if (Rec.c != null)
            {
                Rec.c = null;
            }

            Rec.c = new SChassisRec[Rec.h.NChassis];
            chassis_default(0, Rec.h.NChassis - 1);
        }

        /// <summary>
        /// Fills chassis start..end inclusive with empty slots ("X" in all ten) and all flags off.
        /// Each chassis gets the previous address with its last byte incremented, so consecutive
        /// chassis get consecutive addresses.
        /// </summary>
        private void chassis_default(int start, int end)
        {
            byte[] v = new byte[4] { 192, 168, 203, 0 };
            // When extending from a nonzero start, numbering continues from the address of the
            // chassis just before start.
            if (Rec.h.NChassis > 0 && start > 0) v = Share.ReadIP(Rec.c[start - 1].IPAddr);
            for (int i = start; i <= end; ++i)
            {
                Rec.c[i] = new SChassisRec();
                Rec.c[i].iSlots = "XXXXXXXXXX".ToCharArray();
                ++v[3];
                Rec.c[i].IPAddr = string.Join(".", v);
                Rec.c[i].Ext_1PPS = false;
                Rec.c[i].Ignore = false;
                Rec.c[i].IsGPU = false;
                Rec.c[i].DoPq = false;
                Rec.c[i].Sv.Clear();
            }
        }

        /// <summary>
        /// A negative nch recounts the analog channels from the slots. Fewer than one channel
        /// leaves Rec.a null, and the readers, writers and guards check for that.
        /// </summary>
        public void InitAnCh(short nch = -1)
        {
            Rec.h.nAnCh = nch < 0 ? (short)NAnCh() : nch;
            if (Rec.a != null)
            {
                Rec.a = null;
            }
            if (Rec.h.nAnCh < 1) return;

            Rec.a = new SAnalogRec[Rec.h.nAnCh];
            achan_default(0, Rec.h.nAnCh - 1);
        }

        /// <summary>
        /// Creates default analog channels with all three input indices at -1 and Pst on.
        /// </summary>
        private void achan_default(int start, int end)
        {
            int j;
            for (int i = start; i <= end; i++)
            {
                Rec.a[i] = new SAnalogRec();
                for (j = 0; j < 3; j++) Rec.a[i].ach_i[j] = -1;
                Rec.a[i].doPst = true;
                commonACh_default(i);
            }
        }

        /// <summary>
        /// Same as achan_default except Pst starts off.
        /// </summary>
        private void achan_default2(int start, int end)
        {
            int j;
            for (int i = start; i <= end; i++)
            {
                Rec.a[i] = new SAnalogRec();
                for (j = 0; j < 3; j++) Rec.a[i].ach_i[j] = -1;
                Rec.a[i].doPst = false;
                commonACh_default(i);
            }
        }

        /// <summary>
        /// Shared analog defaults: a voltage flag with ratio 1, full scale 200, PQ thresholds given
        /// as fractions of the 120 nominal (1.10 swell, 0.90 dip, 0.05 interruption), and no linked
        /// voltage channel (-1). Channel index 0 gets the description "Analog Channel 01".
        /// </summary>
        private void commonACh_default(int i)
        {
            Rec.a[i].a2ndLoop = false;
            Rec.a[i].ExtShunt_mOhm = 0;
            Rec.a[i].full_scale = 200;
            Rec.a[i].adesc = String.Format("Analog Channel {0:D2}", i + 1);
            Rec.a[i].ctpt_ratio = 1f;
            Rec.a[i].vcflag = 'v';
            Rec.a[i].phase = "?";
            Rec.a[i].afs = 0;
            Rec.a[i].doPqFlag = false;
            Rec.a[i].pqVCh = -1;
            Rec.a[i].pqVDin = 120;
            Rec.a[i].pqFlagHys = 0.02f;
            Rec.a[i].pqVSwell = 1.10f;
            Rec.a[i].pqVDip = 0.90f;
            Rec.a[i].pqVInt = 0.05f;
            Rec.a[i].I_Load = 1;
            Rec.a[i].I_SC = 1;
        }

        /// <summary>
        /// Same pattern as InitAnCh, for trigger channels: recount from the slots when nch is
        /// negative, and leave the array null when there are none.
        /// </summary>
        public void InitTrCh(short nch = -1)
        {
            Rec.h.nTrCh = nch < 0 ? (short)NTrCh() : nch;
            if (Rec.t != null)
            {
                Rec.t = null;
            }
            if (Rec.h.nTrCh < 1) return;

            Rec.t = new STrigRec[Rec.h.nTrCh];
            tchan_default(0, Rec.h.nTrCh - 1);
        }

        /// <summary>
        /// Creates default trigger channels. Channel i watches inputs i through i+5, so channel 2
        /// gets 2..7.
        /// </summary>
        private void tchan_default(int start, int end)
        {
            int j;
            for (int i = start; i <= end; ++i)
            {
                Rec.t[i] = new STrigRec();
                Rec.t[i].tripIfOver = 125f;
                for (j = 0; j < 6; ++j) Rec.t[i].ach_i[j] = (short)(i + j);
                Rec.t[i].tripIfRocOver = 0f;
                Rec.t[i].trigDur = 0f;
                Rec.t[i].trigType = 0;
                Rec.t[i].Hysteresis = 0.01f;
                Rec.t[i].trigStart = 0;
                Rec.t[i].tripIfUnder = 110f;
                // Index 0 gives "(A1)Analog Channel 01".
                Rec.t[i].tdesc = string.Format("(A{0})Analog Channel {1:D2}", i + 1, + i + 1);
                Rec.t[i].Priority = 0;

                Rec.t[i].Disturb = 0;
                Rec.t[i].FreqT[0] = 9.5f;
                Rec.t[i].FreqT[1] = 5f;
                Rec.t[i].FreqT[2] = 1f;
                Rec.t[i].MinRms = 0f;
                Rec.t[i].VDinRms = 120f;
                Rec.t[i].VSwellRms = 132f;
                Rec.t[i].VDipRms = 108f;
                Rec.t[i].TrRestore = false;
                Rec.t[i].TrNEv = 0;
                Rec.t[i].TrNMinPassed = 0;
                Rec.t[i].TrNMinStop = -1;
            }
        }

        /// <summary>
        /// Same pattern for event channels: eight per E board when nch is negative.
        /// </summary>
        public void InitEvCh(short nch = -1)
        {
            Rec.h.nEvCh = nch < 0 ? (short)NEvCh() : nch;
            if (Rec.e != null)
            {
                Rec.e = null;
            }
            if (Rec.h.nEvCh < 1) return;

            Rec.e = new CEventRec[Rec.h.nEvCh];
            echan_default(0, Rec.h.nEvCh - 1);
        }

        private void echan_default(int start, int end)
        {
            for (int i = start; i <= end; ++i)
            {
                Rec.e[i] = new CEventRec();
                Rec.e[i].SetDefault();
            }
        }

        /// <summary>
        /// Same pattern for TW channels: one per T or W board when nch is negative.
        /// </summary>
        public void InitTwCh(short nch = -1)
        {
            Rec.h.nTwCh = nch < 0 ? (short)NTwCh() : nch;
            if (Rec.tw != null)
            {
                Rec.tw = null;
            }
            if (Rec.h.nTwCh < 1) return;

            Rec.tw = new CTwaveRec[Rec.h.nTwCh];
            twchan_default(0, Rec.h.nTwCh - 1);
        }

        /// <summary>
        /// Unlike the channel Init* methods, a negative argument keeps the current nPqLines instead
        /// of recounting it.
        /// </summary>
        public void InitPqLine(short nline = -1)
        {
            if (nline >= 0) Rec.h.nPqLines = nline;

            if (Rec.pql != null)
            {
                Rec.pql = null;
            }
            if (Rec.h.nPqLines < 1) return;

            Rec.pql = new CPqLineGroup[Rec.h.nPqLines];
            pqLine_default(0, Rec.h.nPqLines - 1);
        }

        /// <summary>
        /// Fills TW channels start..end inclusive with defaults. Each board address is the previous
        /// one with its last byte incremented.
        /// </summary>
        private void twchan_default(int start, int end)
        {
            byte[] v = new byte[4] { 192, 168, 203, 50 };
            // When extending an existing array, numbering continues from the board address of the
            // entry just before start.
            if (Rec.h.nTwCh > 0 && start > 0 && Rec.tw[start-1]!=null) v =  Share.ReadIP(Rec.tw[start - 1].BoardIP);   // backward, might still be -1

            for (int i = start; i <= end; ++i)
            {
                Rec.tw[i] = new CTwaveRec();

                Rec.tw[i].twdesc = string.Format("TW Channel {0:D2}", i + 1);
                Rec.tw[i].line_i = 0;
                Rec.tw[i].line_miles = 1.0f;
                Rec.tw[i].ct = 1.0f;
                Rec.tw[i].ExtShunt_mOhm = 50;
                Rec.tw[i].cf = 0.9620000123977661;
                Rec.tw[i].tcal_us = 0;
                ++v[3];
                Rec.tw[i].BoardIP = Share.PrintIP(v);
                Rec.tw[i].OtherEndTwIP = "";
                Rec.tw[i].tripIfOver = 1.4f;
                Rec.tw[i].Ignore = false;
            }
        }

        /// <summary>
        /// For each chassis that has SV streams, writes a separate file listing every stream with
        /// its CT/PT ratios and full scales. It always returns false, since the save results are
        /// not checked.
        /// </summary>
        public bool WriteRnCnGpu()
        {
            if (Rec.c == null) return false;
            List<string> flist = new List<string>();
            List<string> Values = new List<string>();

            for (int ci = 0; ci < Rec.h.NChassis; ci++)
            {
                if (Rec.c[ci].Sv.Count <= 0) continue;

                flist.Clear();
                flist.Add("NSv=" + Rec.c[ci].Sv.Count.ToString());
                // Column header row naming the fields of the SV<n> lines below.
                flist.Add("SV#=SVID,MAC,Format,NAn,ValType,CellWidth,Primary,Sf,CtPt,AbsFs");

                for (int j = 0; j < Rec.c[ci].Sv.Count; j++)
                {
                    Values.Clear();
                    Values.Add(Rec.c[ci].Sv[j].SvId);
                    Values.Add(Rec.c[ci].Sv[j].Mac);
                    Values.Add(Rec.c[ci].Sv[j].Format.ToString());
                    Values.Add(Rec.c[ci].Sv[j].NAn.ToString());
                    Values.Add(Rec.c[ci].Sv[j].ValType.ToString());
                    Values.Add(Rec.c[ci].Sv[j].CellWidth.ToString());
                    Values.Add(Rec.c[ci].Sv[j].Primary.ToString());
                    Values.Add(Rec.c[ci].Sv[j].Sf);

                    // Adds the ratios and full scales of the analog channels mapped to this
                    // stream, each joined with '|'.
                    Values.Add(SvCtPt(ci, j));
                    Values.Add(SvAbsFs(ci, j));

                    flist.SetValues("SV" + (j + 1).ToString(), Values.ToCommaText());
                }
                // For RecID 3 and chassis index 1 this writes R03C02.gpu in Dir.
                Share.SaveListToFileNBackups(flist, string.Format(@"{0}\R{1:D2}C{2:D2}.gpu", Dir, RecID, ci + 1));
            }

            return false;
        }

        /// <summary>
        /// Turns PQ off on every chassis whose slots hold no analog channel, so PQ counts skip
        /// those chassis.
        /// </summary>
        public void SanitizeChassisDoPqFlag()
        {
            for (int i = 0; i < Rec.h.NChassis; ++i)
            {
                if (NAnAtDSP(i) == 0)
                    Rec.c[i].DoPq = false;
            }
        }


        /// <summary>
        /// Total number of slots holding letter c across all chassis.
        /// </summary>
        public int NBrd(char c)
        {
            int j, NBrd = 0;
            for (j = 0; j < Rec.h.NChassis; j++) NBrd += NBrdAtDSP(c, j);
            return NBrd;
        }

        public int NBrdAtDSP(char c, int dsp_id)
        {
            if (Rec.c == null) return 0;

            int id, j;
            id = 0;
            // Returns 0 for an index outside the chassis array or a count outside 1..40, so
            // callers can loop without checking.
            if (!(dsp_id < Rec.h.NChassis && Rec.h.NChassis <= 40 && dsp_id >= 0) || Rec.h.NChassis < 1) return 0;
            for (j = 0; j < 10; j++)
                if (Rec.c[dsp_id].iSlots[j] == c) ++id;
            return id;
        }

        /// <summary>
        /// Counts analog, event and T boards on one chassis.
        /// </summary>
        public int NBrdAtDSP(int dsp_i)
        {
            return NAnBrdAtDSP(dsp_i) + NBrdAtDSP('E', dsp_i) + NBrdAtDSP('T', dsp_i);
        }

        /// <summary>
        /// Counts a '0' slot as an analog board even though NAnAtSlot gives it no channels.
        /// </summary>
        public int NAnBrdAtDSP(int ci)
        {
            return NBrdAtDSP('A', ci) + NBrdAtDSP('V', ci) + NBrdAtDSP('W', ci) + NBrdAtDSP('2', ci) + NBrdAtDSP('1', ci) + NBrdAtDSP('0', ci);
        }

        public bool IsAnBrd(char c)
        {
            switch (c)
            {
                case 'A':
                case 'V':
                case 'W':
                case '2':
                case '1':
                case '0':
                    return true;
                default:
                    return false;
            }
        }

        public int NAnBrd()
        {
            return NBrd('A') + NBrd('V') + NBrd('W') + NBrd('2') + NBrd('1') + NBrd('0');
        }

        public int NEvBrd()
        {
            return NBrd('E');
        }

        /// <summary>
        /// A W slot is counted here and also as an analog board, so it yields three analog channels
        /// plus one TW channel.
        /// </summary>
        public int NTwBrd()
        {
            return NBrd('T') + NBrd('W');
        }

        /// <summary>
        /// Sums the channels per board letter: three for A, V and W, two for '2', one for '1'.
        /// Slots "AA2" with the rest empty give 3+3+2 = 8 channels.
        /// </summary>
        public int NAnCh()
        {   // analog type
            return NBrd('A') * 3 + NBrd('V') * 3 + NBrd('W') * 3 + NBrd('2') * 2 + NBrd('1');
        }

        /// <summary>
        /// Eight event channels per E board. Two E slots give 16.
        /// </summary>
        public int NEvCh()
        {
            return NEvBrd() * 8;
        }

        public int NTwCh()
        {
            return NTwBrd();
        }

        /// <summary>
        /// Thirty trigger channels for each chassis with any analog channel, so two analog chassis
        /// give 60.
        /// </summary>
        public int NTrCh()
        {
            int i, AnTrCh;
            AnTrCh = 0;

            for (i = 0; i < Rec.h.NChassis; i++)
                AnTrCh += NTrAtDSP(i);

            return AnTrCh;
        }

        /// <summary>
        /// Total SV streams across all chassis, or 0 before the chassis array exists.
        /// </summary>
        public int NSvRec()
        {
            if (Rec.c == null) return 0;
            int n = 0;
            for (int i = 0; i < Rec.h.NChassis; ++i)
                n += Rec.c[i].Sv.Count;
            return n;
        }

        /// <summary>
        /// Total analog channels declared by all SV streams.
        /// </summary>
        public int NSvAnCh()
        {
            if (Rec.c == null) return 0;
            int n = 0;
            for (int i = 0; i < Rec.h.NChassis; ++i)
                n += Rec.c[i].Sv.NAn();
            return n;
        }

        /// <summary>
        /// Builds the 1-based key for a zero-based chassis and stream: (1, 0) gives "C2S1".
        /// </summary>
        public string CnSn(int ci, int si)
        {
            return "C" + (ci + 1).ToString() + "S" + (si + 1).ToString();
        }

        /// <summary>
        /// Same per-letter weighting as NAnCh, limited to one chassis.
        /// </summary>
        public int NAnAtDSP(int id)
        { // Estimate GPU as 64
            return NBrdAtDSP('A', id) * 3 + NBrdAtDSP('V', id) * 3 + NBrdAtDSP('W', id) * 3 + NBrdAtDSP('2', id) * 2 + NBrdAtDSP('1', id);
        }

        /// <summary>
        /// Counts only the leading run of A slots, three channels each, stopping at the first other
        /// letter. "AAEA…" gives 6.
        /// </summary>
        public int NSvAnAtGPU(int gpu_id)
        {   // Estimate for depleted sample data
            if (Rec.c == null) return 0;
            int n = 0;

            for (int i = 0; i < 10; ++i)
            {
                if (Rec.c[gpu_id].iSlots[i] == 'A')
                    n += 3;
                else
                    break;
            }
            return n;
        }

        /// <summary>
        /// Channel count for a single slot letter, using the same weights as NAnCh.
        /// </summary>
        public int NAnAtSlot(char c)
        {
            switch (c)
            {
                case 'A':
                case 'V':
                case 'W':
                    return 3;
                case '2':
                    return 2;
                case '1':
                    return 1;
                default:
                    return 0;
            }
        }
       
        /// <summary>
        /// Each chassis with at least one analog channel supplies 30 trigger channels, otherwise
        /// none.
        /// </summary>
        public int NTrAtDSP(int dsp_id)
        {
            return NAnAtDSP(dsp_id) != 0 ? 30 : 0;
        }

        public int NEvAtDSP(int dsp_id)
        {
            int j = NBrdAtDSP('E', dsp_id);
            return j * 8;
        }
      
        /// <summary>
        /// Counts event channels whose DfrSer letter differs from c.
        /// </summary>
        public int NDfrSerNot(char c)
        {
            if (Rec.e == null) return 0;
            int noEvSer = 0;
            for (int i = 0, e = Rec.h.nEvCh; i < e; ++i)
            {
                if (Rec.e[i].DfrSer != c) ++noEvSer;
            }
            return noEvSer;
        }

        /// <summary>
        /// Counts every event not flagged 'S'. Any letter other than 'S' and 'D' is counted both
        /// here and by TotalNEvSER.
        /// </summary>
        public int TotalNEvDFR()
        {   // Event belong to either Ana, Ana+Ser or Status
            return NDfrSerNot('S');
        }

        public int TotalNEvSER()
        {   // Event belong to either Ser or Ana+Ser, not including Status
            return NDfrSerNot('D');
        }

        /// <summary>
        /// Analog channels are numbered chassis by chassis. If chassis 0 has 8 channels, chassis 1
        /// starts at index 8.
        /// </summary>
        public int Begin_ai_atDsp(int dsp_i)
        {
            int i, ai = 0;
            for (i = 0; i < dsp_i; ++i) ai += NAnAtDSP(i);
            return ai;
        }

        // Sufficient number of functions to avoid rewritting program astronomically
        // Assume Trigger and PqLines is rearranged after title change

        public int NPqFlag()
        {
            // Counts analog channels with doPqFlag set, but only on chassis with PQ on. The analog
            // index runs through the chassis in order, skipping the channels of chassis without
            // PQ.
            int i, ai, j, k;
            int atn = Rec.h.nAnCh;
            if (atn <= 0) return 0;

            int pqFlag = 0;

            int chn = Rec.h.NChassis;
            int[] NanAtD = new int[chn];
            int NanDoPq = 0;
            for (i = 0; i < chn; ++i)
            {
                NanAtD[i] = NAnAtDSP(i);
                if (Rec.c[i].DoPq)
                {
                    NanDoPq += NanAtD[i];
                }
            }

            // ai advances by each chassis' channel count whether or not that chassis is counted,
            // so it stays aligned with Rec.a.
            for (k = 0, ai = 0, i = 0; i < chn; ++i)
            {
                if (!Rec.c[i].DoPq)
                {
                    ai += NanAtD[i];
                    continue;
                }

                for (j = 0; j < NanAtD[i]; ++j, ++ai)
                {
                    if (Rec.a[ai].doPqFlag) ++pqFlag;
                }
            }
            return pqFlag;
        }

        /// <summary>
        /// Lists every analog channel on PQ-enabled chassis with its label, 1-based channel number
        /// and type flag. Returns -1 and leaves the lists empty when there are no analog channels
        /// or none on a PQ chassis.
        /// </summary>
        public int GetPqChInfo(ref List<string> pqChName, ref List<int> pqChAn, ref List<char> pqChType)
        {
            pqChName.Clear();
            pqChAn.Clear();
            pqChType.Clear();

            int i, ai, j, k;
            int atn = Rec.h.nAnCh;
            if (atn <= 0) return -1;

            int chn = Rec.h.NChassis;
            int[] NanAtD = new int[chn];
            int NanDoPq = 0;
            for (i = 0; i < chn; ++i)
            {
                NanAtD[i] = NAnAtDSP(i);
                if (Rec.c[i].DoPq)
                {
                    NanDoPq += NanAtD[i];
                }
            }
            if (NanDoPq <= 0) return -1;

            // The number and type lists are pre-sized and filled by k, while names are appended,
            // so all three end with equal length.
            pqChAn.SetCount(NanDoPq);
            pqChType.SetCount(NanDoPq);

            for (k = 0, ai = 0, i = 0; i < chn; ++i)
            {
                if (!Rec.c[i].DoPq)
                {
                    ai += NanAtD[i];
                    continue;
                }

                for (j = 0; j < NanAtD[i]; ++j, ++ai, ++k)
                {
                    // Channel index 4 of type 'v' gives "A5_v(Vac): " followed by its description.
                    pqChName.Add(string.Format("A{0}_{1}: {2}", ai + 1, AnTypeStr(ai), Rec.a[ai].adesc));
                    pqChAn[k] = ai + 1;
                    pqChType[k] = Rec.a[ai].vcflag;
                }
            }

            return 0;
        }

        /// <summary>
        /// Produces one entry per analog channel holding the 1-based PQ line number (X) and
        /// position 0..5 (Y). Channels in no line keep the values SetCount gives them, and a
        /// channel listed in two lines keeps the later one.
        /// </summary>
        public int GetPqLineAnCh(ref List<C2int> pqLineAnCh)
        {
            int i, j, ain;
            int atn = Rec.h.nAnCh;
            if (pqLineAnCh == null) pqLineAnCh = new List<C2int>(); else pqLineAnCh.Clear();
            if (atn <= 0) return -1;

            pqLineAnCh.SetCount(atn);
            int pqLn = Rec.h.nPqLines;
            for (i = 0; i < pqLn; ++i)
            {
                if (Rec.pql[i].PqPhsAn.Count == 6)  // must hold these count
                {
                    for (j = 0; j < 6; ++j)
                    {
                        // PqPhsAn stores 1-based channel numbers. Entries of zero or outside the
                        // channel range are skipped.
                        ain = Rec.pql[i].PqPhsAn[j] - 1;
                        if (ain >= 0 && ain<atn) 
                        {
                            pqLineAnCh[ain].X = i + 1;
                            pqLineAnCh[ain].Y = j;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Gives the bus voltage for channel ai. When ai belongs to a PQ line, li is that line and
        /// the result is LineVDin × 1000. A 'v' channel uses its own nominal; a 'c' channel uses
        /// its linked voltage channel or its line. Returns -1 for a bad link and -2 for other
        /// types.
        /// </summary>
        public double GetAcBusVolt(int ai, out int li)
        {
            li = GetPqLineIndex(ai);
            if (li >= 0) // if ai belongs to pqLineGroup    
            {
                return Rec.pql[li].LineVDin * 1000;
            }
            else
            {
                if (Rec.a[ai].vcflag == 'v') // use its own channel v2 
                {
                    // Nominal × ratio × √3: 120 with ratio 100 gives about 20784.6.
                    return (double)Rec.a[ai].pqVDin * Rec.a[ai].ctpt_ratio * 1.7320508075;
                }
                else if (Rec.a[ai].vcflag == 'c')  // if current, find the phase voltage channel it is connected 
                {
                    // pqVCh is 1-based. It must point at an existing 'v' channel, whose line, when
                    // present, takes priority and is returned in li.
                    int pqVCh = Rec.a[ai].pqVCh;
                    int ai2 = pqVCh - 1;
                    if (pqVCh > 0 && pqVCh <= Rec.h.nAnCh && Rec.a[ai2].vcflag == 'v')
                    {
                        li = GetPqLineIndex(ai2);
                        if (li >= 0)
                        {
                            return Rec.pql[li].LineVDin * 1000;
                        }
                        return (double)Rec.a[ai2].pqVDin * Rec.a[ai2].ctpt_ratio * 1.7320508075;
                    }
                    else
                        return -1;
                }
            }
            return -2;
        }

        /// <summary>
        /// Returns the first PQ line, among those with exactly six entries, that lists zero-based
        /// channel ai, or -1 if none does.
        /// </summary>
        public int GetPqLineIndex(int ai)
        {
            for (int i = 0; i < Rec.h.nPqLines; ++i)
            {
                if (Rec.pql[i].PqPhsAn.Count == 6)  // must hold these count 
                {
                    for (int j = 0; j < 6; ++j)
                    {
                        if (ai == (Rec.pql[i].PqPhsAn[j] - 1)) 
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Sum of trigger channels (30 per analog chassis) on chassis with PQ on.
        /// </summary>
        public int GetNPqTrCh()
        {
            int j, NtPq = 0;
            for (int i = 0; i < Rec.h.NChassis; ++i)
            {
                j = NTrAtDSP(i);
                if (Rec.c[i].DoPq)
                {
                    NtPq += j;
                }
            }
            return NtPq;
        }

        /// <summary>
        /// Counts channels whose unit is "V" and that have Pst on. Every flag AnUnit does not list
        /// also reports "V", including 'V' and 'v'.
        /// </summary>
        public int GetNPqFlickerCh()
        {
            int n = 0;
            for (int j = Rec.h.nAnCh, ai=0; ai < j; ++ai)
            {
                if (AnUnit(ai) == "V" && Rec.a[ai].doPst)  // for Pst, even it is Vdc
                {
                    ++n;
                }
            }
            return n;
        }

        public int GetTotalNPqHarTrCh()
        {
            int[] doPqHar;
            return GetNPqHarTrCh(true, out doPqHar);
        }

        /// <summary>
        /// Counts distinct harmonic sources among triggers of type 6, 7, 24 or 25 on PQ chassis.
        /// Ignored chassis are also skipped unless the count is for data retention. doPqHar[t]
        /// holds the source recorded for trigger t, or -1.
        /// </summary>
        public int GetNPqHarTrCh(bool isForDataRetention, out int[] doPqHar)  // both have PQ-Har Trigger type and DoPQ
        {
            int n = 0;
            doPqHar = new int[Rec.h.nTrCh];
            for (int i = 0; i < doPqHar.Length; ++i) doPqHar[i] = -1;   // Intialize to an absurd value

            for (int t = 0; t < doPqHar.Length; ++t)
            {
                int i = DspIndexByTrIndex(t);
                // The trigger's chassis comes from its position: each analog chassis owns 30
                // consecutive triggers.
                if (!Rec.c[i].DoPq || (!isForDataRetention && Rec.c[i].Ignore)) continue;
                if (Rec.t[t].trigType == 6 || Rec.t[t].trigType == 7)
                {
                    int ai = Rec.t[t].ach_i[0];
                    // Types 6 and 7 need an ac voltage or current input. Other inputs only produce
                    // a warning line and are not counted.
                    if (!(Rec.a[ai].vcflag == 'v' || Rec.a[ai].vcflag == 'c'))   // PQ-HAR is only for V(dc) and A(dc), exclude following case V not A
                    {
                        Share.WriteLine(string.Format("Warning: PQ Harmonic: T{0}A{1} ({2}", t + 1, ai + 1, AnTypeStr(ai)) +
                            ") Will not be processed - only v(Vac) or c(Aac) is valid for PQ Harmonic.", false, true);
                        continue;
                    }

                    int j;
                    // A source already recorded by an earlier trigger is not counted again. If T1
                    // and T2 are both type 6 on channel 0, n is 1 and doPqHar is 0 then -1.
                    for (j = t - 1; j >= 0; --j)
                    {
                        if (doPqHar[j] == ai) break;
                    }
                    if (j < 0)
                    {
                        doPqHar[t] = ai;
                        ++n;
                    }
                }
                else if (Rec.t[t].trigType == 24 || Rec.t[t].trigType == 25)
                {
                    int ai = Rec.t[t].ach_i[0];
                    // Setting bit 0x1000 keeps a type 24/25 source from matching a type 6/7 entry
                    // on the same channel.
                    ai |= 0x1000;   // differentiate with v/c channels of trg6/7
                    int j;
                    for (j = t - 1; j >= 0; --j)
                    {
                        if (doPqHar[j] == ai) break;
                    }
                    if (j < 0)
                    {
                        doPqHar[t] = ai;
                        ++n;
                    }
                }
            }
            return n;
        }

        /// <summary>
        /// Walks the cumulative analog counts until they pass an_i. The loop never goes beyond the
        /// last chassis, so any index past the earlier chassis maps to the last one.
        /// </summary>
        public int DspIndexByAnIndex(int an_i)
        {
            int i, NAn, NDsp;
            NDsp = Rec.h.NChassis - 1;
            for (i = 0, NAn = 0; i < NDsp; ++i)
            {
                NAn += NAnAtDSP(i);
                if (NAn > an_i) break;
            }
            return i;
        }

        /// <summary>
        /// Same walk with 30 triggers per analog chassis. With two chassis, tr_i 45 leaves the loop
        /// at i = 1 and so returns chassis 1.
        /// </summary>
        public int DspIndexByTrIndex(int tr_i)
        {
            int i, nTr, NDsp;
            NDsp = Rec.h.NChassis - 1;    
            for (i = 0, nTr = 0; i < NDsp; ++i)
            {
                nTr += NTrAtDSP(i);
                if (nTr > tr_i) break;
            }
            return i;
        }

        /// <summary>
        /// Label with unit for the type flag of channel ai. Unknown flags read as "v(Vac)".
        /// </summary>
        public string AnTypeStr(int ai)
        {
            switch (Rec.a[ai].vcflag)
            {
                // The input voltage is passed through a transformer with tapped primary windings. 
                // Then, the secondary voltage is reduced to a maximum of 1 volt (RMS) using a resistive 
                // voltage divider. 
                case 'V':
                    return "V(Vdc)";
                case 'v':
                    return "v(Vac)";
                // the current is passed through a transformer with tapped primary windings. Then, 
                // the secondary current passes through a burden resistor (40 ohms for ac currents and 
                // 4600 ohms for dc currents), yielding a maximum voltage of 1 volt.
                case 'c':
                    return "c(Aac)";
                case 'C':
                    return "C(Adc)";
                // The input voltage is reduced to a maximum of 1 volt (RMS) using a resistive 
                // voltage divider
                case 'f':
                    return "f(Hz)";
                case 'w':
                    return "w(MWatt)";
                case 'q':
                    return "q(MVar)";
                case 'r':
                    return "r(rad/s)";          // rotor speed
                case 'R':
                    return "R(rpm)";            // rotor speed
                case 't':
                    return "t(`F)";             // valve temperature
                case 'T':
                    return "T(`C)";             // outside ambient temperature
                case 'P':
                    return "P(%)";              // valve position
                case 'b':
                    return "b(bar)";            // steam inlet pressure
                case 'g':
                    return "g(gain)";
                case 'd':
                    return "d(deg)";            // exciter angle
                default:
                    return "v(Vac)";
            }
        }

        /// <summary>
        /// Unit text for the type flag of channel ai, defaulting to "V". GetNPqFlickerCh depends on
        /// that default.
        /// </summary>
        public string AnUnit(int ai)
        {
            switch (Rec.a[ai].vcflag)
            {
                case 'f':
                    return "Hz";
                case 'C':
                case 'c':
                    return "A";
                case 'q':
                    return "MVr";
                case 'w':
                    return "MW";
                case 'r':
                    return "rad/s";
                case 'R':
                    return "rpm";
                case 't':
                    return "`F";
                case 'T':
                    return "`C";
                case 'P':
                    return "%";
                case 'b':
                    return "bar";
                case 'g':
                    return "gain";
                case 'd':
                    return "deg";
                default:
                    return "V";
            }
        }

        /// <summary>
        /// The port just below the main IP port, for example 4309 for 4310.
        /// </summary>
        public int LoopBackIPPort()
        {
            return Rec.s.IPPort - 1;
        }

        /// <summary>
        /// Inverse of Assign_Rec_s_AlarmNum. Each of the 18 lists becomes inner comma text with
        /// second-level encoding, and the joined result is encoded once more so it fits in one
        /// RmSetup field.
        /// </summary>
        private string EncodeAlarmsToStore()
        {   // A 2nd level commatext encoded the 18 clauses that represent each of 24 alarms
            List<string> Values = new List<string>();
            List<string> Values2nd = new List<string>();
            int i, j;

            for (i = 0; i < 18; i++)
            {
                Values2nd.Clear();
                for (j = 0; j < Rec.s.AlarmNum[i].Count; j++)
                    Values2nd.Add(Rec.s.AlarmNum[i][j].ToString());
                Values.Add(Share.Encode2ndCommaText(Values2nd.ToCommaText()));
            }
            return Share.EncodeCommaText(Values.ToCommaText());
        }

        /// <summary>
        /// Joins the CT/PT ratios of the analog channels feeding stream si of chassis ci with '|'.
        /// It finds the first channel by skipping the channel counts of earlier streams, and stops
        /// at the chassis' last slot-counted channel.
        /// </summary>
        private string SvCtPt(int ci, int si)
        {
            if (Rec.a == null || Rec.c == null) return "";
            int a0, a;
            string s;

            a0 = Begin_ai_atDsp(ci);                    // the channel number where ci begins
            a = a0 + NAnAtDSP(ci);                      // Note: a2ndLoop channel is not included

            s = "";
            for (int j = 0; j < Rec.c[ci].Sv.Count; j++)
            {
                if (j != si)
                {
                    a0 += Rec.c[ci].Sv[j].NAn;
                    continue;
                }

                int ia = a0;
                // Example: a chassis starting at 8 with 9 analog channels gives a limit of 17.
                // With streams of 4 and 8 channels, stream 1 starts at 12 and yields only five
                // values.
                for (int i = 0; i < Rec.c[ci].Sv[j].NAn && ia < a; ++i, ++ia)
                {
                    if (s != "") s += "|";
                    s += Rec.a[ia].ctpt_ratio.ToString();
                }
                break;
            }

            return s;
        }

        /// <summary>
        /// Same walk as SvCtPt, joining each channel's afs value instead of its ratio.
        /// </summary>
        private string SvAbsFs(int ci, int si)
        {
            if (Rec.a == null || Rec.c == null) return "";
            int a0, a;
            string s;

            a0 = Begin_ai_atDsp(ci);                        // the channel number where ci begins
            a = a0 + NAnAtDSP(ci);                          // Note: a2ndLoop channel is not included

            s = "";
            for (int j = 0; j < Rec.c[ci].Sv.Count; j++)
            {
                if (j != si)
                {
                    a0 += Rec.c[ci].Sv[j].NAn;
                    continue;
                }

                int ia = a0;
                for (int i = 0; i < Rec.c[ci].Sv[j].NAn && ia < a; ++i, ++ia)
                {
                    if (s != "") s += "|";
                    s += Rec.a[ia].afs.ToString();
                }
                break;
            }

            return s;
        }
    }
}
