/*
 * Turns one recorder's power-quality flag CSV files into daily flag files and multi-day summaries.
 * The daily pass (ProcessYesterdayPqFlagFile) works in five steps. It reads the end-of-day section
 * of the previous daily file, seeds per-channel state with ProcessEOD, merges the raw flag and RVC
 * files by time, filters each voltage slot's transitions through a save-state table, and derives
 * line flags from the three phase states before writing. The summary passes read a range of daily
 * files into per-slot and per-line point lists, then write counts and event rows. All stages share
 * this instance's lists and state arrays, so each public pass calls ReleaseBuffers before reading
 * anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolmeTo.Recorder;
using SolmeTo.Shared;
using AppDSP_PC;
using ElvoVo;
using ElmeVo;
using Share = SolmeTo.Shared.Share;

namespace SolmeTo.PowerQuality.Flags
{
    /// <summary>
    /// Holds the channel-to-slot mapping built from the recorder parameters, plus every buffer and
    /// state array the processing passes fill. One instance is reused across passes.
    /// </summary>
    public class PqFlag
    {
        /// <summary>
        /// File names are built as the yyyyMMdd date, then "R", then the recorder id string, then
        /// one of these suffixes.
        /// </summary>
        public const string FNameSuffixPqRawFlag = "RawFlag.csv";
        public const string FNameSuffixPqDailyFlag = "DailyFlag.csv";
        public const string FNameSuffixPqWeeklySummary = "WeeklySummary.csv";
        public const string FNameSuffixRvcFlag = "RvcFlag.csv";

        /// <summary>
        /// Recorder parameters. They supply channel flags, descriptions, line names and phase
        /// assignments.
        /// </summary>
        private readonly PARecord _Par;
        private readonly string _FDirPqRawFlg;
        private readonly string _FDirPqDailyFlg;
        private readonly string _FDirPqWeeklySum;
        private readonly string _RecIdStr;

        /// <summary>
        /// Indexed by 1-based analog channel number. Index 0 is unused and stays -1. A value of 0
        /// or more is the slot in PqFlagAn, PqAnFlagPoints and _anFlagState. A value of -1 means
        /// flags are off for that channel.
        /// </summary>
        public int[] PqFlagIndexOfAn;
        /// <summary>
        /// 1-based channel numbers of the flagged voltage channels, one per slot, in channel order.
        /// </summary>
        public int[] PqFlagAn;
        /// <summary>
        /// Filled by GetPqLineAnCh and read at ChannelNumber - 1. X is the 1-based line number, and
        /// Y (0, 1 or 2) picks which phase sync slot the channel reports into.
        /// </summary>
        public List<C2int> PqLineAnCh;
        /// <summary>
        /// True only when at least one voltage channel got a slot.
        /// </summary>
        public bool Enabled = false;

        /// <summary>
        /// Channels that have received at least one RVC interval. ReadRawRvcFlag clears it and
        /// AddRvcPointTimeSorted fills it.
        /// </summary>
        private List<int> _RvcAn;

        /// <summary>
        /// Flag points per voltage slot, in the order they were saved. The daily pass fills it with
        /// filtered transitions and the summary passes fill it with points read from daily files.
        /// </summary>
        public List<PqFlagPoint>[] PqAnFlagPoints;
        /// <summary>
        /// Flag points per line, indexed by line number - 1.
        /// </summary>
        public List<PqFlagPoint>[] PqLineFlagPoints;
        public List<RecStatePoint> RecStatePoints;

        /// <summary>
        /// Holds the end-of-day carry-over points first, then the merged raw and RVC points.
        /// ProcessRawPqFlag records the boundary between the two before appending.
        /// </summary>
        public List<PqPoint> RawAllFlagBuffer;
        /// <summary>
        /// RVC intervals kept as start/end point pairs, sorted by time, with overlapping intervals
        /// on the same channel merged.
        /// </summary>
        public List<PqPoint> RawRvcBuffer;

        /// <summary>
        /// Raw flag and recording start/stop points, kept near time order by
        /// AddPqPointKeepTimeOrder.
        /// </summary>
        public List<PqPoint> RawFlagBuffer;
        /// <summary>
        /// Output rows of the daily file in time order. Line points are inserted straight after the
        /// analog point that caused them.
        /// </summary>
        public List<PqPoint> DailyFlagBuffer;

        /// <summary>
        /// Only applied when a time string is passed, which happens for raw flag lines. A point
        /// more than this far behind a later point is appended instead of moved back.
        /// </summary>
        private static readonly TimeSpan _MaxReorderWindow = TimeSpan.FromMinutes(1);

        public PqFlag(PARecord par, string recIdStr, string fDirPqDailyFlg, string fDirPqRawFlg, string fDirPqWeeklySum = "")
        {
            _Par = par;
            _RecIdStr = recIdStr;
            _FDirPqRawFlg = fDirPqRawFlg;
            _FDirPqDailyFlg = fDirPqDailyFlg;
            _FDirPqWeeklySum = fDirPqWeeklySum;

            _RvcAn = new List<int>();
            RecStatePoints = new List<RecStatePoint>();
            RawAllFlagBuffer = new List<PqPoint>();
            RawRvcBuffer = new List<PqPoint>();
            RawFlagBuffer = new List<PqPoint>();
            DailyFlagBuffer = new List<PqPoint>();

            // PqFlagIndexOfAn gets nCh + 1 entries so it can be indexed by 1-based channel number
            // directly.
            int nCh = _Par.Rec.h.nAnCh;
            PqFlagIndexOfAn = new int[nCh + 1];
            for (int i = 0; i < PqFlagIndexOfAn.Length; i++)
                PqFlagIndexOfAn[i] = -1;

            List<int> anPqList = new List<int>();

            // A channel is flagged only when both its own doPqFlag and its DSP channel's DoPq are
            // set.
            for (int i = 0; i < nCh; i++)
            {
                if (!_Par.Rec.a[i].doPqFlag || !_Par.Rec.c[_Par.DspIndexByAnIndex(i)].DoPq)
                {
                    continue;
                }

                // Each voltage channel gets the next slot. For example, with A1 and A2 voltage
                // channels and A3 a current channel tied to A1, the table becomes [-1, 0, 1, 0].
                if (_Par.Rec.a[i].vcflag == 'v')
                {
                    PqFlagIndexOfAn[i + 1] = anPqList.Count;
                    anPqList.Add(i + 1);
                }
                else if (_Par.Rec.a[i].vcflag == 'c')
                {
                    // pqVCh is the 1-based number of the voltage channel this current channel
                    // belongs to. Values outside 1..nCh leave the current channel unflagged.
                    int anI = _Par.Rec.a[i].pqVCh;
                    if (anI > 0 && anI <= nCh)
                    {
                        if ((_Par.Rec.a[anI - 1].vcflag == 'v') && _Par.Rec.a[anI - 1].doPqFlag)
                        {
                            // -2 only marks the channel here. Its slot is resolved in the second
                            // loop because the voltage channel may appear later in channel order.
                            PqFlagIndexOfAn[i + 1] = -2;
                        }
                    }
                }
            }

            // A current channel takes its voltage channel's slot, so its points feed the same list
            // and state as that voltage channel. If the voltage channel got -1 because of its DSP
            // setting, the current channel gets -1 too.
            for (int i = 0; i < nCh; i++)
            {
                if (PqFlagIndexOfAn[i + 1] == -2)
                {
                    int anI = _Par.Rec.a[i].pqVCh;
                    PqFlagIndexOfAn[i + 1] = PqFlagIndexOfAn[anI];
                }
            }

            if (anPqList.Count > 0)
            {
                Enabled = true;
                PqFlagAn = anPqList.ToArray();

                PqAnFlagPoints = new List<PqFlagPoint>[PqFlagAn.Length];
                for (int i = 0; i < PqAnFlagPoints.Length; ++i)
                {
                    PqAnFlagPoints[i] = new List<PqFlagPoint>();
                }

                // PqLineAnCh is only filled when at least one channel is enabled. Otherwise it is
                // set to an empty list.
                _Par.GetPqLineAnCh(ref PqLineAnCh);
                PqLineFlagPoints = new List<PqFlagPoint>[_Par.Rec.h.nPqLines];
                for (int i = 0; i < PqLineFlagPoints.Length; ++i)
                {
                    PqLineFlagPoints[i] = new List<PqFlagPoint>();
                }
            }
            else
            {
                Enabled = false;

                PqFlagAn = new int[0];
                PqLineAnCh = new List<C2int>();

                PqAnFlagPoints = new List<PqFlagPoint>[0];
                PqLineFlagPoints = new List<PqFlagPoint>[0];
            }

            // The state arrays are sized from the point arrays after both branches, so they have
            // zero length when flags are disabled.
            _anFlagState = new PQ_STATE[PqAnFlagPoints.Length];
            _lineFlagState = new PQ_STATE[PqLineFlagPoints.Length];
            _lineFlagAnSync = new LineFlagAnSync[PqLineFlagPoints.Length];
            for (int i = 0; i < _lineFlagAnSync.Length; ++i)
            {
                _lineFlagAnSync[i] = new LineFlagAnSync();
            }
        }

        /// <summary>
        /// tNow - 2 days names the daily file whose end-of-day section seeds the state, and tNow -
        /// 1 day names the raw, RVC and output files. The order of steps matters: ProcessEOD must
        /// see only EOD points in RawAllFlagBuffer before the raw points are appended.
        /// </summary>
        public void ProcessYesterdayPqFlagFile(DateTime tNow)
        {
            ReleaseBuffers();
            // Read end of day (EOD) points from daily flag first
            string fNameDayBefore = tNow.AddDays(-2).ToString("yyyyMMdd");
            string filePathDailyFlg = Path.Combine(_FDirPqDailyFlg, fNameDayBefore + "R" + _RecIdStr + FNameSuffixPqDailyFlag);
            // A missing file is only traced. Every slot then starts with no previous point, and
            // the first raw point of each slot is saved as is.
            if (AddDailyPqFlagEOD(filePathDailyFlg, -1) != 0)
            {
                Share.WriteToTrace("ProcessRawFlagFile - EOD - No DailyFlag: " + fNameDayBefore);
            }

            // Compute the end-of-day state from daily flag
            PqPoint[] pqFlagPoint1 = new PqPoint[PqAnFlagPoints.Length];
            PqPoint[] pqFlagPointEnd = new PqPoint[PqAnFlagPoints.Length];
            ProcessEOD(ref pqFlagPoint1, ref pqFlagPointEnd);

            // Process new raw flag
            string fNameYesterday = tNow.AddDays(-1).ToString("yyyyMMdd");
            string filePathRawFlg = Path.Combine(_FDirPqRawFlg, fNameYesterday + "R" + _RecIdStr + FNameSuffixPqRawFlag);
            string filePathRvcFlg = Path.Combine(_FDirPqRawFlg, fNameYesterday + "R" + _RecIdStr + FNameSuffixRvcFlag);

            // When neither raw nor RVC data exists, the daily file is still written, with only the
            // end-of-day section carried forward from ProcessEOD.
            if (ProcessRawPqFlag(filePathRawFlg, filePathRvcFlg, ref pqFlagPoint1, ref pqFlagPointEnd) != 0)
            {
                Share.WriteToTrace("ProcessRawFlagFile - No RawFlag: " + fNameYesterday);
            }

            // Write new daily flag (with EOD info at the end)
            string filePathOutDailyFlg = Path.Combine(_FDirPqDailyFlg, fNameYesterday + "R" + _RecIdStr + FNameSuffixPqDailyFlag);
            WriteDailyPqFlagFile(filePathOutDailyFlg, ref pqFlagPoint1, ref pqFlagPointEnd);
        }

        /// <summary>
        /// Each public pass calls this first because every read and processing method appends to
        /// these shared lists.
        /// </summary>
        public void ReleaseBuffers()
        {
            RawAllFlagBuffer.Release();
            RawRvcBuffer.Release();
            RawFlagBuffer.Release();
            DailyFlagBuffer.Release();
            RecStatePoints.Release();
            for (int i = 0; i < PqAnFlagPoints.Length; i++)
            {
                PqAnFlagPoints[i].Release();
            }
            for (int i = 0; i < PqLineFlagPoints.Length; i++)
            {
                PqLineFlagPoints[i].Release();
            }
        }

        /// <summary>
        /// Writes DailyFlagBuffer rows with six fields, but Rec rows have five, ending in Start or
        /// Stop. A blank line and an EOD section follow. EOD rows have seven fields and are the
        /// only rows AddDailyPqFlagEOD accepts.
        /// </summary>
        private void WriteDailyPqFlagFile(string fPathOutDailyFlg, ref PqPoint[] pqFlagPoint1, ref PqPoint[] pqFlagPointEnd)
        {
            using (StreamWriter writer = new StreamWriter(Share.OpenFileWithRetry(fPathOutDailyFlg, FileMode.Create, FileAccess.Write, FileShare.Read)))
            {
                writer.WriteLine("Time,Local_Time_Code,Channel,Sync,State,Desc");

                foreach (PqPoint p in DailyFlagBuffer)
                {
                    if (p.Type == PqPointType.RecState)
                    {
                        string timeString = p.RecPoint.Time.TimeSpanToDateTimeString();
                        string localTimeCode = Share.TimeCodeToString(p.RecPoint.TimeCode);
                        string state = p.RecPoint.State == RecState.Start ? "Start" : "Stop";

                        // The "-" in the sync field keeps Rec rows readable by the same splitter.
                        // Readers detect them by "Rec" in the third field and read the state from
                        // the fifth.
                        writer.WriteLine(timeString + "," + localTimeCode + ",Rec,-," + state);
                    }
                    else
                    {
                        string timeString = p.FlagPoint.Time.TimeSpanToDateTimeString();
                        string localTimeCode = Share.TimeCodeToString(p.FlagPoint.TimeCode);

                        if (p.Type == PqPointType.PqAnCh)
                        {
                            int ch = p.ChannelNumber;
                            // ch is a 1-based channel number, hence the index ch - 1 into the
                            // parameter arrays. The state is written as one character from
                            // PqFlagStateChar.
                            writer.WriteLine($"{timeString},{localTimeCode},A{ch},{p.FlagPoint.Sync}," + DSP_PC.PqFlagStateChar[(int)p.FlagPoint.State] + $",\"{_Par.Rec.a[ch - 1].adesc}\"");
                        }
                        else if (p.Type == PqPointType.PqLine)
                        {
                            int ch = p.ChannelNumber;
                            writer.WriteLine($"{timeString},{localTimeCode},L{ch},{p.FlagPoint.Sync}," + DSP_PC.PqFlagStateChar[(int)p.FlagPoint.State] + $",\"{_Par.Rec.pql[ch - 1].LineName}\"");
                        }
                    }
                }

                writer.WriteLine("");
                writer.WriteLine("EOD_Indicator,Channel,Time,Local_Time_Code,Sync,State,Desc");

                // For each slot, the last written point comes first. If a different accepted point
                // is still open and is a pending dip, it is written after it. ProcessEOD relies on
                // that order: the first EOD row per slot becomes both pointers and a second row
                // becomes only pqFlagPoint1.
                for (int i = 0; i < PqFlagAn.Length; i++)
                {
                    // A null end point means the slot saw no points this day and had none carried
                    // in, so nothing is carried forward.
                    if (pqFlagPointEnd[i] == null) continue;
                    int channel = PqFlagAn[i];
                    PqFlagPoint f = pqFlagPointEnd[i].FlagPoint;
                    writer.WriteLine($"EOD,A{channel},{f.Time.TimeSpanToDateTimeString()},{Share.TimeCodeToString(f.TimeCode)}," +
                                     $"{f.Sync},{DSP_PC.PqFlagStateChar[(int)f.State]},\"{_Par.Rec.a[channel - 1].adesc}\"");
                    // The pointers differ only when an accepted point was never written.
                    // ProcessRawPqFlag keeps such a point only if it is a dip, which it has just
                    // marked pending.
                    if (pqFlagPoint1[i].FlagPoint != f)
                    {
                        f = pqFlagPoint1[i].FlagPoint;
                        if (f.State == PQ_STATE.PQ_DIP_PENDING)
                        {
                            writer.WriteLine($"EOD,A{channel},{f.Time.TimeSpanToDateTimeString()},{Share.TimeCodeToString(f.TimeCode)}," +
                                             $"{f.Sync},{DSP_PC.PqFlagStateChar[(int)PQ_STATE.PQ_DIP_PENDING]},\"{_Par.Rec.a[channel - 1].adesc}\"");
                        }
                    }
                }
                // For lines the carry-over is simply the last point in the list, whether it was
                // read from the EOD section or derived today.
                for (int i = 0; i < PqLineFlagPoints.Length; i++)
                {
                    if (PqLineFlagPoints[i] == null || PqLineFlagPoints[i].Count == 0) continue;
                    int channel = i + 1;
                    PqFlagPoint f = PqLineFlagPoints[i][PqLineFlagPoints[i].Count - 1];
                    writer.WriteLine($"EOD,L{channel},{f.Time.TimeSpanToDateTimeString()},{Share.TimeCodeToString(f.TimeCode)}," +
                                     $"{f.Sync},{DSP_PC.PqFlagStateChar[(int)f.State]},\"{_Par.Rec.pql[i].LineName}\"");
                }
            }
        }

        /// <summary>
        /// Returns 1 when the file does not exist and 0 otherwise, even if no EOD row is found.
        /// extraOffset is passed to the time parser in the same place AddDailyPqFlag passes its day
        /// offset. Callers use -1 because the file belongs to the day before the period.
        /// </summary>
        private int AddDailyPqFlagEOD(string filePath, int extraOffset)
        {
            if (!File.Exists(filePath))
                return 1;

            using (StreamReader reader = new StreamReader(Share.OpenFileWithRetry(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    string[] words = line.Split(',');
                    // Normal daily rows have six fields and the EOD header row starts with
                    // "EOD_Indicator", so only real EOD rows pass this test.
                    if (words.Length != 7 || words[0] != "EOD") // Need 7 to get the channel description
                        continue;

                    string channelStr = words[1];
                    if (channelStr.Length < 2)
                        continue;

                    TimeSpan time;
                    if (!AppMath.TryTimeStr2TimeSpan(words[2], out time, extraOffset))
                        continue;

                    int localTimeCode = Share.ParseTimeCode(words[3]);
                    char sync = words[4].Length > 0 ? words[4][0] : '-';
                    char stateStr = words[5].Length > 0 ? words[5][0] : '-';
                    PQ_STATE state = DSP_PC.GetPqState(stateStr);

                    switch (channelStr[0])
                    {
                        case 'A':
                            {
                                int anCh;
                                if (AppMath.TryParseIntSimple(channelStr.Substring(1), out anCh))
                                {
                                    // anCh >= Length rejects numbers above the channel count,
                                    // because the table has nCh + 1 entries.
                                    if (anCh >= PqFlagIndexOfAn.Length || anCh < 1)
                                    {
                                        Share.WriteToTrace("AddSumPqFlagEOD(A#) - out of range: " + channelStr);
                                    }
                                    else
                                    {
                                        int index = PqFlagIndexOfAn[anCh];
                                        if (index < 0)
                                        {
                                            Share.WriteToTrace("AddSumPqFlagEOD(A#) - Flag disabled: " + channelStr);
                                            break;
                                        }

                                        // The last constructor argument marks these points as
                                        // end-of-day points. ProcessEOD reads IsEOD and stops at
                                        // the first point without it.
                                        RawAllFlagBuffer.Add(new PqPoint(anCh, new PqFlagPoint(time, localTimeCode, sync, state), false, true));
                                    }
                                }
                                else
                                {
                                    Share.WriteToTrace("AddSumPqFlagEOD(A#) - invalid: " + channelStr);
                                }
                            }
                            break;
                        case 'L':
                            {
                                int lineCh;
                                if (AppMath.TryParseIntSimple(channelStr.Substring(1), out lineCh))
                                {
                                    // Line numbers are 1-based, so a value equal to the line count
                                    // is still valid.
                                    if (lineCh > PqLineFlagPoints.Length || lineCh < 1)
                                    {
                                        Share.WriteToTrace("AddSumPqFlagEOD(L#) - out of range: " + channelStr);
                                    }
                                    else
                                        RawAllFlagBuffer.Add(new PqPoint(lineCh, new PqFlagPoint(time, localTimeCode, sync, state), true, true));
                                }
                                else
                                {
                                    Share.WriteToTrace("AddSumPqFlagEOD(L#) - invalid: " + channelStr);
                                }
                            }
                            break;
                        default:
                            Share.WriteToTrace("AddSumPqFlagEOD(channel) - invalid: " + channelStr);
                            break;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Resets every slot and line state to PQ_NONE, then consumes the leading EOD points of
        /// RawAllFlagBuffer. The first point for a slot is written into PqAnFlagPoints and becomes
        /// both pointers. A second point for the slot only replaces pqFlagPoint1, leaving it as an
        /// unwritten candidate.
        /// </summary>
        private void ProcessEOD(ref PqPoint[] pqFlagPoint1, ref PqPoint[] pqFlagPointEnd)
        {
            for (int i = 0; i < _anFlagState.Length; ++i)
            {
                _anFlagState[i] = PQ_STATE.PQ_NONE;
            }
            for (int i = 0; i < _lineFlagState.Length; ++i)
            {
                _lineFlagState[i] = PQ_STATE.PQ_NONE;
            }

            for (int i = 0; i < RawAllFlagBuffer.Count; ++i)
            {
                // EOD points were read before any raw points, so the first non-EOD point ends the
                // carry-over section.
                if (!RawAllFlagBuffer[i].IsEOD)
                    break;

                if (RawAllFlagBuffer[i].Type == PqPointType.PqAnCh)
                {
                    int anIndex = PqFlagIndexOfAn[RawAllFlagBuffer[i].ChannelNumber];
                    if (anIndex < 0)
                        continue;

                    if (pqFlagPoint1[anIndex] == null)
                    {
                        // A carried pending dip becomes a plain dip. If it is resolved today,
                        // ProcessRawPqFlag writes it with its original start time.
                        if (RawAllFlagBuffer[i].FlagPoint.State == PQ_STATE.PQ_DIP_PENDING)
                            RawAllFlagBuffer[i].FlagPoint.State = PQ_STATE.PQ_DIP;

                        PqAnFlagPoints[anIndex].Add(RawAllFlagBuffer[i].FlagPoint);
                        _anFlagState[anIndex] = RawAllFlagBuffer[i].FlagPoint.State;
                        pqFlagPoint1[anIndex] = RawAllFlagBuffer[i];
                        pqFlagPointEnd[anIndex] = RawAllFlagBuffer[i];
                    }
                    else
                    {
                        if (RawAllFlagBuffer[i].FlagPoint.State == PQ_STATE.PQ_DIP_PENDING)
                            RawAllFlagBuffer[i].FlagPoint.State = PQ_STATE.PQ_DIP;

                        // This is the second EOD row for a slot, which WriteDailyPqFlagFile only
                        // writes for a pending dip. It becomes the open candidate while
                        // pqFlagPointEnd stays on the first row. For example, End = Normal at
                        // 23:50 and candidate = Dip at 23:58.
                        pqFlagPoint1[anIndex] = RawAllFlagBuffer[i];
                    }
                }
                else if (RawAllFlagBuffer[i].Type == PqPointType.PqLine)
                {
                    int lineIndex = RawAllFlagBuffer[i].ChannelNumber - 1;
                    if (lineIndex >= _lineFlagState.Length || lineIndex < 0)
                        continue;

                    PqLineFlagPoints[lineIndex].Add(RawAllFlagBuffer[i].FlagPoint);
                    _lineFlagState[lineIndex] = RawAllFlagBuffer[i].FlagPoint.State;
                }
                else
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Used by the summary passes, which only need the carry-over points added to the point
        /// lists. The pointer arrays are discarded.
        /// </summary>
        private void ProcessEOD()
        {
            PqPoint[] pqFlagPoint1 = new PqPoint[PqAnFlagPoints.Length];
            PqPoint[] pqFlagPointEnd = new PqPoint[PqAnFlagPoints.Length];
            ProcessEOD(ref pqFlagPoint1, ref pqFlagPointEnd);
        }

        /// <summary>
        /// Returns 1 when neither file gave any points, and 0 after filtering. pqFlagPoint1 and
        /// pqFlagPointEnd carry each slot's state in from ProcessEOD and out to
        /// WriteDailyPqFlagFile.
        /// </summary>
        private int ProcessRawPqFlag(string fPathRawFlg, string fPathRvcFlg, ref PqPoint[] pqFlagPoint1, ref PqPoint[] pqFlagPointEnd)
        {
            bool hasRaw = false;
            bool hasRvc = false;
            int pos = RawAllFlagBuffer.Count;  // the appended items start right after Daily Flag EOD's

            if (File.Exists(fPathRawFlg))
            {
                ReadRawPqFlag(fPathRawFlg);
                if (RawFlagBuffer != null && RawFlagBuffer.Count > 0)
                    hasRaw = true;
            }
            if (File.Exists(fPathRvcFlg))
            {
                ReadRawRvcFlag(fPathRvcFlg);
                if (RawRvcBuffer != null && RawRvcBuffer.Count > 0)
                    hasRvc = true;
            }

            // When only one source has points it is already time ordered and is appended as is.
            // When both have points they are merged by time.
            if (hasRaw != hasRvc)
            {
                if (hasRaw)
                {
                    for (int i = 0; i < RawFlagBuffer.Count; ++i)        // RawFlagBuffer is ordered by Time
                    {
                        RawAllFlagBuffer.Add(RawFlagBuffer[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < RawRvcBuffer.Count; ++i)
                    {
                        RawAllFlagBuffer.Add(RawRvcBuffer[i]);
                    }
                }
            }
            else if (hasRaw & hasRvc)
            {
               MergeRawPqAndRvcFlags();
            }
            else
                return 1;

            // pos starts after the EOD points, so carried points are never written again by this
            // loop.
            while (pos < RawAllFlagBuffer.Count)
            {
                // Recording start/stop points pass straight to the output and do not affect any
                // slot state.
                if (RawAllFlagBuffer[pos].Type == PqPointType.RecState)
                {
                    DailyFlagBuffer.Add(RawAllFlagBuffer[pos]);
                    pos++;
                    continue;
                }

                int anCh = RawAllFlagBuffer[pos].ChannelNumber;
                int anIndex = PqFlagIndexOfAn[anCh];
                if (anIndex < 0)
                {
                    pos++;
                    continue;
                }

                PqPoint pF = RawAllFlagBuffer[pos];

                // The first point of a slot with nothing carried in is written at once and becomes
                // both the candidate and the last written point.
                if (pqFlagPoint1[anIndex] == null)
                {
                    pqFlagPoint1[anIndex] = pF;
                    pqFlagPointEnd[anIndex] = pF;
                    DailyFlagBuffer.Add(pF);
                    PqAnFlagPoints[anIndex].Add(pF.FlagPoint);
                    pos++;
                    continue;
                }

                PQ_STATE newState = pF.FlagPoint.State;
                PQ_STATE oldState = pqFlagPoint1[anIndex].FlagPoint.State;

                // Consecutive points with the same state add nothing, so only state changes reach
                // the table below.
                if (oldState == newState) // Redundent state
                {
                    pos++;
                    continue;
                }

                SaveState saveState = SaveState.SaveNone;

                // The table decides, from the new state and the candidate's state, whether the
                // candidate is written, dropped or kept open. Combinations not listed, such as a
                // dip after an interruption or an RVC after anything but normal, leave everything
                // unchanged.
                switch (newState)
                {
                    case PQ_STATE.PQ_NORMAL:
                        saveState = SaveState.SaveAll;
                        break;
                    case PQ_STATE.PQ_SWELL:
                        if (oldState == PQ_STATE.PQ_RVC)
                        {
                            // A swell that follows an RVC replaces the RVC, takes its start time
                            // and is written.
                            saveState = SaveState.IgnoreP1SaveP0;
                        }
                        else
                        {
                            saveState = SaveState.SaveAll;
                        }
                        break;
                    case PQ_STATE.PQ_DIP:
                        switch (oldState)
                        {
                            case PQ_STATE.PQ_INTERRUPT:
                                saveState = SaveState.SaveNone;
                                break;
                            case PQ_STATE.PQ_NORMAL:
                            case PQ_STATE.PQ_SWELL:
                                // A dip starting from normal or swell is held open. A later
                                // interruption can still replace it at the same start time, and an
                                // unresolved one becomes pending at day end.
                                saveState = SaveState.SaveP1BufferP0;
                                break;
                            case PQ_STATE.PQ_RVC:
                                // A dip during an RVC takes the RVC's start time and replaces it,
                                // but stays unwritten.
                                saveState = SaveState.IgnoreP1BufferP0;
                                break;
                            case PQ_STATE.PQ_DIP:
                                break;
                        }
                        break;
                    case PQ_STATE.PQ_INTERRUPT:
                        switch (oldState)
                        {
                            case PQ_STATE.PQ_DIP:
                                // An interruption that deepens an open dip or RVC replaces that
                                // candidate and keeps its start time. For example, Dip at 10:00:00
                                // then Interrupt at 10:00:02 is written as an interruption
                                // starting at 10:00:00.
                                saveState = SaveState.IgnoreP1SaveP0;
                                break;
                            case PQ_STATE.PQ_NORMAL:
                            case PQ_STATE.PQ_SWELL:
                                saveState = SaveState.SaveAll;
                                break;
                            case PQ_STATE.PQ_RVC:
                                saveState = SaveState.IgnoreP1SaveP0;
                                break;
                        }
                        break;
                    case PQ_STATE.PQ_RVC:
                        if (oldState == PQ_STATE.PQ_NORMAL)
                            saveState = SaveState.SaveP1BufferP0;
                        break;
                }

                switch (saveState)
                {
                    case SaveState.SaveNone:
                        break;
                    case SaveState.SaveAll:
                        // The open candidate is written first, with a time-ordered insert, because
                        // points for other channels may already follow its time in
                        // DailyFlagBuffer.
                        if (pqFlagPointEnd[anIndex] != pqFlagPoint1[anIndex])
                        {
                            AddPqPointKeepTimeOrder(DailyFlagBuffer, pqFlagPoint1[anIndex]);
                            PqAnFlagPoints[anIndex].Add(pqFlagPoint1[anIndex].FlagPoint);
                        }
                        pqFlagPointEnd[anIndex] = pF;
                        // pF is appended without reordering because it is the current position in
                        // the time-merged input.
                        if (pqFlagPoint1[anIndex] != pF)
                        {
                            DailyFlagBuffer.Add(pF);
                            PqAnFlagPoints[anIndex].Add(pF.FlagPoint);
                            pqFlagPoint1[anIndex] = pF;
                        }
                        break;
                    case SaveState.IgnoreP1BufferP0:
                        // The new point takes over the candidate's time and time code, so the
                        // event keeps its original start while its state changes.
                        pF.FlagPoint.Time = pqFlagPoint1[anIndex].FlagPoint.Time;
                        pF.FlagPoint.TimeCode = pqFlagPoint1[anIndex].FlagPoint.TimeCode;
                        pqFlagPoint1[anIndex] = pF;
                        break;
                    case SaveState.IgnoreP1SaveP0:
                        pF.FlagPoint.Time = pqFlagPoint1[anIndex].FlagPoint.Time;
                        pF.FlagPoint.TimeCode = pqFlagPoint1[anIndex].FlagPoint.TimeCode;
                        pqFlagPoint1[anIndex] = pF;
                        // If the old candidate had already been written, both it and this
                        // replacement are written at the same time.
                        if (pqFlagPointEnd[anIndex] != pF)
                        {
                            AddPqPointKeepTimeOrder(DailyFlagBuffer, pF);
                            PqAnFlagPoints[anIndex].Add(pF.FlagPoint);
                        }
                        pqFlagPointEnd[anIndex] = pF;
                        break;
                    case SaveState.SaveP1BufferP0:
                        // Writes the open candidate, if not already written, before the new state
                        // becomes the open candidate.
                        if (pqFlagPointEnd[anIndex] != pqFlagPoint1[anIndex])
                        {
                            pqFlagPointEnd[anIndex] = pqFlagPoint1[anIndex];
                            AddPqPointKeepTimeOrder(DailyFlagBuffer, pqFlagPointEnd[anIndex]);
                            PqAnFlagPoints[anIndex].Add(pqFlagPointEnd[anIndex].FlagPoint);
                        }
                        pqFlagPoint1[anIndex] = pF;
                        break;
                }

                pos++;
            }

            // End of day processing
            for (int i = 0; i < PqFlagAn.Length; i++)
            {
                if (pqFlagPointEnd[i] == null)
                    continue;

                if (pqFlagPoint1[i].FlagPoint != pqFlagPointEnd[i].FlagPoint)
                {
                    // If the end of day point is PQ_DIP, it is changed to PQ_DIP_PENDING.
                    if (pqFlagPoint1[i].FlagPoint.State == PQ_STATE.PQ_DIP)
                    {
                        pqFlagPoint1[i].FlagPoint.State = PQ_STATE.PQ_DIP_PENDING;
                        AddPqPointKeepTimeOrder(DailyFlagBuffer, pqFlagPoint1[i]);
                        PqAnFlagPoints[i].Add(pqFlagPoint1[i].FlagPoint);
                    }
                    else
                        Share.WriteLine("Warning: Not a pending Dip at the end of day, which is not saved.", false, true);
                }
            }

            // Each analog row may insert a line row directly after it. The loop reads Count on
            // every pass, so the inserted row is visited next and skipped because it is not
            // PqAnCh.
            for (pos = 0; pos < DailyFlagBuffer.Count; ++pos)
            {
                if (DailyFlagBuffer[pos].Type != PqPointType.PqAnCh)
                    continue;

                InsertPqLineFlag(DailyFlagBuffer[pos], pos + 1);
            }

            return 0;
        }

        /// <summary>
        /// A two-pointer merge of RawFlagBuffer and RawRvcBuffer into RawAllFlagBuffer. Both inputs
        /// must already be in time order. On equal times the RVC point goes first. For example, RVC
        /// at 10:00 and Dip at 10:00 give RVC then Dip.
        /// </summary>
        private void MergeRawPqAndRvcFlags()
        {
            int iFlag = 0, iRvc = 0;
            while (iFlag < RawFlagBuffer.Count && iRvc < RawRvcBuffer.Count)
            {
                PqPoint pFlag = RawFlagBuffer[iFlag];
                PqPoint pRvc = RawRvcBuffer[iRvc];
                TimeSpan tFlag = pFlag.Time;
                TimeSpan tRvc = pRvc.Time;

                if (tRvc < tFlag)
                {
                    RawAllFlagBuffer.Add(pRvc);
                    iRvc++;
                }
                else if (tRvc > tFlag)
                {
                    RawAllFlagBuffer.Add(pFlag);
                    iFlag++;
                }
                else
                {
                    RawAllFlagBuffer.Add(pRvc);
                    iRvc++;
                }
            }

            // Once either list runs out, the rest of the other list is already ordered and is
            // appended as is.
            for (; iFlag < RawFlagBuffer.Count; ++iFlag)
            {
                RawAllFlagBuffer.Add(RawFlagBuffer[iFlag]);
            }
            for (; iRvc < RawRvcBuffer.Count; ++iRvc)
            {
                RawAllFlagBuffer.Add(RawRvcBuffer[iRvc]);
            }
        }

        /// <summary>
        /// Updates the slot state for point, then recomputes its line's state from the three phase
        /// slots. When the result changes, it inserts a line row at index in DailyFlagBuffer.
        /// _anFlagState and _lineFlagState must have been seeded by ProcessEOD beforehand.
        /// </summary>
        private void InsertPqLineFlag(PqPoint point, int index)
        {
            _anFlagState[PqFlagIndexOfAn[point.ChannelNumber]] = point.FlagPoint.State;

            int line = PqLineAnCh[point.ChannelNumber - 1].X;
            // Channels whose X is 0 or less belong to no line and only update their own slot
            // state.
            if (line > 0)
            {
                int lineIndex = line - 1;

                LineFlagAnSync lineSync = _lineFlagAnSync[lineIndex];
                // Only the sync value of the reporting phase changes. The other phases keep the
                // last value they reported in an earlier call.
                switch (PqLineAnCh[point.ChannelNumber - 1].Y)
                {
                    case 0:
                        lineSync.a = point.FlagPoint.Sync;
                        break;
                    case 1:
                        lineSync.b = point.FlagPoint.Sync;
                        break;
                    case 2:
                        lineSync.c = point.FlagPoint.Sync;
                        break;
                }

                // PqPhsAn must hold three 1-based channel numbers with valid slots, because their
                // states are read unconditionally.
                List<int> pqPhsAn = _Par.Rec.pql[lineIndex].PqPhsAn;
                int indexA = PqFlagIndexOfAn[pqPhsAn[0]];
                int indexB = PqFlagIndexOfAn[pqPhsAn[1]];
                int indexC = PqFlagIndexOfAn[pqPhsAn[2]];

                PQ_STATE newLinePqState = DSP_PC.PqLineState(
                        _anFlagState[indexA],
                        _anFlagState[indexB],
                        _anFlagState[indexC]);

                // Only a change in the combined state produces a line row, so a phase change that
                // leaves the line state the same writes nothing.
                if (_lineFlagState[lineIndex] != newLinePqState)
                {
                    _lineFlagState[lineIndex] = newLinePqState;

                    char sync;
                    // The line row is marked S only when all three phases last reported S. Because
                    // the slots start at '-', the line stays U until every phase has reported.
                    if (lineSync.a == 'S' && lineSync.b == 'S' && lineSync.c == 'S')
                        sync = 'S';
                    else
                        sync = 'U';

                    PqFlagPoint pF = new PqFlagPoint(point.FlagPoint.Time, point.FlagPoint.TimeCode, sync, newLinePqState);
                    PqLineFlagPoints[lineIndex].Add(pF);
                    // The line row gets the triggering analog point's time and is inserted
                    // directly after it, keeping the daily rows in time order.
                    DailyFlagBuffer.Insert(index, new PqPoint(line, pF, true, false));
                }
            }
        }

        /// <summary>
        /// Accepts Rec rows with at least five fields and analog rows with exactly six. Rows whose
        /// first field does not parse as a time, such as a header, are skipped.
        /// </summary>
        private void ReadRawPqFlag(string fPathRawFlag)
        {
            using (StreamReader reader = new StreamReader(Share.OpenFileWithRetry(fPathRawFlag, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    string[] words = line.Split(',');
                    if (words.Length < 5)
                    {
                        continue;
                    }

                    string timeStr = words[0];
                    TimeSpan time;
                    if (!AppMath.TryTimeStr2TimeSpan(timeStr, out time))
                    {
                        continue;
                    }

                    int localTimeCode = Share.ParseTimeCode(words[1]);
                    string channelStr;

                    if (words[2] == "Rec")   // Rec start or stop, which has different format than the rest of RawFlg lines
                    {
                        RecState recState = (words[4] == "Start" ? RecState.Start : RecState.Stop);
                        // Two separate RecStatePoint objects are built. One travels through the
                        // merge into the daily output and the other is kept in RecStatePoints. Rec
                        // rows are appended without reordering.
                        RawFlagBuffer.Add(new PqPoint(new RecStatePoint(time, localTimeCode, recState)));
                        RecStatePoints.Add(new RecStatePoint(time, localTimeCode, recState));
                        continue;
                    }
                    if (words.Length != 6)
                        continue;

                    // Valid Pq data
                    channelStr = words[2];
                    if (channelStr.Length < 2)
                    {
                        continue;
                    }

                    switch (channelStr[0])
                    {
                        case 'A':
                            {
                                int anCh;
                                if (AppMath.TryParseIntSimple(channelStr.Substring(1), out anCh))
                                {
                                    if (anCh >= PqFlagIndexOfAn.Length || anCh < 1)
                                    {
                                        Share.WriteToTrace("ReadRawPqFlag - Analog channel number out of range: " + line);
                                        continue;
                                    }
                                    int index = PqFlagIndexOfAn[anCh];
                                    if (index < 0)
                                    {
                                        Share.WriteToTrace("ReadRawPqFlag - PQ Flag not enabled (PAR missmatch): " + line);
                                        continue;
                                    }

                                    // Sync and state fields must be exactly one character,
                                    // otherwise '-' is used. A state that GetPqState maps to
                                    // PQ_NONE rejects the row.
                                    char sync = words[3].Length == 1 ? words[3][0] : '-';
                                    char stateStr = words[4].Length == 1 ? words[4][0] : '-';

                                    PQ_STATE state = DSP_PC.GetPqState(stateStr);
                                    if (state == PQ_STATE.PQ_NONE)
                                    {
                                        Share.WriteToTrace("ReadRawPqFlag - invalid state: " + line);
                                        continue;
                                    }

                                    PqPoint pF = new PqPoint(anCh, new PqFlagPoint(time, localTimeCode, sync, state), false, false);
                                    // Passing timeStr enables the one-minute reorder limit and
                                    // tracing in AddPqPointKeepTimeOrder.
                                    AddPqPointKeepTimeOrder(RawFlagBuffer, pF, timeStr);
                                }
                                else
                                {
                                    Share.WriteToTrace("ReadRawPqFlag - Invalid channel number: " + line);
                                }
                            }
                            break;
                        case 'L':
                            // Line rows in the raw file are ignored. Line flags are rebuilt from
                            // the phase states by InsertPqLineFlag.
                            break;
                        default:
                            Share.WriteToTrace("ReadRawPqFlag - Invalid channel string: " + line);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each row lists channel, start time, end time, time code and sync. Each valid row becomes
        /// an RVC start point and a normal end point sharing the row's time code.
        /// </summary>
        private void ReadRawRvcFlag(string fPathRvc)
        {
            _RvcAn.Clear();

            using (StreamReader reader = new StreamReader(Share.OpenFileWithRetry(fPathRvc, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    string[] words = line.Split(',');
                    if (words.Length < 5)
                    {
                        continue;
                    }

                    TimeSpan tStart;
                    if (!AppMath.TryTimeStr2TimeSpan(words[1], out tStart))
                    {
                        continue;
                    }

                    TimeSpan tEnd;
                    if (!AppMath.TryTimeStr2TimeSpan(words[2], out tEnd))
                    {
                        continue;
                    }
                    int localTimeCode = Share.ParseTimeCode(words[3]);

                    string channelStr = words[0];
                    if (channelStr.Length < 2)
                    {
                        continue;
                    }

                    switch (channelStr[0])
                    {
                        case 'A':
                            {
                                int anCh;
                                if (AppMath.TryParseIntSimple(channelStr.Substring(1), out anCh))
                                {
                                    if (anCh >= PqFlagIndexOfAn.Length || anCh < 1)
                                    {
                                        Share.WriteToTrace("ReadRvcFlag - Analog channel number out of range: " + line);
                                        // This break only leaves the switch. Nothing follows it in
                                        // the loop, so it has the same effect as continue.
                                        break;
                                    }
                                    int index = PqFlagIndexOfAn[anCh];
                                    if (index < 0)
                                    {
                                        continue; // IGNORE only this line when PQ flag is not enabled for this channel by PAR
                                    }

                                    char sync = words[4].Length == 1 ? words[4][0] : '-';

                                    PqPoint pStart = new PqPoint(anCh, new PqFlagPoint(tStart, localTimeCode, sync, PQ_STATE.PQ_RVC), false, false);
                                    PqPoint pEnd = new PqPoint(anCh, new PqFlagPoint(tEnd, localTimeCode, sync, PQ_STATE.PQ_NORMAL), false, false);
                                    AddRvcPointTimeSorted(pStart, pEnd);
                                }
                                else
                                {
                                    Share.WriteToTrace("ReadRvcFlag - Invalid channel number: " + line);
                                }
                            }
                            break;
                        default:
                            Share.WriteToTrace("ReadRvcFlag - Invalid channel string: " + line);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Scans backward from the end. It stops at the nearest point of the same channel, or at
        /// the nearest point that is not later than the new one, and inserts after it. For example,
        /// with [A1 10:00:00, A2 10:00:30, A3 10:00:40], a new A4 at 10:00:20 goes to index 1. A
        /// new A2 at 10:00:20 goes to index 2, right after the existing A2, even though that point
        /// is later.
        /// </summary>
        private int AddPqPointKeepTimeOrder(List<PqPoint> list, PqPoint newPoint, string timeString = null)
        {
            int ch = newPoint.ChannelNumber;

            int index = 0;
            for (int i = list.Count - 1; i >= 0; --i)
            {
                // A channel's points are never placed before an earlier point of the same channel,
                // so its sequence of transitions stays intact.
                if (list[i].ChannelNumber == ch)    // Put pairs together
                {
                    index = i + 1;
                    break;
                }

                TimeSpan currentTime = list[i].Time;
                if (currentTime <= newPoint.Time)   // point[i] is an earlier point
                {
                    index = i + 1;
                    break;
                }

                if (timeString != null)
                {
                    TimeSpan timeDiff = currentTime - newPoint.Time;
                    // Only with a time string: once a scanned point is more than one minute later
                    // than the new point, the new point is appended at the end instead of moved
                    // that far back.
                    if (timeDiff > _MaxReorderWindow)
                    {
                        Share.WriteToTrace("AddPqPointKeepTimeOrder - Out of order > 1 minute: " + timeString);
                        index = list.Count;
                        break;
                    }
                }
            }

            // When the scan ends without a stop, index is still 0 and the point is inserted at the
            // front.
            list.Insert(index, newPoint);
            return index;
        }

        /// <summary>
        /// Inserts one RVC interval into RawRvcBuffer and merges it with same-channel intervals it
        /// overlaps or touches. Returns -1 for an empty or reversed interval, otherwise 0.
        /// </summary>
        private int AddRvcPointTimeSorted(PqPoint pStart, PqPoint pEnd)
        {
            TimeSpan tStart = pStart.Time;
            TimeSpan tEnd = pEnd.Time;
            if (tEnd <= tStart)
                return -1;

            if (!_RvcAn.Contains(pStart.ChannelNumber))
                _RvcAn.Add(pStart.ChannelNumber);

            if (RawRvcBuffer.Count == 0)
            {
                RawRvcBuffer.Add(pStart);
                RawRvcBuffer.Add(pEnd);
                return 0;
            }

            int iIns = 0, iEnd = 0;
            int pos = RawRvcBuffer.Count - 1;
            // Backward scan: iEnd becomes the index after the last point at or before tEnd. The
            // scan then continues for iIns, the index after the last point at or before tStart.
            // Either stays 0 when no such point exists.
            for (; pos >= 0; --pos)
            {
                if (RawRvcBuffer[pos].Time <= tEnd)
                {
                    iEnd = pos + 1;
                    for (; pos >= 0; --pos)
                    {
                        if (RawRvcBuffer[pos].Time <= tStart)
                        {
                            iIns = pos + 1;
                            break;
                        }
                    }
                    break;
                }
            }

            // Find Insert location

            if (iEnd == 0)
            {
                RawRvcBuffer.Insert(0, pStart);
                RawRvcBuffer.Insert(1, pEnd);
                return 0;
            }

            int anCh = pStart.ChannelNumber;
            int p1AnOcc = -1;

            // When tStart precedes every point, the start is inserted at the front and the removal
            // scan begins at index 1.
            if (iIns == 0)
            {
                RawRvcBuffer.Insert(0, pStart);
                iEnd++;
                pos = 1;
            }
            else
            {
                // Start comparing
                pos = iIns - 1;
                // Looks back for the nearest earlier point of the same channel. An RVC start means
                // tStart lies inside an open interval. A normal end means the earlier interval
                // closed before tStart.
                for (; pos >= 0; --pos)
                {
                    if (RawRvcBuffer[pos].ChannelNumber != anCh)
                        continue;
                    if (RawRvcBuffer[pos].FlagPoint.State == PQ_STATE.PQ_RVC)
                    {
                        break;
                    }
                    p1AnOcc = pos;
                    break;
                }
                if (pos >= 0) // overlap in time window
                {
                    if (p1AnOcc >= 0)
                    {
                        // An earlier interval that ends exactly at tStart is joined by removing
                        // its end point. For example, [S10:00, E10:05] plus 10:05-10:08 removes
                        // E10:05 and later appends E10:08, giving [S10:00, E10:08].
                        if (RawRvcBuffer[p1AnOcc].Time != tStart)
                        {
                            RawRvcBuffer.Insert(iIns, pStart);
                            iEnd++;
                            pos = iIns + 1;
                        }
                        else
                        {
                            RawRvcBuffer.RemoveAt(p1AnOcc);
                            iEnd--;
                            pos = iIns - 1;
                        }
                    }
                    else
                    {
                        // Inside an existing interval no new start is needed. The earlier start
                        // stands for both intervals.
                        pos = iIns;
                    }
                }
                else
                {
                    RawRvcBuffer.Insert(iIns, pStart);
                    iEnd++;
                    pos = iIns + 1;
                }
            }

            // Remove anchor points between tStart and tEnd

            while (pos < iEnd)
            {
                if (RawRvcBuffer[pos].ChannelNumber != anCh)
                {
                    // ignore anPoints
                    pos++;
                    continue;
                }
                RawRvcBuffer.RemoveAt(pos);
                iEnd--;
            }

            // Add Rvc_End
            p1AnOcc = -1;
            // Looks ahead for the next same-channel point. An RVC start after tEnd means a later
            // interval follows. A normal end means tEnd lies inside an interval that closes later,
            // so no end point is added.
            while(pos < RawRvcBuffer.Count)
            {
                if (RawRvcBuffer[pos].ChannelNumber != anCh)
                    pos++;
                else
                {
                    if (RawRvcBuffer[pos].FlagPoint.State == PQ_STATE.PQ_RVC)
                    {
                        p1AnOcc = pos;
                        break;
                    }
                    else
                        break;
                }
            }
            if (pos < RawRvcBuffer.Count)    // overlap in time window
            {
                if (p1AnOcc >= 0)
                {
                    // When the next interval starts exactly at tEnd, its start is removed instead,
                    // joining the two intervals.
                    if (RawRvcBuffer[p1AnOcc].Time != tEnd)
                    {
                        RawRvcBuffer.Insert(iEnd, pEnd);
                    }
                    else
                    {
                        RawRvcBuffer.RemoveAt(p1AnOcc);
                    }
                }
            }
            else
            {
                RawRvcBuffer.Insert(iEnd, pEnd);
            }

            return 0;
        }

        /// <summary>
        /// Converts one day's, or several days', flag points into nSample booleans spread evenly
        /// over 86,400,000 ms per day. Each sample touched by a non-normal, non-none state is set.
        /// With nSample 1440 and one day, a Dip from 10:00:30 (sample 600.5) to 10:02:10 (602.17)
        /// sets samples 600 to 602, because start is floored and end is ceiled.
        /// </summary>
        public static bool[] FlagPointsToBoolArray(List<PqFlagPoint> flagPoints, int nSample, int days = 1)
        {
            // Invalid sizes give an empty array. No points gives an all-false array of nSample.
            if (nSample <= 0 || days < 1)
                return new bool[0];

            bool[] flags = new bool[nSample];
            if (flagPoints == null || flagPoints.Count == 0)
                return flags;

            // 8.64e7 = 1000 * 60 * 60 * 24 = ms * sec * min * hrs
            double nMilliSe = 8.64e7 * days;
            double scale = nSample / nMilliSe;

            double pos0 = flagPoints[0].Time.TotalMilliseconds * scale;
            // Negative times, such as carried points from the previous day, are clamped to the
            // first sample.
            if (pos0 < 0)
                pos0 = 0;

            PqFlagPoint p1 = flagPoints[0];

            for (int i = 1; i <= flagPoints.Count; ++i)
            {
                PqFlagPoint p2 = i < flagPoints.Count ? flagPoints[i] : null;
                // A point earlier than its predecessor is skipped. p1 is kept, so the
                // predecessor's state runs on to the next valid point.
                if (p2 != null && p2.Time < p1.Time)
                {
                    Share.WriteToTrace("FlagPointsToBoolArray - invalid flag points time order.");
                    continue;
                }

                double pos1;
                if (p2 != null)
                {
                    pos1 = p2.Time.TotalMilliseconds * scale;
                    if (pos1 < 0)
                    {
                        pos1 = 0;
                    }
                }
                else
                    pos1 = nSample + 1;

                int index0 = (int)Math.Floor(pos0);
                if (index0 < 0)
                    index0 = 0;
                if (index0 > nSample)
                    index0 = nSample;
                int index1 = (int)Math.Ceiling(pos1);
                if (index1 < 0)
                    index1 = 0;
                if (index1 > nSample)
                    index1 = nSample;

                if (p1.State != PQ_STATE.PQ_NORMAL && p1.State != PQ_STATE.PQ_NONE)
                {
                    for (int j = index0; j < index1; ++j)
                        flags[j] = true;
                }

                // Stops as soon as a span reaches the end of the array, so later points beyond the
                // period are never read.
                if (index1 >= nSample)
                    break;

                pos0 = pos1;
                p1 = p2;
            }

            return flags;
        }

        /// <summary>
        /// The date part of tLastSunday starts a seven-day summary. The previous day's EOD section
        /// supplies carried points, each of the seven daily files is appended with its day offset,
        /// and the output is named after the first day in the weekly summary directory.
        /// </summary>
        public void SummrizeOneWeekFlag(DateTime tLastSunday)
        {
            tLastSunday = tLastSunday.Date;

            ReleaseBuffers();

            // Read end of day (EOD) points from daily flag first
            string fNameDayBefore = tLastSunday.AddDays(-1).ToString("yyyyMMdd"); // Read it from prevous day's DailyFlag
            string filePathDailyFlg = Path.Combine(_FDirPqDailyFlg, fNameDayBefore + "R" + _RecIdStr + FNameSuffixPqDailyFlag);
            if (AddDailyPqFlagEOD(filePathDailyFlg, -1) != 0)
            {
                Share.WriteLine("ProcessPqFlagFile - No DailyFlg: " + fNameDayBefore + ". EOD status cannot be determined.", false, true);
            }

            // Compute the end-of-day state from daily flag
            ProcessEOD();

            // Process new flag
            DateTime t = tLastSunday;
            bool hasFile = false;
            // Pending dips are kept only from the last day. On earlier days the pending dip comes
            // back as a dip in the next day's file once it resolves. After the loop t holds the
            // seventh day, which becomes the period end in the summary header.
            for (int day = 0; day < 7; day++)
            {
                t = tLastSunday.AddDays(day);
                string fNameWeek = t.ToString("yyyyMMdd");
                string filePathFlgWeek = Path.Combine(_FDirPqDailyFlg, fNameWeek + "R" + _RecIdStr + FNameSuffixPqDailyFlag);
                if (AddDailyPqFlag(filePathFlgWeek, day, day == 6 /* last day in week */) == 0)
                    hasFile = true;
                else
                {
                    Share.WriteLine("ProcessOneWeekFlag - No DailyFlg file: " + fNameWeek + ".", false, true);
                }
            }

            // Write new weekly summary flag file
            if (!hasFile)
                Share.WriteLine("ProcessOneWeekFlag - No DailyFlg files found in the week starting " 
                                + tLastSunday.ToString("yyyyMMdd") + ". Weekly summary flag fileis not created.", false, true);
            else
            {
                string fNameFlgWeekSum = tLastSunday.ToString("yyyyMMdd") + "R" + _RecIdStr + FNameSuffixPqWeeklySummary;
                string filePathFlgWeekSum = Path.Combine(_FDirPqWeeklySum, fNameFlgWeekSum);
                WritePqFlagSummaryFile(filePathFlgWeekSum, tLastSunday, t);
            }
        }

        /// <summary>
        /// Same as the weekly summary for an inclusive date range written to fPath. For example, a
        /// three-day range gives nDays 3 with offsets 0, 1 and 2. If tEnd is before tStart, nDays
        /// is 0 or less, no file is read and nothing is written.
        /// </summary>
        public void SummrizeFlag(DateTime tStart, DateTime tEnd, string fPath)
        {
            tStart = tStart.Date;
            tEnd = tEnd.Date;

            int nDays = (tEnd - tStart).Days + 1;

            ReleaseBuffers();

            // Read end of day (EOD) points from daily flag first
            string fNameDayBefore = tStart.AddDays(-1).ToString("yyyyMMdd"); // Read it from prevous day's DailyFlag
            string filePathDailyFlg = Path.Combine(_FDirPqDailyFlg, fNameDayBefore + "R" + _RecIdStr + FNameSuffixPqDailyFlag);
            if (AddDailyPqFlagEOD(filePathDailyFlg, -1) != 0)
            {
                Share.WriteLine("ProcessPqFlagFile - No DailyFlg: " + fNameDayBefore + ". EOD status cannot be determined.", false, true);
            }

            // Compute the end-of-day state from daily flag
            ProcessEOD();

            // Process new flag
            string fileName, filePath;
            bool hasFile = false;
            for (int dayOffset = 0; dayOffset < nDays; dayOffset++)
            {
                fileName = tStart.AddDays(dayOffset).ToString("yyyyMMdd");
                filePath = Path.Combine(_FDirPqDailyFlg, fileName + "R" + _RecIdStr + FNameSuffixPqDailyFlag);
                if (AddDailyPqFlag(filePath, dayOffset, dayOffset == nDays - 1) == 0)
                    hasFile = true;
                else
                {
                    Share.WriteLine("ProcessFlag - No DailyFlg file: " + fileName + ".", false, true);
                }
            }

            // Write new summary flag file
            if (!hasFile)
                Share.WriteLine("ProcessFlag - No DailyFlg files found in the period " + tStart.ToString("yyyyMMdd") 
                                + " to " + tEnd.ToString("yyyyMMdd") + ". Summary flag fileis not created.", false, true);
            else
                WritePqFlagSummaryFile(fPath, tStart, tEnd);
        }

        /// <summary>
        /// Appends one daily file's rows to the summary lists. Time is parsed with dayOffset so
        /// every day shares the period's start as its base. Returns 1 if the file is missing and 0
        /// otherwise. Rows are appended in file order without reordering.
        /// </summary>
        private int AddDailyPqFlag(string filePath, int dayOffset, bool isSaveDipPending)
        {
            if (!File.Exists(filePath))
                return 1;

            using (StreamReader reader = new StreamReader(Share.OpenFileWithRetry(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if(string.IsNullOrWhiteSpace(line))
                        continue;

                    string[] words = line.Split(',');

                    if (words.Length < 5) // Should be 6
                    {
                        continue;
                    }

                    // EOD rows only repeat the day's final state for the next daily pass. In a
                    // summary they would duplicate points already read.
                    if (words[0] == "EOD")  // Ignore EOD lines from this type of file
                        continue;

                    TimeSpan time;
                    if (!AppMath.TryTimeStr2TimeSpan(words[0], out time, dayOffset))
                    {
                        continue;
                    }

                    int localTimeCode = Share.ParseTimeCode(words[1]);

                    string channelStr;

                    // channel numbers start with 1(Mat Index = 0)

                    if (words[2] == "Rec")   // Rec start or stop, written by WriteDailyPqFlagFile with Rec in the channel field
                    {
                        RecState recState = (words[4] == "Start" ? RecState.Start : RecState.Stop);
                        // Rec rows are only collected for WriteRecPqFlagSummaryTraceRows. They do
                        // not affect channel points.
                        RecStatePoints.Add(new RecStatePoint(time, localTimeCode, recState));
                        continue;
                    }
                    if (words.Length != 6)      // Should always have 6
                        continue;

                    // Valid Pq data
                    channelStr = words[2];
                    if (channelStr.Length < 2)
                    {
                        continue;
                    }

                    switch (channelStr[0])
                    {
                        case 'A':
                            {
                                int anCh;
                                if (AppMath.TryParseIntSimple(channelStr.Substring(1), out anCh))
                                {
                                    if (anCh >= PqFlagIndexOfAn.Length || anCh < 1)
                                    {
                                        Share.WriteToTrace("AddSumPqFlag - Analog channel number out of range: " + line);
                                        break;
                                    }
                                    int index = PqFlagIndexOfAn[anCh];
                                    if (index < 0)
                                    {
                                        Share.WriteToTrace("AddSumPqFlag - PQ Flag not enabled (PAR missmatch): " + line);
                                        continue;
                                    }
                                    char sync = words[3].Length == 1 ? words[3][0] : '-';
                                    char stateStr = words[4].Length == 1 ? words[4][0] : '-';
                                    PQ_STATE state = DSP_PC.GetPqState(stateStr);
                                    if(state == PQ_STATE.PQ_NONE)
                                    {
                                        Share.WriteToTrace("AddSumPqFlag - invalid state: " + line);
                                        break;
                                    }

                                    // A pending dip from a middle day is dropped because the next
                                    // day's file holds the same dip once it resolves. On the last
                                    // day nothing later exists, so the pending row is kept.
                                    if (state == PQ_STATE.PQ_DIP_PENDING && !isSaveDipPending)
                                    {
                                        continue;   // PQ_DIP_PENDING is not saved for intemidiate days, but saved for the end of period
                                    }

                                    PqFlagPoint pF = new PqFlagPoint(time, localTimeCode, sync, state);
                                    PqAnFlagPoints[index].Add(pF);
                                }
                                else
                                {
                                    Share.WriteToTrace("AddSumPqFlag - Invalid channel number: " + line);
                                }
                            }
                            break;
                        case 'L':
                            {
                                int lineCh;
                                if (AppMath.TryParseIntSimple(channelStr.Substring(1), out lineCh))
                                {
                                    // Line rows are taken as stored in the daily file rather than
                                    // recomputed from the phases.
                                    if (lineCh > PqLineFlagPoints.Length || lineCh < 1)
                                    {
                                        Share.WriteToTrace("AddSumPqFlag - Line-Group number out of range: " + line);
                                        break;
                                    }
                                    char sync = words[3].Length == 1 ? words[3][0] : '-';
                                    char stateStr = words[4].Length == 1 ? words[4][0] : '-';
                                    PQ_STATE state = DSP_PC.GetPqState(stateStr);
                                    if (state == PQ_STATE.PQ_NONE)
                                    {
                                        Share.WriteToTrace("AddSumPqFlag - Line-Group invalid state: " + line);
                                        break;
                                    }

                                    if (state == PQ_STATE.PQ_DIP_PENDING && !isSaveDipPending)
                                    {
                                        continue;   // PQ_DIP_PENDING is not saved for intemidiate days, but saved for the end of period
                                    }

                                    PqFlagPoint pF = new PqFlagPoint(time, localTimeCode, sync, state);
                                    PqLineFlagPoints[lineCh - 1].Add(pF);
                                }
                                else
                                {
                                    Share.WriteToTrace("AddSumPqFlag - Invalid Line-Group number: " + line);
                                }
                            }
                            break;
                        default:
                            Share.WriteToTrace("AddDetPqFlag - Invalid channel string: " + line);
                            break;
                    }
                }
            }
            return 0;
        }

        internal static string FormatDateForOutput(DateTime dt)
        {
            // The pattern contains a comma, so one call fills both the date and the time column of
            // the summary CSV.
            return dt.ToString("MM/dd/yyyy,HH:mm:ss.ffffff");
        }

        internal static string SanitizeCsvDesc(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Double quotes are replaced so the description cannot close the quoted CSV field
            // early. Null or empty input gives an empty string.
            return s.Replace('"', '_');
        }

        /// <summary>
        /// Writes a title line, then a count table of one row per analog slot and per line with
        /// points, then event rows for the same channels, then recording-stop rows. Channels
        /// without points are left out of both tables.
        /// </summary>
        private void WritePqFlagSummaryFile(string weekFlgFilePath, DateTime tStart, DateTime tEnd)
        {
            // t0: Date of the first day of the report; used as trace base for state row offsets
            DateTime t0 = tStart;

            using (StreamWriter writer = new StreamWriter(Share.OpenFileWithRetry(weekFlgFilePath, FileMode.Create, FileAccess.Write, FileShare.Read)))
            {
                string weekStr = t0.ToString("MM/dd/yyyy");
                string weekEndStr = tEnd.ToString("MM/dd/yyyy");

                writer.WriteLine("PQ Flag Summary for: " + weekStr + " - " + weekEndStr);
                writer.WriteLine("");
                writer.WriteLine("Channel,Desc,Dip,Swell,Interruption,RVC");

                // Summary table rows: one line per channel with per-state occurrence counts
                for (int i = 0; i < PqFlagAn.Length; i++)
                {
                    List<PqFlagPoint> aPqPoints = PqAnFlagPoints[i];
                    if (aPqPoints == null || aPqPoints.Count == 0) continue;

                    int channel = PqFlagAn[i];
                    string desc = SanitizeCsvDesc(_Par.Rec.a[channel - 1].adesc);
                    var counts = CountStatesPerChannel(aPqPoints);

                    writer.WriteLine($"A{channel},\"{desc}\",{counts.Dip},{counts.Swell},{counts.Interruption},{counts.Rvc}");
                }

                for (int i = 0; i < PqLineFlagPoints.Length; i++)
                {
                    var linePoints = PqLineFlagPoints[i];
                    if (linePoints == null || linePoints.Count == 0) continue;

                    int channel = i + 1;
                    string desc = SanitizeCsvDesc(_Par.Rec.pql[i].LineName ?? "");
                    var counts = CountStatesPerChannel(linePoints);

                    writer.WriteLine($"L{channel},\"{desc}\",{counts.Dip},{counts.Swell},{counts.Interruption},{counts.Rvc}");
                }

                writer.WriteLine("");
                writer.WriteLine("Channel,Desc,Start_Date,Start_Time,Start_Local_Time_Code,End_Date,End_Time,End_Local_Time_Code,Sync,State");

                for (int i = 0; i < PqFlagAn.Length; i++)
                {
                    List<PqFlagPoint> aPqPoints = PqAnFlagPoints[i];
                    if (aPqPoints == null || aPqPoints.Count == 0) continue;

                    int channel = PqFlagAn[i];
                    string desc = SanitizeCsvDesc(_Par.Rec.a[channel - 1].adesc ?? "");
                    WritePqFlagSummaryTraceRows(writer, $"A{channel}", desc, aPqPoints, t0);
                }

                for (int i = 0; i < PqLineFlagPoints.Length; i++)
                {
                    List<PqFlagPoint> linePoints = PqLineFlagPoints[i];
                    if (linePoints == null || linePoints.Count == 0) continue;

                    int lineNum = i + 1;
                    string desc = SanitizeCsvDesc(_Par.Rec.pql[i].LineName ?? "");
                    WritePqFlagSummaryTraceRows(writer, $"L{lineNum}", desc, linePoints, t0);
                }

                WriteRecPqFlagSummaryTraceRows(writer, t0, RecStatePoints);
            }
        }

        /// <summary>
        /// Per-channel event counts for the summary table.
        /// </summary>
        private struct SummaryCounts { public int Dip, Swell, Interruption, Rvc; }

        // Count occourence of states per channel in summary flag file
        private static SummaryCounts CountStatesPerChannel(List<PqFlagPoint> points)
        {
            var c = new SummaryCounts();
            for (int j = 0; j < points.Count; j++)
            {
                PqFlagPoint cur = points[j];
                PqFlagPoint next = j + 1 < points.Count ? points[j + 1] : null;
                if (cur.State == PQ_STATE.PQ_NONE || cur.State == PQ_STATE.PQ_NORMAL) continue;
                if (cur.State == PQ_STATE.PQ_DIP_PENDING || next == null) continue;
                if (cur.State == PQ_STATE.PQ_DIP) c.Dip++;
                else if (cur.State == PQ_STATE.PQ_SWELL) c.Swell++;
                else if (cur.State == PQ_STATE.PQ_INTERRUPT) c.Interruption++;
                else if (cur.State == PQ_STATE.PQ_RVC) c.Rvc++;
            }
            return c;
        }

        // Start times are offsets from the report start date (00:00:00 of t0), same base for analog and line rows
        private static void WritePqFlagSummaryTraceRows(StreamWriter writer, string channel, string desc, List<PqFlagPoint> points, DateTime t0)
        {
            if (points == null || points.Count == 0) return;

            for (int j = 0; j < points.Count; j++)
            {
                PqFlagPoint cur = points[j];
                PqFlagPoint next = j + 1 < points.Count ? points[j + 1] : null;
                if (cur.State == PQ_STATE.PQ_NONE || cur.State == PQ_STATE.PQ_NORMAL) continue;
                // Point times are offsets from the period start, so adding them to t0 gives
                // absolute times. A negative carried offset lands on the day before.
                DateTime absTime = t0 + cur.Time;
                string startDate = FormatDateForOutput(absTime);
                string startTime = Share.TimeCodeToString(cur.TimeCode);
                // With no next point, "," plus an empty time code fills the three end columns, so
                // the row keeps the header's column count.
                string endDate = ",";
                string endTime = "";
                if (next != null)
                {
                    DateTime absTimeNext = t0 + next.Time;
                    endDate = FormatDateForOutput(absTimeNext);
                    endTime = Share.TimeCodeToString(next.TimeCode);
                }
                char sync = cur.Sync;
                char state = DSP_PC.PqFlagStateChar[(int)cur.State];
                writer.WriteLine($"{channel},\"{desc}\",{startDate},{startTime},{endDate},{endTime},{sync},{state}");
            }
        }

        /// <summary>
        /// Writes one Stop row per recording stop, spanning from the stop to the next recorded
        /// point, usually the following start. Start points produce no row of their own.
        /// </summary>
        internal static void WriteRecPqFlagSummaryTraceRows(StreamWriter writer, DateTime t0, List<RecStatePoint> recPoints)
        {
            if (recPoints == null || recPoints.Count == 0) return;
            for (int j = 0; j < recPoints.Count; j++)
            {
                RecStatePoint cur = recPoints[j];
                RecStatePoint next = j + 1 < recPoints.Count ? recPoints[j + 1] : null;
                if (cur.State == RecState.Start) continue;

                DateTime curTime = t0 + cur.Time;
                string curDate = FormatDateForOutput(curTime);
                string curTimeStr = Share.TimeCodeToString(cur.TimeCode);
                string nextDate = ",";
                string nextTime = "";
                if (next != null)
                {
                    DateTime nextDt = t0 + next.Time;
                    nextDate = FormatDateForOutput(nextDt);
                    nextTime = Share.TimeCodeToString(next.TimeCode);
                }
                writer.WriteLine("Rec,," + curDate + "," + curTimeStr + "," + nextDate + "," + nextTime + ",-,Stop");
            }

        }

        /// <summary>
        /// Actions used by ProcessRawPqFlag's transition table. P1 is the open candidate
        /// (pqFlagPoint1) and P0 is the new point. SaveAll writes both. The Ignore variants replace
        /// the candidate with the new point at the candidate's time, writing it or keeping it open.
        /// SaveP1BufferP0 writes the candidate and keeps the new point open.
        /// </summary>
        private enum SaveState : int
        {
            SaveNone = 0,
            SaveAll = 1,
            IgnoreP1BufferP0 = 2,
            IgnoreP1SaveP0 = 3,
            SaveP1BufferP0 = 4
        }

        
        // Internal states
        private PQ_STATE[] _anFlagState;
        /// <summary>
        /// Current state per slot and per line. ProcessEOD seeds these and InsertPqLineFlag updates
        /// them while line rows are derived.
        /// </summary>
        private PQ_STATE[] _lineFlagState;
        /// <summary>
        /// Last sync character seen for each phase of each line. These are created once in the
        /// constructor and not reset between passes.
        /// </summary>
        private LineFlagAnSync[] _lineFlagAnSync;

        /// <summary>
        /// Each field starts at '-', so a line counts as synchronized only after all three phases
        /// have reported S.
        /// </summary>
        private class LineFlagAnSync
        {
            public char a, b, c;

            public LineFlagAnSync()
            {
                a = '-';
                b = '-';
                c = '-';
            }
        }
    }
}
