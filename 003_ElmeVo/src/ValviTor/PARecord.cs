/*
 * Reads, holds and saves one recorder's parameter set as text lines of the form Key=comma-list
 * (Header, RmSetup, C1.., A1.., T1.., E1.., Tw1.., C1S1.., L1.. and an optional Note), keeping
 * everything in Rec. ReadRec clears Rec and parses the header first, because its chassis count
 * sizes the chassis array. It then parses the chassis lines, whose slot letters fix the analog,
 * trigger, event and TW counts and allocate those arrays with defaults; only after that are the
 * per-channel lines laid over the defaults. WriteRec emits the same keys with the same field
 * positions. The other methods derive board, channel, PQ, SV-stream and alarm information from the
 * slot strings and channel arrays. Methods with a bool result use false for no error and true for
 * failure, with Err set through ErrMsg.
 */
using System;
using System.Collections.Generic;
using ElmeVo;

namespace ValviTor
{
    /// <summary>
    /// One instance serves one record ID in one directory; Rec is reused across reads, so each read
    /// starts by clearing it.
    /// </summary>
    public class PARecord
    {
        /// <summary>
        /// Directory holding the .par files; Init replaces an empty value with a Setup folder under
        /// Share.BINDir.
        /// </summary>
        public string Dir = "";
        /// <summary>
        /// Record number used in file names with at least two digits: 3 gives R03.par and 123 gives
        /// R123.par.
        /// </summary>
        public int RecID = 0;
        /// <summary>
        /// Set only through ErrMsg, here when WriteRec fails to save; it then holds the Share.Err
        /// text of that moment.
        /// </summary>
        public string Err = "";
        /// <summary>
        /// The whole parameter set: h is the header, s is the remote setup, and c, a, t, e, tw and
        /// pql are arrays whose lengths follow NChassis and the channel and line counts in h. The
        /// a, t, e, tw and pql arrays stay null while their count is below 1.
        /// </summary>
        public SPARec Rec = new SPARec();
        /// <summary>
        /// ReadChassisCfg adds each GPU chassis' stream count to the current value; Init and
        /// FreeRec leave it unchanged.
        /// </summary>
        public int NSvStream { get; set; } = 0;
        /// <summary>
        /// Used by WriteRec when no name is passed; ReadRec rebuilds it from Dir and either RecID
        /// or the given name.
        /// </summary>
        public string FullFileName = "";
        /// <summary>
        /// Built in Init next to FullFileName with an ExCal.ini suffix; no method in this class
        /// opens it.
        /// </summary>
        public string FullFileNameExCal = "";
        /// <summary>
        /// Re-initialized from Rec.s.AlarmNum whenever the alarm sets are reset to defaults or read
        /// from RmSetup.
        /// </summary>
        public CDspAlarm DspAlarm = new CDspAlarm();
        /// <summary>
        /// Text of the optional Note key; WriteRec writes the key only when this is not empty.
        /// </summary>
        public string Note = "";
        
        /// <summary>
        /// Of these six values only LeastOutWordPerSec receives a value in this class (35000 in
        /// Init); the other five stay at the double default of 0 here.
        /// </summary>
        public double LeastOutWordPerSec;
        public double LeastDspBufferInSec;
        public double LeastInPerSec;
        public double LeastExtInPerSec;
        public double LeastOutInRatio;
        public double LeastInOutDiffInWord;

        public PARecord(string _dir, int recId)
        {
            // Sets paths and clears header counts only; nothing is loaded until ReadRec is called.
            Init(_dir, recId);
        }

        public int SampPerCy()
        {
            // Samples per power cycle, computed with integer division that truncates: SampRate
            // 7680 at 60 Hz gives 128, while 7680 at 50 Hz gives 153 (153.6 cut).
            return (int)(Rec.h.SampRate / LineFrequency());
        }

        public int GetRecID()
        {
            return RecID;
        }

        public bool IsDfrSer(int ei, char c)
        {
            // ei is a zero-based event channel index; Rec.e is null when the slot letters give no
            // event boards, so callers must have event channels.
            return Rec.e[ei].DfrSer == c;
        }

        public byte LineFrequency()
        {
            // Maps the header's 50 Hz flag to 50 and every other case to 60.
            return Rec.h.IsLineFreq50Hz ? (byte)50 : (byte)60;
        }

        public bool IsContRecActive()
        {
            // True only when there are analog channels, an extended sample rate is set and at
            // least one of the two continuous-recording day counts is non-zero.
            return Rec.h.nAnCh != 0 && Rec.h.ExtdSampRate != 0 && (Rec.h.ContRecDays != 0 || Rec.h.ContOsclgrDays != 0);
        }

        public bool IsSerAutoStop()
        {
            // Auto-stop needs both a non-zero event count and a non-zero minute count; either one
            // at 0 turns it off.
            return Rec.h.SerNEvStop != 0 && Rec.h.SerNMinStop != 0;
        }

        public bool IsTrAutoStop()
        {
            // Same rule as IsSerAutoStop, applied to the trigger stop counts.
            return Rec.h.TrNEvStop != 0 && Rec.h.TrNMinStop != 0;
        }

        public void Init(string _dir, int recId)
        {
            // An empty directory falls back to a Setup folder under the binary directory; any
            // other value is used as given.
            if (_dir.Length == 0)
                Dir = System.IO.Path.Combine(Share.BINDir, "Setup");
            else
                Dir = _dir;

            RecID = recId;
            // The backslash separator is written into the format string, and D2 pads RecID to two
            // digits.
            FullFileName = string.Format("{0}\\R{1:D2}.par", Dir, RecID);
            FullFileNameExCal = string.Format("{0}\\R{1:D2}ExCal.ini", Dir, RecID);

            // Arrays are dropped so that ReadRec or the Init* methods allocate them fresh, sized
            // to the counts at that time.
            Rec.c = null;
            Rec.a = null;
            Rec.t = null;
            Rec.e = null;
            Rec.tw = null;
            Rec.pql = null;

            // A fresh record starts at version 2; ReadHeader replaces this with the file's value.
            Rec.h.version = 2;
            Rec.h.NChassis = 0;
            Rec.h.MasterDspi = 0;
            Rec.h.nEvCh = 0;
            Rec.h.nAnCh = 0;
            Rec.h.nTrCh = 0;
            Rec.h.nTwCh = 0;
            
            // Only this threshold gets a starting value here; Init sets no other Least field.
            LeastOutWordPerSec = 35000;
        }

        private bool FreeRec()
        {
            // Drops every array and zeroes the counts so the next read cannot carry entries over
            // from an earlier file. Unlike Init, it also clears nPqLines and leaves version alone.
            // It returns false, the no-error value.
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

        public bool ReadRec(string rmName)
        {
            List<string> flist = new List<string>();

            // An empty rmName reads R<RecID>.par. Otherwise the name is inserted as is, because
            // the D2 format is ignored for a string argument: "Test" gives RTest.par.
            if (rmName.Length == 0)
                FullFileName = string.Format("{0}\\R{1:D2}.par", Dir, RecID);
            else
                FullFileName = string.Format("{0}\\R{1:D2}.par", Dir, rmName);

            // Clearing must happen before parsing; the chassis reader then rebuilds every array
            // from the counts in the new file.
            FreeRec();
            flist.LoadFromFile(FullFileName);

            // The order is required. The header sets NChassis and nPqLines, the chassis lines size
            // and default every channel array, and the SV lines need the stream counts from the
            // chassis lines. Each reader returns false, so the && chain runs all of them and then
            // reads Note.
            if (!ReadHeader(flist) && !ReadChassisCfg(flist) && !ReadAnChRec(flist) && !ReadTrChRec(flist) && !ReadEvChRec(flist) && !ReadTwChRec(flist) && !ReadSvRec(flist) && !ReadPqLineGroup(flist))
            {
                Note = flist.Values("Note");
                return false;
            }
            else
                return true;
        }

        private void pqLine_default(int start, int end)
        {
            // start and end are inclusive, so Rec.pql must already hold at least end+1 slots.
            for (int i = start; i <= end; i++)
            {
                Rec.pql[i] = new CPqLineGroup();
                Rec.pql[i].SetDefault();
            }
        }

        private bool ReadHeader(List<string> flist)
        {
            // Header fields are positional. The first missing field jumps to RmSetup parsing, so
            // an older, shorter file keeps SetDefault values for every later field. A field that
            // is present but not numeric makes Parse throw. New fields must be appended at the
            // end, in step with WriteHeader.
            List<string> lst = new List<string>();
            string s;
            bool nFieldIsAsLongAsOldStyle;
            int i = 0;

            // Defaults go in first, so that fields the file lacks keep sensible values.
            Rec.h.SetDefault();

            lst.CommaText(flist.Values("Header"));
            if (lst == null)
                goto L2;

            // The same pattern repeats for every field: read the value at position i and advance,
            // or stop the header at the first absent position.
            if (lst.Count > i)
                Rec.h.version = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.station = lst[i++];
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.IsLineFreq50Hz = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            // NChassis is stored as read here; InitChassis clamps it to 1..40 later, in
            // ReadChassisCfg.
            if (lst.Count > i)
                Rec.h.NChassis = byte.Parse(lst[i++]);
            else
                goto L1;

            // These channel counts are provisional; ReadChassisCfg replaces them with counts
            // derived from the slot letters.
            if (lst.Count > i)
                Rec.h.nAnCh = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.nEvCh = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.nTrCh = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.UseExtShunt = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.OverwriteOldRec = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.NSerChan = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.IsSerOnly = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.SerNEvStop = uint.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.SerNMinStop = uint.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.SerNMinRestore = uint.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.EvDebounce = float.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.prefault = long.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.postfault = long.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.fault_limit = long.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.SampRate = uint.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.ExtdPrefault = long.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.ExtdPostfault = long.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.ExtdFaultLimit = long.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.ExtdSampRate = uint.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.ExtdRmsCyPerPt = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.ContRecCyclePerPt = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.ContRecDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.ContOsclgrDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.TrNEvStop = uint.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.TrNMinStop = uint.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.TrNMinRestore = uint.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.IsTrStopForDisturbOnly = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.ContTOscDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.LimitNFaultTo = uint.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
            {
                Rec.h.MasterDspi = short.Parse(lst[i++]);
                // A negative master index, such as -1, is clamped to 0.
                if (Rec.h.MasterDspi < 0)
                    Rec.h.MasterDspi = 0;
            }
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.IsExtdRmsPhs = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.EvNoMiss = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.IsContPQData = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.IsCBA = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            // Only the exact value 1 sets kilometres; any other number, 2 for example, leaves it
            // false, unlike the non-zero tests used for most flags.
            if (lst.Count > i)
                Rec.h.IsKm = short.Parse(lst[i++]) == 1;
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.AddTRateToExt = short.Parse(lst[i++]) != 0;
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.Daily3sPQDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.Daily10mPQDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.Weekly2hPQDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.DailyPstPQDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.WeeklyPltPQDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.HarVShortPQDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.HarShortPQDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.PqdifDays = short.Parse(lst[i++]);
            else
                goto L1;

            // Values below 1, such as 0 or -5, become 3650. This check runs only when the
            // PqdifDays field was present.
            if (Rec.h.PqdifDays < 1)
                Rec.h.PqdifDays = 3650;

            // AutoPQDIF is true only for the exact text "1", while IsDoPqHar is true for anything
            // except "0", so "2" turns harmonics on but leaves AutoPQDIF off.
            if (lst.Count > i)
                Rec.h.AutoPQDIF = lst[i++] == "1";
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.IsDoPqHar = lst[i++] != "0";
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.nPqLines = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.PQFlagDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.PQWeeklyFlagDays = short.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.PowerRoCPrefaultSec = ushort.Parse(lst[i++]);
            else
                goto L1;

            if (lst.Count > i)
                Rec.h.PowerRoCPostfaultSec = ushort.Parse(lst[i++]);
            else
                goto L1;

        // Reached after the last header field or at the first missing one; RmSetup parsing
        // restarts its own field index at 0.
        L1:
            i = 0;

            // RmSetup defaults are applied first, so a short RmSetup list keeps them for its
            // missing trailing fields.
            RmSetup_default();

            lst.Clear();
            // The RmSetup fields are positional in the same way as the Header fields.
            lst.CommaText(flist.Values("RmSetup"));
            if (lst == null)
                goto L2;

            if (lst.Count > i)
                Rec.s.IPPort = short.Parse(lst[i++]);
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.TimeSyncWith = byte.Parse(lst[i++]);
            else
                goto L2;

            // The alarm sets are reset again just before the alarm field, so whatever that field
            // does not assign is back at its defaults.
            SetDefaultAlarmNum();

            if (lst.Count > i)
            {
                s = lst[i++];
                // The third RmSetup field is either an old-style single flag ("0" or "1") or the
                // compact encoded form of all 18 alarm sets.
                nFieldIsAsLongAsOldStyle = (s == "0") || (s == "1"); // '1'-1st old style, '0' 2nd - was used in oldest style, new style no longer uses '0' or '1'
                if (nFieldIsAsLongAsOldStyle)
                    Rec.s.AlarmNum[9][0] = s == "1" ? 0 : 8;
                else // it's the compact new style
                    Assign_Rec_s_AlarmNum(s);
            }
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.FaultLedOnInSec = short.Parse(lst[i++]);
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.DiskAlarmMBytes = short.Parse(lst[i++]);
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.Dnp3AsSlave = short.Parse(lst[i++]) != 0;
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.Dnp3AsMaster = short.Parse(lst[i++]) != 0;
            else
                goto L2;

            // Old-style files carry two more flag fields at this point, feeding sets 10 and 8.
            // New-style files go straight on to ReportAlarmAsSer, so every later field sits two
            // positions further along in old-style files.
            if (nFieldIsAsLongAsOldStyle)
            {
                if (lst.Count > i)
                {
                    s = lst[i++];
                    Rec.s.AlarmNum[10][0] = (s == "1") ? 3 : 0;
                }
                else
                    goto L2;
                if (lst.Count > i)
                {
                    s = lst[i++];
                    Rec.s.AlarmNum[8][0] = (s == "1") ? 6 : 0;
                }
                else
                    goto L2;
            }

            if (lst.Count > i)
                Rec.s.ReportAlarmAsSer = short.Parse(lst[i++]) != 0;
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.DspTempLimit = short.Parse(lst[i++]);
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.Pmu = short.Parse(lst[i++]) != 0;
            else
                goto L2;

            // Runs only when the list reaches this point; a list that ends earlier skips it.
            DspAlarm.Initialize(Rec.s.AlarmNum);
            
            if (lst.Count > i)
                Rec.s.SyncLossDelayInMin = short.Parse(lst[i++]);
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.NHrDiffToGPS = short.Parse(lst[i++]);
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.NHardDrive = short.Parse(lst[i++]);
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.TwIPPort = short.Parse(lst[i++]);
            else
                goto L2;

            if (lst.Count > i)
                Rec.s.AutoDST = short.Parse(lst[i++]) != 0;
            else
                goto L2;
            
            // Copies the flag into Share.AutoDST, a side effect visible outside this record;
            // WriteHeader and RmSetup_default do the same.
            Share.AutoDST = Rec.s.AutoDST;

            if (lst.Count > i)
                Rec.s.GooseCap = short.Parse(lst[i++]) != 0;
            else
                goto L2;

        // Returns false, the no-error value, however many fields were present.
        L2:
            return false;
        }

        private bool ReadChassisCfg(List<string> flist)
        {
            // Chassis line fields are slot letters (the first 10 characters), IP address, then
            // optional 1PPS, Ignore, GPU marker, SV stream count and DoPq. A missing line, or one
            // with fewer than two fields, keeps the chassis_default values.
            List<string> lst = new List<string>();
            string t;
            // InitChassis clamps NChassis to 1..40 and allocates defaults, so the loop runs over
            // the clamped count.
            InitChassis();
            for (int i = 0; i < Rec.c.Length; i++)
            {
                lst.CommaText(flist.Values(string.Format("C{0}", i + 1)));
                if (lst.Count < 2)  // at least 2 fields needed
                    continue;

                t = lst[0];
                // The slot string needs at least 10 characters or Substring throws; extra
                // characters are dropped.
                Rec.c[i].iSlots = t.Substring(0, 10).ToCharArray();
                Rec.c[i].IPAddr= lst[1];
                if (lst.Count > 2) Rec.c[i].Ext_1PPS = lst[2] == "1";
                if (lst.Count > 3) Rec.c[i].Ignore = lst[3] == "1";
                // Only the exact text "GPU" marks a GPU chassis; any other value, or no field,
                // means a DSP chassis.
                if (lst.Count > 4) Rec.c[i].IsGPU = lst[4] == "GPU";

                // DoPq starts true for every chassis that has a line; only fields 5 and 6 turn it
                // off.
                Rec.c[i].DoPq = true;

                // For a GPU chassis, field 5 is its SV stream count: "3" sizes its stream list to
                // three and adds 3 to NSvStream. A DSP chassis with this field has its streams
                // cleared instead.
                if (lst.Count > 5)
                {
                    if (Rec.c[i].IsGPU)
                    {
                        int n = int.Parse(lst[5]);
                        Rec.c[i].Sv.SetCount(n);
                        NSvStream += n;
                        Rec.c[i].DoPq = false; // v3.4.0 DoPq no longer applies to GPU#
                    }
                    else
                    {
                        Rec.c[i].Sv.Clear();
                    }
                }

                // Field 6 sets DoPq for DSP chassis only ("1" is true); GPU chassis keep DoPq
                // false whatever it holds.
                if (lst.Count > 6)
                {
                    if (Rec.c[i].IsGPU)
                    {
                        Rec.c[i].DoPq = false; // v3.4.0 DoPq no longer applies to GPU#
                    }
                    else
                    {
                        Rec.c[i].DoPq = lst[6] == "1"; // now only used for DSP#s
                    }
                }
            }

            // .. init everything else
            InitAnCh();
            // Like InitAnCh just above, these calls without an argument recompute each count from
            // the slot letters just loaded, replacing the header counts, and allocate default
            // arrays. InitPqLine keeps the header's nPqLines.
            InitTrCh();
            InitEvCh();
            InitTwCh();
            InitPqLine();

            // Always reports no error; chassis lines with too few fields are skipped rather than
            // rejected.
            return false;
        }

        private bool ReadAnChRec(List<string> flist)
        {
            // Lines A1..An fill the array allocated by InitAnCh. A short line stops at its first
            // missing field, so that channel keeps defaults for the rest, and the next channel is
            // still read.
            int i, j;
            List<string> lst = new List<string>();

            for (i = 0; i < Rec.h.nAnCh; i++)
            {
                lst.CommaText(flist.Values(string.Format("A{0}", i + 1)));

                j = 0;
                if (lst.Count > j)
                    Rec.a[i].adesc = lst[j++];
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].vcflag = lst[j++][0];
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].ctpt_ratio = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].full_scale = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].ExtShunt_mOhm = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].phase = lst[j++];
                else
                    goto L1;

                // Bit 0x1000 of the first analog index is a flag packed into the same number. For
                // 4101 (0x1005) a2ndLoop becomes true and ach_i[0] becomes 5. Negative values such
                // as -1 are kept as they are, with the flag false.
                if (lst.Count > j)
                {
                    Rec.a[i].ach_i[0] = int.Parse(lst[j++]);
                    if (Rec.a[i].ach_i[0] >= 0)
                    {
                        Rec.a[i].a2ndLoop = (Rec.a[i].ach_i[0] & 0x1000) != 0;
                        Rec.a[i].ach_i[0] &= 0x0FFF;
                    }
                    else
                    {
                        Rec.a[i].a2ndLoop = false;
                    }
                }
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].ach_i[1] = int.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].ach_i[2] = int.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].afs = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].doPst = lst[j++] == "1";
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].doPqFlag = lst[j++] == "1";
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].pqVCh = short.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].pqVDin = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].pqFlagHys = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].pqVSwell = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].pqVDip = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].pqVInt = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].I_Load = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.a[i].I_SC = float.Parse(lst[j++]);
                else
                    goto L1;
                // The label ends only the current channel; the loop continues with the next line.
                L1:;
            }
            return false;
        }

        private bool ReadTrChRec(List<string> flist)
        {
            // Lines T1..Tn; a short line leaves the remaining fields of that trigger at the
            // tchan_default values.
            int i, j, k;
            List<string> lst = new List<string>();

            for (i = 0; i < Rec.h.nTrCh; i++)
            {
                lst.CommaText(flist.Values(string.Format("T{0}", i + 1)));
                j = 0;

                if (lst.Count > j)
                    Rec.t[i].tdesc = lst[j++];
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].ach_i[0] = short.Parse(lst[j++]);
                else
                    goto L3;

                // Until fields 15..19 are read, the five further indexes follow on from the first
                // one: ach_i[0]=12 gives 13..17. This fallback is applied even when the line ends
                // right after ach_i[0].
                for (k = 1; k < 6; k++)
                    Rec.t[i].ach_i[k] = (short)(Rec.t[i].ach_i[0] + k);
                if (lst.Count > j)
                    Rec.t[i].trigType = short.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].trigStart = short.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].trigDur = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].tripIfOver = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].tripIfUnder = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].tripIfRocOver = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].Hysteresis = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].Priority = short.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].FreqT[0] = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].FreqT[1] = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].FreqT[2] = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].Disturb = short.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].MinRms = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].ach_i[1] = short.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].ach_i[2] = short.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].ach_i[3] = short.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].ach_i[4] = short.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].ach_i[5] = short.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].VDinRms = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].VSwellRms = float.Parse(lst[j++]);
                else
                    goto L3;

                if (lst.Count > j)
                    Rec.t[i].VDipRms = float.Parse(lst[j++]);
                else
                    goto L3;
            L3:;
            }
            return false;
        }

        private bool ReadEvChRec(List<string> flist)
        {
            // Rec.e is null when the slot letters give no 'E' boards; nothing is read then.
            if (Rec.e == null)
                return false;

            int i, j;
            List<string> lst = new List<string>();

            for (i = 0; i < Rec.h.nEvCh; i++)
            {
                lst.CommaText(flist.Values(string.Format("E{0}", i + 1)));
                j = 0;

                // The first field holds both descriptions in one string, and the event record
                // splits it.
                if (lst.Count > j)
                    Rec.e[i].Separate_e_and_ae_desc(lst[j++]);
                else
                    goto L1;

                // Each flag keeps only its first character; an empty field would throw on [0].
                if (lst.Count > j)
                    Rec.e[i].nonc = lst[j++][0];
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.e[i].estart = lst[j++][0];
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.e[i].DfrSer = lst[j++][0];
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.e[i].SerStop = lst[j++][0];
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.e[i].CrossTrIP = lst[j++];
                else
                    goto L1;
            L1:;
            }
            return false;
        }
        
        private bool ReadTwChRec(List<string> flist)
        {
            // The TW count comes from the 'T' and 'W' slot letters; Rec.tw is null when there are
            // none.
            if (Rec.tw == null)
                return false;

            int i, j;
            List<string> lst = new List<string>();
            for (i = 0; i < Rec.h.nTwCh; i++)
            {
                lst.CommaText(flist.Values(string.Format("Tw{0}", i + 1)));
                j = 0;
                if (lst.Count > j)
                    Rec.tw[i].twdesc = lst[j++];
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].line_i = short.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].line_miles = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].ct = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].ExtShunt_mOhm = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].cf = double.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].BoardIP = lst[j++];
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].OtherEndTwIP = lst[j++];
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].tripIfOver = float.Parse(lst[j++]);
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].Ignore = lst[j++] == "1";
                else
                    goto L1;

                if (lst.Count > j)
                    Rec.tw[i].tcal_us = float.Parse(lst[j++]);
                else
                    goto L1;
            L1:;
            }
            return false;
        }

        private bool ReadSvRec(List<string> flist)
        {
            // For each chassis, reads one line per stream from the count set by its chassis line.
            // The keys come from CnSn, so C2S1 is the first stream of the second chassis.
            if (Rec.c == null)
                return false;

            int i, j, k;
            List<string> lst = new List<string>();

            for (i = 0; i < Rec.h.NChassis; i++)
            {
                for (j = 0; j < Rec.c[i].Sv.Count; j++)
                {
                    lst.CommaText(flist.Values(CnSn(i, j)));
                    k = 0;
                    if (lst.Count > k)
                        Rec.c[i].Sv[j].SvId = lst[k++];
                    else
                        goto L2;
                    if (lst.Count > k)
                        Rec.c[i].Sv[j].Mac = lst[k++];
                    else
                        goto L2;
                    if (lst.Count > k)
                        Rec.c[i].Sv[j].Format = lst[k++][0];
                    else
                        goto L2;
                    if (lst.Count > k)
                        Rec.c[i].Sv[j].NAn = short.Parse(lst[k++]);
                    else
                        goto L2;
                    if (lst.Count > k)
                        Rec.c[i].Sv[j].ValType = lst[k++][0];
                    else
                        goto L2;
                    if (lst.Count > k)
                        Rec.c[i].Sv[j].CellWidth = short.Parse(lst[k++]);
                    else
                        goto L2;
                    if (lst.Count > k)
                        Rec.c[i].Sv[j].Primary = lst[k++][0];
                    else
                        goto L2;
                    if (lst.Count > k)
                        Rec.c[i].Sv[j].Sf = lst[k++];
                    else
                        goto L2;
                L2:;
                }
            }
            return false;
        }

        private bool ReadPqLineGroup(List<string> flist)
        {
            int i, j;
            List<string> lst = new List<string>();

            // Lines L1..Ln, with n taken from the header's nPqLines; InitPqLine has already
            // allocated Rec.pql with defaults.
            for (i = 0; i < Rec.h.nPqLines; i++)
            {
                lst.CommaText(flist.Values(string.Format("L{0}", i + 1)));
                j = 0;

                if (lst.Count > j)
                    Rec.pql[i].LineName = lst[j++];
                else goto L1;

                if (lst.Count > j)
                {
                    // Field 2 is itself a comma list of six 1-based analog channel numbers, one
                    // per phase of the line. Any count other than six leaves the list empty, and
                    // GetPqLineAnCh and GetPqLineIndex then treat the line as unmapped.
                    string s = lst[j++];
                    Rec.pql[i].PqPhsAn.Clear();
                    if (Rec.pql[i].PqPhsAn.AddCommaText(s, -1) != 6)
                    {
                       Rec.pql[i].PqPhsAn.Clear();
                    }
                }
                else goto L1;

                // Only "1" sets IsLL and IsGen; any other value gives false.
                if (lst.Count > j)
                    Rec.pql[i].IsLL = (lst[j++] == "1");
                else goto L1;

                if (lst.Count > j)
                    Rec.pql[i].IsGen = (lst[j++] == "1");
                else goto L1;

                if (lst.Count > j)
                    Rec.pql[i].LineVDin = double.Parse(lst[j++]);
                else goto L1;
            L1:;
            }
            return false;
        }

        public bool WriteRec(string fname = "")
        {
            List<string> flist = new List<string>();

            // A channel counts as SER unless its flag is 'D' and as DFR unless its flag is 'S', so
            // any other flag counts toward both. For example, 16 SER channels with 0 analog and 0
            // DFR channels gives IsSerOnly true.
            Rec.h.NSerChan = TotalNEvSER();
            Rec.h.IsSerOnly = (Rec.h.NSerChan > 0) && (Rec.h.nAnCh <= 0) && !(TotalNEvDFR() > 0);

            // Same section order as ReadRec. Each writer appends its lines to flist and returns
            // false, so every section is built before anything is saved.
            if (!WriteHeader(flist) && !WriteChassisCfg(flist) && !WriteAnChRec(flist) && !WriteTrChRec(flist) && !WriteEvChRec(flist) && !WriteTwChRec(flist) && !WriteSvRec(flist) && !WritePqLineGroup(flist))
            {
                if (Note != "")
                    flist.SetValues("Note", Note);

                // With no name given the file goes back to the path last set by Init or ReadRec.
                if (fname == "")
                    fname = FullFileName;

                // SaveListToFileNBackups returns true on failure; its message is copied into Err,
                // and true is returned to the caller.
                if (Share.SaveListToFileNBackups(flist, fname))
                    return ErrMsg(Share.Err);
                else
                    return false;
            }
            else
                return true;
        }

        private bool WriteHeader(List<string> flist)
        {
            // The field order must match ReadHeader position for position. Floats go out with six
            // decimals, booleans as 1 or 0, and the station name is quoted so commas inside it
            // survive.
            List<string> lst = new List<string>();

            lst.Add(Rec.h.version.ToString());
            lst.Add(Rec.h.station.Quoted());
            lst.Add(Rec.h.IsLineFreq50Hz ? "1" : "0");

            lst.Add(Rec.h.NChassis.ToString());
            lst.Add(Rec.h.nAnCh.ToString());
            lst.Add(Rec.h.nEvCh.ToString());
            lst.Add(Rec.h.nTrCh.ToString());
            lst.Add(Rec.h.UseExtShunt ? "1" : "0");
            lst.Add(Rec.h.OverwriteOldRec ? "1" : "0");
            lst.Add(Rec.h.NSerChan.ToString());
            lst.Add(Rec.h.IsSerOnly ? "1" : "0");
            lst.Add(Rec.h.SerNEvStop.ToString());
            lst.Add(Rec.h.SerNMinStop.ToString());
            lst.Add(Rec.h.SerNMinRestore.ToString());
            lst.Add(string.Format("{0:F6}", Rec.h.EvDebounce));
            lst.Add(Rec.h.prefault.ToString());
            lst.Add(Rec.h.postfault.ToString());
            lst.Add(Rec.h.fault_limit.ToString());
            lst.Add(Rec.h.SampRate.ToString());
            lst.Add(Rec.h.ExtdPrefault.ToString());
            lst.Add(Rec.h.ExtdPostfault.ToString());
            lst.Add(Rec.h.ExtdFaultLimit.ToString());
            lst.Add(Rec.h.ExtdSampRate.ToString());
            lst.Add(Rec.h.ExtdRmsCyPerPt.ToString());
            lst.Add(Rec.h.ContRecCyclePerPt.ToString());
            lst.Add(Rec.h.ContRecDays.ToString());
            lst.Add(Rec.h.ContOsclgrDays.ToString());
            lst.Add(Rec.h.TrNEvStop.ToString());
            lst.Add(Rec.h.TrNMinStop.ToString());
            lst.Add(Rec.h.TrNMinRestore.ToString());
            lst.Add(Rec.h.IsTrStopForDisturbOnly ? "1" : "0");
            lst.Add(Rec.h.ContTOscDays.ToString());
            lst.Add(Rec.h.LimitNFaultTo.ToString());
            lst.Add(Rec.h.MasterDspi.ToString());
            lst.Add(Rec.h.IsExtdRmsPhs ? "1" : "0");
            lst.Add(Rec.h.EvNoMiss ? "1" : "0");
            lst.Add(Rec.h.IsContPQData ? "1" : "0");
            lst.Add(Rec.h.IsCBA ? "1" : "0");
            lst.Add(Rec.h.IsKm ? "1" : "0");
            lst.Add(Rec.h.AddTRateToExt ? "1" : "0");
            lst.Add(Rec.h.Daily3sPQDays.ToString());
            lst.Add(Rec.h.Daily10mPQDays.ToString());
            lst.Add(Rec.h.Weekly2hPQDays.ToString());
            lst.Add(Rec.h.DailyPstPQDays.ToString());
            lst.Add(Rec.h.WeeklyPltPQDays.ToString());
            lst.Add(Rec.h.HarVShortPQDays.ToString());
            lst.Add(Rec.h.HarShortPQDays.ToString());
            lst.Add(Rec.h.PqdifDays.ToString());
            if (Rec.h.AutoPQDIF) lst.Add("1"); else lst.Add("0");
            if (Rec.h.IsDoPqHar) lst.Add("1"); else lst.Add("0");
            lst.Add(Rec.h.nPqLines.ToString());
            lst.Add(Rec.h.PQFlagDays.ToString());
            lst.Add(Rec.h.PQWeeklyFlagDays.ToString());
            lst.Add(Rec.h.PowerRoCPrefaultSec.ToString());
            lst.Add(Rec.h.PowerRoCPostfaultSec.ToString());

            // Adding "Key=" plus the comma text makes a line that ReadRec finds again under the
            // same key.
            flist.Add("Header=" + lst.ToCommaText());
            lst.Clear();

            lst.Add(Rec.s.IPPort.ToString());
            lst.Add(Rec.s.TimeSyncWith.ToString());
            // The alarm sets go out in the compact encoded form. The two old-style extra flags
            // that ReadHeader accepts are not written, so later fields keep their new-style
            // positions.
            lst.Add(EncodeAlarmsToStore());
            lst.Add(Rec.s.FaultLedOnInSec.ToString());
            lst.Add(Rec.s.DiskAlarmMBytes.ToString());
            lst.Add(Rec.s.Dnp3AsSlave ? "1" : "0");
            lst.Add(Rec.s.Dnp3AsMaster ? "1" : "0");
            lst.Add(Rec.s.ReportAlarmAsSer ? "1" : "0");
            lst.Add(Rec.s.DspTempLimit.ToString());
            lst.Add(Rec.s.Pmu ? "1" : "0");
            lst.Add(Rec.s.SyncLossDelayInMin.ToString());
            lst.Add(Rec.s.NHrDiffToGPS.ToString());
            lst.Add(Rec.s.NHardDrive.ToString());
            lst.Add(Rec.s.TwIPPort.ToString());
            lst.Add(Rec.s.AutoDST ? "1" : "0");
            Share.AutoDST = Rec.s.AutoDST;
            lst.Add(Rec.s.GooseCap ? "1" : "0");

            flist.Add("RmSetup=" + lst.ToCommaText());
            return false;
        }

        private bool WriteChassisCfg(List<string> flist)
        {
            // Every writer checks for a null array first and then writes nothing for that section.
            if (Rec.c == null)
                return false;

            List<string> lst = new List<string>();

            // Each chassis gets seven fields; a DSP chassis always writes 0 streams, so stream
            // lists are kept only for GPU chassis on the next read.
            for (int i = 0; i < Rec.h.NChassis; i++)
            {
                lst.Clear();
                lst.Add(new string(Rec.c[i].iSlots));
                lst.Add(Rec.c[i].IPAddr);
                if (Rec.c[i].Ext_1PPS) lst.Add("1"); else lst.Add("0");
                if (Rec.c[i].Ignore) lst.Add("1"); else lst.Add("0");
                if (Rec.c[i].IsGPU) lst.Add("GPU"); else lst.Add("DSP");
                if (Rec.c[i].IsGPU) lst.Add(Rec.c[i].Sv.Count.ToString()); else lst.Add("0");
                if (Rec.c[i].DoPq) lst.Add("1"); else lst.Add("0"); ;

                flist.Add(string.Format("C{0}={1}", i + 1, lst.ToCommaText()));
            }

            // The channel writers that follow loop over these counts, which are taken from the
            // slot letters at this moment.
            Rec.h.nAnCh = NAnCh();
            Rec.h.nTrCh = NTrCh();
            Rec.h.nEvCh = NEvCh();
            Rec.h.nTwCh = NTwCh();

            return false;
        }

        private bool WriteAnChRec(List<string> flist)
        {
            // Lines mirror ReadAnChRec field for field, with six-decimal floats.
            if (Rec.a == null)
                return false;

            List<string> lst = new List<string>();
            int i, j;

            for (i = 0; i < Rec.h.nAnCh; i++)
            {
                lst.Clear();
                lst.Add(Rec.a[i].adesc.Quoted());
                lst.Add(Rec.a[i].vcflag.ToString());
                lst.Add(string.Format("{0:F6}", Rec.a[i].ctpt_ratio));
                lst.Add(string.Format("{0:F6}", Rec.a[i].full_scale));
                lst.Add(string.Format("{0:F6}", Rec.a[i].ExtShunt_mOhm));
                lst.Add(Rec.a[i].phase);

                // Puts the second-loop flag back into bit 0x1000 of the first index: 5 with
                // a2ndLoop gives 4101. A negative index is written unchanged.
                j = Rec.a[i].ach_i[0];
                if (j >= 0 && Rec.a[i].a2ndLoop)
                    j |= 0x1000;

                lst.Add(j.ToString());
                lst.Add(Rec.a[i].ach_i[1].ToString());
                lst.Add(Rec.a[i].ach_i[2].ToString());
                lst.Add(string.Format("{0:F6}", Rec.a[i].afs));
                if (Rec.a[i].doPst) lst.Add("1"); else lst.Add("0");
                if (Rec.a[i].doPqFlag) lst.Add("1"); else lst.Add("0");
                lst.Add(string.Format("{0}", Rec.a[i].pqVCh));
                lst.Add(string.Format("{0:F6}", Rec.a[i].pqVDin));
                lst.Add(string.Format("{0:F6}", Rec.a[i].pqFlagHys));
                lst.Add(string.Format("{0:F6}", Rec.a[i].pqVSwell));
                lst.Add(string.Format("{0:F6}", Rec.a[i].pqVDip));
                lst.Add(string.Format("{0:F6}", Rec.a[i].pqVInt));
                lst.Add(string.Format("{0:F6}", Rec.a[i].I_Load));
                lst.Add(string.Format("{0:F6}", Rec.a[i].I_SC));

                flist.Add(string.Format("A{0}={1}", i + 1, lst.ToCommaText()));
            }
            return false;
        }

        private bool WriteTrChRec(List<string> flist)
        {
            // Writes all 23 fields, including the five further analog indexes that ReadTrChRec
            // would otherwise fill by counting on from the first.
            if (Rec.t == null)
                return false;

            List<string> lst = new List<string>();

            for (int i = 0; i < Rec.h.nTrCh; i++)
            {
                lst.Clear();
                lst.Add(Rec.t[i].tdesc.Quoted());
                lst.Add(Rec.t[i].ach_i[0].ToString());
                lst.Add(Rec.t[i].trigType.ToString());
                lst.Add(Rec.t[i].trigStart.ToString());
                lst.Add(string.Format("{0:F6}", Rec.t[i].trigDur));
                lst.Add(string.Format("{0:F6}", Rec.t[i].tripIfOver));
                lst.Add(string.Format("{0:F6}", Rec.t[i].tripIfUnder));
                lst.Add(string.Format("{0:F6}", Rec.t[i].tripIfRocOver));
                lst.Add(string.Format("{0:F6}", Rec.t[i].Hysteresis));
                lst.Add(Rec.t[i].Priority.ToString());
                lst.Add(string.Format("{0:F6}", Rec.t[i].FreqT[0]));
                lst.Add(string.Format("{0:F6}", Rec.t[i].FreqT[1]));
                lst.Add(string.Format("{0:F6}", Rec.t[i].FreqT[2]));
                lst.Add(Rec.t[i].Disturb.ToString());
                lst.Add(string.Format("{0:F6}", Rec.t[i].MinRms));
                lst.Add(Rec.t[i].ach_i[1].ToString());
                lst.Add(Rec.t[i].ach_i[2].ToString());
                lst.Add(Rec.t[i].ach_i[3].ToString());
                lst.Add(Rec.t[i].ach_i[4].ToString());
                lst.Add(Rec.t[i].ach_i[5].ToString());
                lst.Add(string.Format("{0:F6}", Rec.t[i].VDinRms));
                lst.Add(string.Format("{0:F6}", Rec.t[i].VSwellRms));
                lst.Add(string.Format("{0:F6}", Rec.t[i].VDipRms));

                flist.Add(string.Format("T{0}={1}", i + 1, lst.ToCommaText()));
            }
            return false;
        }

        private bool WriteEvChRec(List<string> flist)
        {
            if (Rec.e == null)
                return false;

            List<string> lst = new List<string>();

            for (int i = 0; i < Rec.h.nEvCh; i++)
            {
                lst.Clear();
                // The two descriptions are joined back into the single first field that
                // ReadEvChRec splits.
                lst.Add(Rec.e[i].Combine_e_and_ae_desc().Quoted());
                lst.Add(Rec.e[i].nonc.ToString());
                lst.Add(Rec.e[i].estart.ToString());
                lst.Add(Rec.e[i].DfrSer.ToString());
                lst.Add(Rec.e[i].SerStop.ToString());
                lst.Add(Rec.e[i].CrossTrIP);

                flist.Add(string.Format("E{0}={1}", i + 1, lst.ToCommaText()));
            }
            return false;
        }

        private bool WriteTwChRec(List<string> flist)
        {
            // Floats here use the default ToString rather than six decimals, and cf is written
            // with 15 decimals.
            if (Rec.tw == null)
                return false;

            List<string> lst = new List<string>();

            for (int i = 0; i < Rec.h.nTwCh; i++)
            {
                lst.Clear();
                lst.Add(Rec.tw[i].twdesc.Quoted());
                lst.Add(Rec.tw[i].line_i.ToString());
                lst.Add(Rec.tw[i].line_miles.ToString());
                lst.Add(Rec.tw[i].ct.ToString());
                lst.Add(Rec.tw[i].ExtShunt_mOhm.ToString());
                lst.Add(Rec.tw[i].cf.ToString("F15"));
                lst.Add(Rec.tw[i].BoardIP);
                lst.Add(Rec.tw[i].OtherEndTwIP);
                lst.Add(Rec.tw[i].tripIfOver.ToString());
                lst.Add(Rec.tw[i].Ignore ? "1" : "0");
                lst.Add(Rec.tw[i].tcal_us.ToString());

                flist.Add(string.Format("Tw{0}={1}", i + 1, lst.ToCommaText()));
            }
            return false;
        }

        private bool WriteSvRec(List<string> flist)
        {
            // Keys come from CnSn, as in ReadSvRec; the SV ID and MAC address are quoted.
            if (Rec.c == null)
                return false;

            List<string> lst = new List<string>();

            for (int i = 0; i < Rec.h.NChassis; i++)
            {
                for (int j = 0; j < Rec.c[i].Sv.Count; j++)
                {
                    lst.Clear();
                    lst.Add(Rec.c[i].Sv[j].SvId.Quoted());
                    lst.Add(Rec.c[i].Sv[j].Mac.Quoted());
                    lst.Add(Rec.c[i].Sv[j].Format.ToString());
                    lst.Add(Rec.c[i].Sv[j].NAn.ToString());
                    lst.Add(Rec.c[i].Sv[j].ValType.ToString());
                    lst.Add(Rec.c[i].Sv[j].CellWidth.ToString());
                    lst.Add(Rec.c[i].Sv[j].Primary.ToString());
                    lst.Add(Rec.c[i].Sv[j].Sf);

                    flist.Add(CnSn(i, j) + "=" + lst.ToCommaText());
                }
            }
            return false;
        }

        private bool WritePqLineGroup(List<string> flist)
        {
            // Rec.pql must exist whenever nPqLines is above 0. The phase list is nested and quoted
            // so that its own commas survive, and LineVDin is written with three decimals.
            List<string> lst = new List<string>();

            for (int i = 0; i < Rec.h.nPqLines; i++)
            {
                lst.Clear();
                lst.Add(Rec.pql[i].LineName.Quoted());
                lst.Add(Rec.pql[i].PqPhsAn.CommaText().Quoted());
                if (Rec.pql[i].IsLL) lst.Add("1"); else lst.Add("0");
                if (Rec.pql[i].IsGen) lst.Add("1"); else lst.Add("0");
                lst.Add(string.Format("{0:F3}", Rec.pql[i].LineVDin));

                flist.Add(string.Format("L{0}={1}", i + 1, lst.ToCommaText()));
            }
            return false;
        }

        // the most compact 'encoding' of AlarmNum for RmSetup of PAR File possible
        private void Assign_Rec_s_AlarmNum(string ctxt)
        {
            // Decodes in two levels: the outer text gives up to 18 sets, and each set is decoded
            // again into a comma list of integers, with an empty set becoming {0}. Sets past the
            // stored ones are also {0}: 3 stored sets leave sets 3..17 at {0}. Entries past the
            // 18th are ignored.
            List<string> ctxtSets = new List<string>();
            ctxtSets.CommaText(Share.DecodeCommaText(ctxt));

            int i = 0;
            for (; i<ctxtSets.Count && i<18; i++)
            {
                Rec.s.AlarmNum[i].Clear();
                string ctxtValues = Share.Decode2ndCommaText(ctxtSets[i]);
                if (ctxtValues.Length != 0)
                    Rec.s.AlarmNum[i].CommaText(ctxtValues, -1);
                else
                    Rec.s.AlarmNum[i].Add(0);
            }

            // Whatever sets the loop above did not reach are filled here; i continues from where
            // it stopped.
            for (; i<18; i++)
            {
                Rec.s.AlarmNum[i].Clear();
                Rec.s.AlarmNum[i].Add(0);
            }
        }

        private void RmSetup_default()
        {
            // Defaults for a missing or short RmSetup line. The method also resets Share.AutoDST
            // and the alarm sets, so calling it has effects beyond Rec.s.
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

        public void SetDefaultAlarmNum()
        {
            // Replaces all 18 sets with new lists: sets 0..7 hold 1..8, and sets 8..17 hold 0.
            // Rec.s.AlarmNum must already have room for 18 entries.
            int i = 0;

            for (; i < 18; i++)
                Rec.s.AlarmNum[i] = new List<int>();

            for (i = 0; i < 8; i++)
                Rec.s.AlarmNum[i].Add(i + 1);
            for (; i < 18; i++)
                Rec.s.AlarmNum[i].Add(0);

            // DspAlarm is re-initialized from the new default sets.
            DspAlarm.Initialize(Rec.s.AlarmNum);
        }

        public void InitChassis()
        {
            // Clamps the chassis count to 1..40: 0 becomes 1 and 55 becomes 40. Every previous
            // chassis entry is discarded and rebuilt with defaults.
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

        private void chassis_default(int start, int end)
        {
            byte[] a = { 192, 168, 203, 0 };

            // When filling from a later start index, numbering continues after the previous
            // chassis' address.
            if (Rec.h.NChassis > 0 && start > 0)
                a = Share.ReadIP(Rec.c[start - 1].IPAddr);

            for (int i = start; i <= end; i++)
            {
                Rec.c[i] = new SChassisRec();
                // Ten 'X' slots count as no board in every board-counting method, so a default
                // chassis contributes no channels.
                Rec.c[i].iSlots = "XXXXXXXXXX".ToCharArray();
                ++a[3];
                Rec.c[i].IPAddr = string.Join(".", a);
                Rec.c[i].Ext_1PPS = false;
                Rec.c[i].Ignore = false;
                Rec.c[i].IsGPU = false; // v3.4.0
                Rec.c[i].DoPq = false; // v3.4.0
                Rec.c[i].Sv.Clear();
            }
        }

        public void InitAnCh(short nch = -1)
        {
            // A negative nch (the default) derives the count from the slot letters; any explicit
            // count is used as given. A count below 1 leaves Rec.a null.
            Rec.h.nAnCh = (nch < 0) ? (short)NAnCh() : nch;
            if (Rec.a != null)
            {
                Rec.a = null;
            }

            if (Rec.h.nAnCh < 1)
                return;

            Rec.a = new SAnalogRec[Rec.h.nAnCh];
            achan_default(0, Rec.h.nAnCh - 1);
        }

        private void achan_default(int start, int end)
        {
            // Defaults for channels start..end inclusive: unassigned indexes of -1, and Pst on.
            int k;

            for (int i = start; i <= end; i++)
            {
                Rec.a[i] = new SAnalogRec();
                for (k = 0; k < 3; k++)
                    Rec.a[i].ach_i[k] = -1;
                Rec.a[i].doPst = true; // only used if doPqFlag

                commonACh_default(i);
            }
        }

        private void achan_default2(int start, int end)
        {
            // Same as achan_default except that doPst starts off.
            int k;

            for (int i = start; i <= end; i++)
            {
                Rec.a[i] = new SAnalogRec();
                for (k = 0; k < 3; k++)
                    Rec.a[i].ach_i[k] = -1;
                Rec.a[i].doPst = false; // only used if doPqFlag

                commonACh_default(i);
            }
        }

        private void commonACh_default(int i)
        {
            // Shared defaults: index i=4 gets the description "Analog Channel 05", voltage type,
            // ratio 1 and full scale 200.
            Rec.a[i].a2ndLoop = false;
            Rec.a[i].ExtShunt_mOhm = 0;
            Rec.a[i].full_scale = 200;
            Rec.a[i].adesc = string.Format("Analog Channel {0:D2}", i + 1);
            Rec.a[i].ctpt_ratio = 1;
            Rec.a[i].vcflag = 'v';
            Rec.a[i].phase = "?";
            Rec.a[i].afs = 0;
            Rec.a[i].doPqFlag = false; // only used if doPqFlag
            Rec.a[i].pqVCh = -1;       // only used if doPqFlag
            Rec.a[i].pqVDin = 120;     // only used if doPqFlag
            Rec.a[i].pqFlagHys = 0.02f; // only used if doPqFlag
            Rec.a[i].pqVSwell = 1.1f;  // only used if doPqFlag
            Rec.a[i].pqVDip = 0.9f;    // only used if doPqFlag
            Rec.a[i].pqVInt = 0.05f;   // only used if doPqFlag
            Rec.a[i].I_Load = 1f;
            Rec.a[i].I_SC = 1f;
        }

        public void InitTrCh(short nch = -1)
        {
            // Same rules as InitAnCh: derived from the slots when nch is negative, and null when
            // the count is below 1.
            Rec.h.nTrCh = (nch < 0) ? (short)NTrCh() : nch;
            if (Rec.t != null)
            {
                Rec.t = null;
            }

            if (Rec.h.nTrCh < 1)
                return;

            Rec.t = new STrigRec[Rec.h.nTrCh];
            tchan_default(0, Rec.h.nTrCh - 1);
        }

        private void tchan_default(int start, int end)
        {
            // Each trigger starts on six consecutive analog indexes beginning at its own index, so
            // trigger 4 uses 4..9. These can run past the analog count until a T line replaces
            // them.
            for (int i = start; i <= end; i++)
            {
                Rec.t[i] = new STrigRec();
                Rec.t[i].tripIfOver = 125;

                for (int j = 0; j < 6; j++)
                    Rec.t[i].ach_i[j] = (short)(i + j);

                Rec.t[i].tripIfRocOver = 0;
                Rec.t[i].trigDur = 0;
                Rec.t[i].trigType = 0;
                Rec.t[i].Hysteresis = 0.01f;
                Rec.t[i].trigStart = 0;
                Rec.t[i].tripIfUnder = 110;
                Rec.t[i].tdesc = string.Format("(A{0})Analog Channel {1:D2}", i + 1, i + 1);
                Rec.t[i].Priority = 0;
                Rec.t[i].Disturb = 0;
                Rec.t[i].FreqT[0] = 9.5f; Rec.t[i].FreqT[1] = 5.0f; Rec.t[i].FreqT[2] = 1.0f;
                Rec.t[i].MinRms = 0;
                Rec.t[i].VDinRms = 120;     // only used if doPqFlag
                Rec.t[i].VSwellRms = 132;   // only used if doPqFlag
                Rec.t[i].VDipRms = 108;     // only used if doPqFlag
                Rec.t[i].TrRestore = false;
                Rec.t[i].TrNEv = 0;
                Rec.t[i].TrNMinPassed = 0;
                Rec.t[i].TrNMinStop = -1;
            }
        }
        
        public void InitEvCh(short nch = -1)
        {
            // Same rules as InitAnCh; each event record fills its own defaults.
            Rec.h.nEvCh = (nch < 0) ? (short)NEvCh() : nch;
            if (Rec.e != null)
            {
                Rec.e = null;
            }

            if (Rec.h.nEvCh < 1)
                return;

            Rec.e = new CEventRec[Rec.h.nEvCh];
            echan_default(0, Rec.h.nEvCh - 1);
        }

        private void echan_default(int start, int end)
        {
            for (int i = start; i <= end; i++)
            {
                Rec.e[i] = new CEventRec();
                Rec.e[i].SetDefault();
            }
        }

        public void InitTwCh(short nch = -1)
        {
            // Same rules as InitAnCh, with twchan_default filling the defaults.
            Rec.h.nTwCh = (nch < 0) ? (short)NTwCh() : nch;
            if (Rec.tw != null)
            {
                Rec.tw = null;
            }

            if (Rec.h.nTwCh < 1)
                return;

            Rec.tw = new CTwaveRec[Rec.h.nTwCh];
            twchan_default(0, Rec.h.nTwCh - 1);
        }

        public void InitPqLine(short nline = -1)
        {
            // A negative nline keeps the current nPqLines, which is how ReadChassisCfg uses the
            // header's value; a count below 1 leaves Rec.pql null.
            if (nline >= 0)
                Rec.h.nPqLines = nline;

            if (Rec.pql != null)
            {
                Rec.pql = null;
            }

            if (Rec.h.nPqLines < 1)
                return;

            Rec.pql = new CPqLineGroup[Rec.h.nPqLines];
            pqLine_default(0, Rec.h.nPqLines - 1);
        }

        private void twchan_default(int start, int end)
        {
            byte[] a = { 192, 168, 203, 50 };

            if (Rec.h.nTwCh > 0 && start > 0 && Rec.tw[start - 1] != null)
                a = Share.ReadIP(Rec.tw[start - 1].BoardIP);

            for (int i = start; i <= end; i++)
            {
                Rec.tw[i] = new CTwaveRec();
                Rec.tw[i].twdesc = string.Format("TW Channel {0:D2}", i + 1);
                Rec.tw[i].line_i = 0;
                Rec.tw[i].line_miles = 1;
                Rec.tw[i].ct = 1;
                Rec.tw[i].ExtShunt_mOhm = 50;
                Rec.tw[i].cf = 0.9620000123977661;
                Rec.tw[i].tcal_us = 0.0f;
                ++a[3];
                Rec.tw[i].BoardIP = Share.PrintIP(a);
                Rec.tw[i].OtherEndTwIP = "";
                Rec.tw[i].tripIfOver = 1.4f;
                Rec.tw[i].Ignore = false;
            }
        }

        public bool WriteRnCnGpu()
        {
            // For each chassis with SV streams, writes a separate R<RecID>C<chassis>.gpu file. It
            // lists NSv and a line naming the columns, then one SVn entry per stream that adds the
            // CT/PT and full-scale values of the analog channels mapped to that stream.
            if (Rec.c == null)
                return false;

            List<string> string_list1 = new List<string>();
            List<string> string_list2 = new List<string>();

            for (int i = 0; i < Rec.h.NChassis; i++)
            {
                // Chassis with no streams get no file.
                if (Rec.c[i].Sv.Count <= 0)
                    continue;

                string_list2.Clear();
                string_list2.Add("NSv=" + Rec.c[i].Sv.Count.ToString());
                string_list2.Add("SV#=SVID,MAC,Format,NAn,ValType,CellWidth,Primary,Sf,CtPt,AbsFs");

                for (int j = 0; j < Rec.c[i].Sv.Count; j++)
                {
                    string_list1.Clear();
                    string_list1.Add(Rec.c[i].Sv[j].SvId);
                    string_list1.Add(Rec.c[i].Sv[j].Mac);
                    string_list1.Add(Rec.c[i].Sv[j].Format.ToString());
                    string_list1.Add(Rec.c[i].Sv[j].NAn.ToString());
                    string_list1.Add(Rec.c[i].Sv[j].ValType.ToString());
                    string_list1.Add(Rec.c[i].Sv[j].CellWidth.ToString());
                    string_list1.Add(Rec.c[i].Sv[j].Primary.ToString());
                    string_list1.Add(Rec.c[i].Sv[j].Sf);
                    string_list1.Add(SvCtPt(i, j));
                    string_list1.Add(SvAbsFs(i, j));
                    // Keys are 1-based: the first stream is SV1.
                    string_list2.SetValues("SV" + (j + 1).ToString(), string_list1.ToCommaText());
                }
                // The result of the save is not checked; the method returns false whatever
                // happens. For RecID 5 and the second chassis the name is R05C02.gpu.
                Share.SaveListToFileNBackups(string_list2, string.Format("{0}\\R{1:D2}C{2:D2}.gpu", Dir, RecID, i + 1));
            }
            return false;
        }

        public void SanitizeChassisDoPqFlag()
        {
            // DoPq is turned off for chassis whose slot letters give no analog channels, for
            // example a chassis holding only 'E' boards.
            for (int i = 0; i < Rec.h.NChassis; i++)
            {
                if (NAnAtDSP(i) == 0)
                    Rec.c[i].DoPq = false;
            }
        }

        public int NBrd(char c)
        {
            // Sums the number of slots holding board letter c across all chassis.
            int i, n = 0;
            for (i = 0; i < Rec.h.NChassis; i++)
                n += NBrdAtDSP(c, i);

            return n;
        }

        public int NBrdAtDSP(char c, int dsp_id)
        {
            // Counts letter c among the chassis' 10 slots. A missing chassis array, an index
            // outside 0..NChassis-1, or NChassis outside 1..40 gives 0.
            if (Rec.c == null)
                return 0;

            int i, n = 0;
            if (dsp_id < Rec.h.NChassis && Rec.h.NChassis <= 40 && dsp_id >= 0 && Rec.h.NChassis >= 1)
            {
                for (i = 0; i < 10; i++)
                    if (Rec.c[dsp_id].iSlots[i] == c)
                        ++n;

                return n;
            }
            else
                return 0;
        }

        public int NBrdAtDSP(int dsp_i)
        {
            // Board total for one chassis: analog boards plus 'E' and 'T' boards.
            return NAnBrdAtDSP(dsp_i) + NBrdAtDSP('E', dsp_i) + NBrdAtDSP('T', dsp_i);
        }

        public int NAnBrdAtDSP(int ci)
        {
            // Letter '0' counts as an analog board here even though it adds no analog channels in
            // NAnAtDSP.
            return NBrdAtDSP('A', ci) + NBrdAtDSP('V', ci) + NBrdAtDSP('W', ci)
                + NBrdAtDSP('2', ci) + NBrdAtDSP('1', ci) + NBrdAtDSP('0', ci);
        }

        public bool IsAnBrd(char c)
        {
            // Same six letters as NAnAtDSP uses for analog boards.
            return (c == 'A' || c == 'V' || c == 'W' || c == '2' || c == '1' || c == '0');
        }

        public int NAnBrd()
        {
            return NBrd('A') + NBrd('V') + NBrd('W') + NBrd('2') + NBrd('1') + NBrd('0');
        }

        public int NEvBrd()
        {
            return NBrd('E');
        }

        public int NTwBrd()
        {
            // 'W' boards are counted both here and as analog boards with three channels each.
            return NBrd('T') + NBrd('W');
        }

        public int NAnCh()
        {
            // Analog channels per board letter: A, V and W give 3, '2' gives 2, '1' gives 1 and
            // '0' gives none. Slots "AAVE2XXXXX" give 3+3+3+2 = 11.
            return NBrd('A') * 3 + NBrd('V') * 3 + NBrd('W') * 3
                + NBrd('2') * 2 + NBrd('1');
        }

        public int NEvCh()
        {
            // Eight event channels per 'E' board.
            return NEvBrd() * 8;
        }

        public int NTwCh()
        {
            // One TW channel per 'T' or 'W' board.
            return NTwBrd();
        }

        public int NTrCh()
        {
            int i;
            int k = 0;
            // Adds 30 triggers for each chassis that has any analog channel.
            for (i = 0; i < Rec.h.NChassis; i++)
                k += NTrAtDSP(i);
            return k;
        }

        public int NSvRec()
        {
            // Total stream count over all chassis, as sized by the chassis lines.
            if (Rec.c == null)
                return 0;

            int k = 0;
            for (int i = 0; i < Rec.h.NChassis; i++)
                k += Rec.c[i].Sv.Count;

            return k;
        }

        public int NSvAnCh()
        {
            if (Rec.c == null)
                return 0;

            int k = 0;
            // Sums the analog count each chassis' stream list reports.
            for (int i = 0; i < Rec.h.NChassis; i++)
                k += Rec.c[i].Sv.NAn();

            return k;
        }

        public string CnSn(int ci, int si)
        {
            // Builds the 1-based key for chassis ci and stream si: (1,0) gives C2S1.
            return ("C" + (ci+1).ToString() + "S" + (si+1).ToString());
        }

        public int NAnAtDSP(int id)
        {
            // Same weights as NAnCh, restricted to one chassis.
            return NBrdAtDSP('A', id)*3 + NBrdAtDSP('V', id)*3 + NBrdAtDSP('W', id)*3
                    + NBrdAtDSP('2', id)* 2 + NBrdAtDSP('1', id);
        }

        public int NSvAnAtGPU(int gpu_id)
        {
            // Counts only the leading run of 'A' slots, 3 channels each, stopping at the first
            // other letter: "AAXA......" gives 6.
            if (Rec.c == null)
                return 0;

            int n = 0;
            for (int i = 0; i < 10; i++)
            {
                if (Rec.c[gpu_id].iSlots[i] == 'A')
                    n += 3;
                else
                    return n;
            }
            return n;
        }

        public int NAnAtSlot(char c)
        {
            // Per-slot channel count with the same weights as NAnAtDSP.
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

        public int NTrAtDSP(int dsp_id)
        {
            // A chassis with at least one analog channel gets a fixed 5*6 = 30 triggers; otherwise
            // it gets none.
            return NAnAtDSP(dsp_id) != 0 ? 5 * 6 : 0;
        }

        public int NEvAtDSP(int dsp_id)
        {
            // Eight event channels per 'E' slot on this chassis.
            int n = NBrdAtDSP('E', dsp_id);

            return n * 8;
        }

        public int NDfrSerNot(char c)
        {
            // Counts event channels whose DfrSer flag differs from c; no event array gives 0.
            if (Rec.e == null)
                return 0;
            int i = 0;
            int k = 0;

            for (int j = Rec.h.nEvCh; i < j; ++i)
            {
                if (Rec.e[i].DfrSer != c)
                    ++k;
            }
            return k;
        }

        public int TotalNEvDFR()
        {
            // Every event channel not marked 'S' counts as DFR.
            return NDfrSerNot('S');
        }

        public int TotalNEvSER()
        {
            // Every event channel not marked 'D' counts as SER.
            return NDfrSerNot('D');
        }

        // ai = analog channel index
        public int Begin_ai_atDsp(int dsp_i)
        {
            // First analog index on chassis dsp_i, the running total of analog channels on earlier
            // chassis. With counts 11 and 6, chassis 2 starts at 17.
            int i;
            int k = 0;
            for (i = 0; i < dsp_i; i++)
                k += NAnAtDSP(i);
            return k;
        }

        // check # of pq flags defined
        public int NPqFlag()
        {
            // Analog channels sit in Rec.a chassis by chassis in slot order, so j walks them in
            // step with the chassis loop. Only channels on chassis with DoPq that also have
            // doPqFlag are counted. With chassis counts 11 and 6 and only chassis 1 set to DoPq,
            // channels 11..16 are checked.
            int i, j, k, m;
            int n_an = Rec.h.nAnCh;
            if (n_an <= 0)
                return 0;

            int n_flag = 0, n_dsp = Rec.h.NChassis;
            int[] nan_at_dsp = new int[n_dsp];

            // # of Analog channels at each DSP board
            for (i = 0, k = 0; i < n_dsp; i++)
            {
                nan_at_dsp[i] = NAnAtDSP(i);
                if (Rec.c[i].DoPq)
                {
                    k += nan_at_dsp[i];
                }
            }

            // dsp board could have 'dopq' false
            //    but corresponding plugged a/d board has doPQflag true
            //    count the # of pq flag to be generated by prp   
            for (i = 0, k = 0, j = 0; i < n_dsp; i++)
            {
                if (!Rec.c[i].DoPq)
                {
                    j += nan_at_dsp[i];
                    continue;
                }

                // this dsp board is do pq
                m = 0;
                for (; m < nan_at_dsp[i]; m++, j++)
                {
                    if (Rec.a[j].doPqFlag)
                        n_flag++;
                }
            }

            return n_flag;
        }

        public int GetPqChInfo(ref List<string> pqChName, ref List<int> pqChAn, ref List<char> pqChType)
        {
            // The three lists are cleared first, so they are empty whenever -1 is returned.
            pqChName.Clear();
            pqChAn.Clear();
            pqChType.Clear();

            int i, j, k, m;

            int n_an = Rec.h.nAnCh;
            if (n_an <= 0)
                return -1;

            int n_flag = 0, n_dsp = Rec.h.NChassis;
            int[] nan_at_dsp = new int[n_dsp];  // number of analog channels at each DSP board

            // k ends up as the total number of analog channels on DoPq chassis; that total sizes
            // the result lists.
            for (i = 0, k = 0; i < n_dsp; i++)
            {
                nan_at_dsp[i] = NAnAtDSP(i);
                if (Rec.c[i].DoPq)
                {
                    k += nan_at_dsp[i];    // # of ACs at dsp boards plugged with a/d that are 'do pq'
                }
            }
            n_flag = k;

            // Returns -1 when there are no analog channels or no DoPq chassis with analog
            // channels; otherwise 0.
            if (n_flag <= 0)
                return -1;
            // pqChAn and pqChType are sized to the total and filled by position k; pqChName is
            // appended to in the same order.
            pqChAn.SetCount(n_flag); // analog channels
            pqChType.SetCount(n_flag);

            for (i = 0, j = 0, k = 0; i < n_dsp; i++)
            {
                // if this board is not pqflag, skip it
                if (!Rec.c[i].DoPq)
                {
                    j += nan_at_dsp[i];
                    continue;
                }

                // this dsp is pqflag
                for (m = 0; m < nan_at_dsp[i]; m++, j++, k++)
                {
                    // Names use 1-based channel numbers with the type text, for example
                    // "A12_v(Vac): Bus A"; the stored value is the 1-based number j+1.
                    pqChName.Add(string.Format("A{0}_{1}: {2}", (j + 1), AnTypeStr(j), Rec.a[j].adesc));
                    pqChAn[k] = j + 1;
                    pqChType[k] = Rec.a[j].vcflag;
                }
            }

            return 0;
        }

        public int GetPqLineAnCh(ref List<ElmeVo.C2int> pqLineAnCh)
        {
            int i, j, k;

            int n_an = Rec.h.nAnCh;
            // A null list is created. Otherwise it is cleared and then sized to one entry per
            // analog channel, indexed by 0-based channel.
            if (pqLineAnCh == null)
                pqLineAnCh = new List<ElmeVo.C2int>();
            else
                pqLineAnCh.Clear();

            if (n_an <= 0)
                return -1;

            pqLineAnCh.SetCount(n_an);
            int n_pqLine = Rec.h.nPqLines;

            // For each PQ line with exactly six phases, marks its analog channels with X = 1-based
            // line number and Y = phase position 0..5. Channel numbers outside 1..nAnCh are
            // skipped, and a channel listed in several lines keeps the last line's values.
            for (i = 0; i < n_pqLine; i++) // for each PQ Generation Line that was configured
            {
                if (Rec.pql[i].PqPhsAn.Count == 6) // for safety ensure PQ Generation Line has 6 phases
                {
                    for (j = 0; j < 6; j++) // for each of the 6 phases set the LINE:PHASE for every mapped ANxx
                    {
                        k = Rec.pql[i].PqPhsAn[j] - 1;
                        if (k >= 0 && k < n_an)
                        {
                            pqLineAnCh[k].X = i + 1;
                            pqLineAnCh[k].Y = j;
                        }
                    }
                }
            }

            return 0;
        }

        public double GetAcBusVolt(int ai, out int li)
        {
            // li is the PQ line holding this 0-based channel, or -1 when none does.
            li = GetPqLineIndex(ai);
            if (li >= 0)
            {
                // A channel on a PQ line takes the line's LineVDin scaled by 1000.
                return Rec.pql[li].LineVDin * 1000; // mVrms
            }
            else if (Rec.a[ai].vcflag == 'v')
            {
                // A voltage channel not on a line uses pqVDin times the ratio times about sqrt(3):
                // pqVDin 120 with ratio 1 gives about 207.85.
                return (double)Rec.a[ai].pqVDin * Rec.a[ai].ctpt_ratio * 1.7320508075;
            }
            else if (Rec.a[ai].vcflag == 'c')  // Reference the V in pq cfg
            {
                // A current channel takes its voltage from the 1-based channel pqVCh, which must
                // be a 'v' channel within range; otherwise the result is -1, and li is then that
                // channel's line or -1.
                int a = Rec.a[ai].pqVCh;        // A channel referenced
                int b = a - 1;
                if (a > 0 && a <= Rec.h.nAnCh && Rec.a[b].vcflag == 'v')
                {
                    li = GetPqLineIndex(b);
                    if (li >= 0)
                    {
                        return Rec.pql[li].LineVDin * 1000; // mVrms
                    }
                    else
                        return (double)Rec.a[b].pqVDin * Rec.a[b].ctpt_ratio * 1.7320508075; // Rec.a[a-1].pqVDin in kV * ct/pt 
                }
                else
                    return -1;
            }
            else
                return -2;
        }

        public int GetPqLineIndex(int ai)
        {
            // Returns the first PQ line with six phases that lists 0-based channel ai; list
            // entries are 1-based, hence the -1. No match gives -1.
            for (int i = 0; i < Rec.h.nPqLines; i++)
            {
                if (Rec.pql[i].PqPhsAn.Count == 6) // for safety ensure PQ Generation Line has 6 phases
                {
                    for (int j = 0; j < 6; j++)
                    {
                        if (ai == Rec.pql[i].PqPhsAn[j] - 1)
                            return i;
                    }
                }
            }

            return -1;
        }

        public int GetNPqTrCh()
        {
            // Sums the 30 triggers of each DoPq chassis that has analog channels.
            int n_tr = 0;
            for (int i = 0; i < Rec.h.NChassis; i++)
            {
                int nch = NTrAtDSP(i);
                if (Rec.c[i].DoPq)
                {
                    n_tr += nch;
                }
            }

            return n_tr;
        }

        public int GetNPqFlickerCh()
        {
            int n_pst = 0;
            int n_an = Rec.h.nAnCh;
            // Counts channels with Pst on whose unit is "V". AnUnit returns "V" for 'v', 'V' and
            // any unlisted type letter.
            for (int i = 0; i < n_an; i++)
            {
                if (AnUnit(i) == "V" && Rec.a[i].doPst)
                {
                    n_pst++;
                }
            }

            return n_pst;
        }

        public int GetTotalNPqHarTrCh()
        {
            int[] l;
            // The per-trigger array is discarded; only the count is returned, with ignored chassis
            // included.
            return GetNPqHarTrCh(true, out l);
        }

        public int GetNPqHarTrCh(bool isForDataRetention, out int[] doPqHar)
        {
            // doPqHar gets one entry per trigger, -1 for triggers not used, or else the analog
            // index to process.
            int n_har = 0;
            doPqHar = new int[Rec.h.nTrCh];
            for (int i = 0; i < doPqHar.Length; i++)
                doPqHar[i] = -1;

            for (int i = 0; i < doPqHar.Length; i++)
            {
                // A trigger is considered only when its chassis has DoPq, and, unless the count is
                // for data retention, only when that chassis is not ignored.
                int j = DspIndexByTrIndex(i);
                if (Rec.c[j].DoPq && (isForDataRetention || !Rec.c[j].Ignore))
                {
                    int p, k;
                    // Trigger types 6 and 7 use their first analog index directly; that channel
                    // must be a 'v' or 'c' type, otherwise a warning is written and the trigger is
                    // skipped.
                    if (Rec.t[i].trigType == 6 || Rec.t[i].trigType == 7)
                    {
                        p = Rec.t[i].ach_i[0];
                        if (!(Rec.a[p].vcflag == 'v' || Rec.a[p].vcflag == 'c'))
                        {
                            Share.WriteLine(string.Format("Warning: PQ Harmonic: T{0}A{1} ({2}", i + 1, p + 1, AnTypeStr(p)) + ") Will not be processed - only v(Vac) or c(Aac) is valid for PQ Harmonic.", false, true);
                            continue;
                        }

                        // ensure dups between triggers handled
                        for (k = i - 1; k >= 0; k--)
                        {
                            if (doPqHar[k] == p)
                                break;
                        }
                    }
                    else if (Rec.t[i].trigType == 24 || Rec.t[i].trigType == 25)
                    {
                        p = Rec.t[i].ach_i[0];
                        // Types 24 and 25 set bit 0x1000 so their entries never equal a plain
                        // index from types 6 and 7. Channel 3 becomes 4099 and is deduplicated
                        // only against other 24/25 triggers on channel 3.
                        p |= 0x1000;
                        // ensure dups between triggers handled
                        for (k = i - 1; k >= 0; k--)
                        {
                            if (doPqHar[k] == p)
                                break;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    // Only the first trigger naming a given index is recorded. Two type-6 triggers
                    // on channel 3 give entries 3 and -1, with a count of 1.
                    if (k < 0) // means not found
                    {
                        doPqHar[i] = p;
                        ++n_har;
                    }
                }
            }

            return n_har;
        }

        public int DspIndexByAnIndex(int an_i)
        {
            // Returns the chassis whose cumulative analog count first exceeds an_i, and the last
            // chassis for any larger index. With counts 11, 6 and 11, index 15 gives chassis 1 and
            // index 40 gives chassis 2.
            int max = Rec.h.NChassis - 1; // last one is allow to return
            int i, j;

            for (i = 0, j = 0; i < max; i++)
            {
                j += NAnAtDSP(i);
                if (j > an_i)
                    break;
            }

            return i;
        }

        public int DspIndexByTrIndex(int tr_i)
        {
            // Same search using 30 triggers per chassis that has analog channels: with three such
            // chassis, trigger 45 falls in chassis 1.
            int max = Rec.h.NChassis - 1; // last one is allow to return
            int i, j;

            for (i = 0, j = 0; i < max; i++)
            {
                j += NTrAtDSP(i);
                if (j > tr_i)
                    break;
            }

            return i;
        }

        public string AnTypeStr(int ai)
        {
            // Type letter to a label showing its unit; any unlisted letter is labelled as AC
            // voltage.
            switch (Rec.a[ai].vcflag)
            {
                case 'V':
                    return "V(Vdc)";
                case 'v':
                    return "v(Vac)";
                case 'c':
                    return "c(Aac)";
                case 'C':
                    return "C(Adc)";
                case 'f':
                    return "f(Hz)";
                case 'w':
                    return "w(MWatt)";
                case 'q':
                    return "q(MVar)";
                case 'r':
                    return "r(rad/s)";
                case 'R':
                    return "R(rpm)";
                case 't':
                    return "t(`F)";
                case 'T':
                    return "T(`C)";
                case 'P':
                    return "P(%)";
                case 'b':
                    return "b(bar)";
                case 'g':
                    return "g(gain)";
                case 'd':
                    return "d(deg)";
                default:
                    return "v(Vac)";
            }
        }

        public string AnUnit(int ai)
        {
            // Type letter to unit text; 'v', 'V' and any unlisted letter give "V", which
            // GetNPqFlickerCh relies on.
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

        public int LoopBackIPPort()
        {
            // One below the main port: the default 4310 gives 4309.
            return Rec.s.IPPort - 1;
        }

        private string EncodeAlarmsToStore()
        {
            // The inverse of Assign_Rec_s_AlarmNum: each of the 18 sets becomes an encoded inner
            // comma list, and the 18 results are encoded once more as one field. All 18 sets must
            // be allocated.
            List<string> alarms = new List<string>(); // for storing 18 comma text sets of alarm numbers
            List<string> alarmNos = new List<string>(); // for storing the list of alarm.nos in each alarms set

            for (int i = 0; i < 18; i++)
            {
                alarmNos.Clear();
                for (int j = 0; j < Rec.s.AlarmNum[i].Count; j++)
                    alarmNos.Add(Rec.s.AlarmNum[i][j].ToString());
                alarms.Add(Share.Encode2ndCommaText(alarmNos.ToCommaText()));
            }

            return Share.EncodeCommaText(alarms.ToCommaText());
        }

        string SvCtPt(int ci, int si)
        {
            // Returns empty text when there are no analog or chassis arrays.
            if (Rec.a == null || Rec.c == null)
                return "";

            // The analog channels of chassis ci run from k0 up to, but not including, k1.
            int k0 = Begin_ai_atDsp(ci);
            int k1 = k0 + NAnAtDSP(ci);
            string sctpt = "";
            int k, p, ni;

            // Earlier streams each take their NAn channels from the start of the range, so stream
            // si begins after them. With the range starting at 11 and streams of 4 and 3 channels,
            // stream 1 takes channels 15..17 and gives "1|1|1" for default ratios. Taking stops at
            // the chassis range end, and an si beyond the stream count gives empty text.
            for (ni=0; ni<Rec.c[ci].Sv.Count; ni++)
            {
                if (ni == si)
                {
                    k = k0;
                    for (p = 0; (p < Rec.c[ci].Sv[ni].NAn) && (k < k1); k++, p++)
                    {
                        sctpt += (((sctpt != "") ? "|" : "") + Rec.a[k].ctpt_ratio);
                    }
                    break;
                }
                else
                {
                    k0 += Rec.c[ci].Sv[ni].NAn;
                }
            }

            return sctpt;
        }

        string SvAbsFs(int ci, int si)
        {
            // Same channel walk as SvCtPt, joining the channels' afs values with "|".
            if (Rec.a == null || Rec.c == null)
                return "";

            int k0 = Begin_ai_atDsp(ci);
            int k1 = k0 + NAnAtDSP(ci);
            string at = "";
            int k, p, ni;

            for (ni=0; ni<Rec.c[ci].Sv.Count; ni++)
            {
                if (ni == si)
                {
                    k=k0;
                    for (p=0; (p<Rec.c[ci].Sv[ni].NAn) && (k<k1); k++, p++)
                    {
                        at += (((at != "") ? "|" : "") + Rec.a[k].afs);
                    }
                    break;
                }
                else
                {
                    k0 += Rec.c[ci].Sv[ni].NAn;
                }
            }

            return at;
        }

        private bool ErrMsg(string mess)
        {
            // Stores the message and returns true, so callers can return its result directly as a
            // failure.
            Err = mess;
            return true;
        }
    }
}
