/*
 * Tests MainService's PQ flag jobs on files it reads, written into a fresh temporary recorder
 * folder for each test. Row, WriteRaw and WriteRvc build one day's raw and RVC flag files.
 * WriteFault builds a binary COMTRADE fault record, and RvcRuns reads back which samples keep the
 * T5 bit. Each job is run directly, or through the window's timer, and its output files are
 * compared line by line. The theories pin single rules: how states merge, how RVC rows join, and
 * which bit runs survive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaldeRia;
using RaldeRia.Services;
using Xunit;

/// <summary>
/// The PQ flag jobs on recorder files written here in the formats PqFlag and PostProcessFaults
/// read. Raw flag rows are "HHmmss.ffffff,time code,A#,sync,state,"desc"", recorder rows
/// "HHmmss.ffffff,time code,Rec,-,Start|Stop", RVC rows "A#,start,end,time code,sync,record". The
/// sample PAR flags A1-A3 (Bus VA-VC), line group L1 and has its RVC trigger (T5) on A1.
/// </summary>
public class PqFlagJobs : IDisposable
{
    // The daily task runs at 5 o'clock; this one is a Sunday, so the weekly summary runs too.
    private static readonly DateTime Sunday = new DateTime(2026, 12, 13, 5, 0, 0);
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and its own copy
    /// of R01.par.
    /// </summary>
    private readonly Env env = new Env();

    public void Dispose()
    {
        // Closes the window if Start showed one, then deletes the temporary folder.
        env.Dispose();
    }

    /// <summary>"010002.5 A1 N U" gives 010002.500000,-5,A1,U,N,"Bus VA" (sync S when left out).</summary>
    private static string Row(string s)
    {
        // Words are time, channel, state and an optional sync; the state comes before the sync in
        // the input but after it in the row.
        string[] w = s.Split(' ');
        // A time with a fraction is padded to six digits, so "010002.5" gives "010002.500000"; one
        // without a fraction gets ".000000".
        string time = w[0].Contains(".") ? w[0].PadRight(13, '0') : w[0] + ".000000";
        // "100500 Rec Start" gives "100500.000000,-5,Rec,-,Start"; recorder rows have no sync and
        // no description.
        if (w[1] == "Rec") return $"{time},-5,Rec,-,{w[2]}";
        // The digit after the channel's letter picks the description, so only A1 to A3 can be
        // written.
        string desc = new[] { "Bus VA", "Bus VB", "Bus VC" }[w[1][1] - '1'];
        return $"{time},-5,{w[1]},{(w.Length > 3 ? w[3] : "S")},{w[2]},\"{desc}\"";
    }

    /// <summary>
    /// Named by the flag day as yyyyMMdd, followed by "R01RawFlag.csv", with the header line first.
    /// </summary>
    private static void WriteRaw(MainService s, DateTime day, params string[] rows) =>
        File.WriteAllLines(Path.Combine(s.FDirPqRawFlg, $"{day:yyyyMMdd}R01RawFlag.csv"),
                           new[] { "Time,Local_Time_Code,Channel,Sync,State,Desc" }.Concat(rows.Select(Row)));

    /// <summary>
    /// RVC rows are written as given, with no header line.
    /// </summary>
    private static void WriteRvc(MainService s, DateTime day, params string[] rows) =>
        File.WriteAllLines(Path.Combine(s.FDirPqRawFlg, $"{day:yyyyMMdd}R01RvcFlag.csv"), rows);

    /// <summary>
    /// Reads the file the daily job wrote for day.
    /// </summary>
    private static string[] Daily(MainService s, DateTime day) =>
        File.ReadAllLines(Path.Combine(s.FDirPqDailyFlg, $"{day:yyyyMMdd}R01DailyFlag.csv"));

    /// <summary>
    /// Recorder fault record PR01F0001 in DrvData: COMTRADE cfg (6 analogs with multiplier 0.01,
    /// 32 digitals whose last 30 are the PAR's trigger bits, 960 samples/s at 60 Hz, BINARY, and
    /// the recorder's clock line last) and its dat (sample number, time, 6 int16, two 16-bit
    /// digital words). A1 is a 120 V sine, at half voltage for 240 samples from dipAt. rvcBits are
    /// the samples whose T5 bit (digital 7) the recorder set; digital 1 is set at sample 5.
    /// </summary>
    private static void WriteFault(string dir, int dipAt, params int[] rvcBits)
    {
        // 38 channels in total: 6 analog and 32 digital, matching ##A + ##D.
        var cfg = new List<string> { "Station A,1,1999", "38,6A,32D" };
        // Multiplier 0.01 turns the int16 samples into volts; fields 10 and 11 are the primary and
        // secondary ratios.
        for (int a = 1; a <= 6; a++) cfg.Add($"{a},A{a},A,,V,0.01,0,0,-32767,32767,115,200,P");
        for (int d = 1; d <= 32; d++) cfg.Add($"{d},D{d},,,0");
        // 960 samples/s ending at sample 2880 makes 3 s, starting at 08:00:00 with the trigger at
        // 08:00:01. The lines after BINARY are kept, so the rewrite can be checked as leaving the
        // cfg text unchanged.
        cfg.AddRange(new[] { "60", "1", "960,2880", "12/12/2026,08:00:00.000000", "12/12/2026,08:00:01.000000",
                             "BINARY", "1", "-5,-5", "0,0", "1,100,0,-5,0" });
        File.WriteAllLines(Path.Combine(dir, "PR01F0001.cfg"), cfg);
        // Each row has 4 + 4 + 6 × 2 + 2 × 2 = 24 bytes, the row size RvcRuns steps by.
        using (var w = new BinaryWriter(File.Create(Path.Combine(dir, "PR01F0001.dat"))))
            for (int i = 0; i < 2880; i++)
            {
                w.Write(i + 1);
                // Microseconds from the start: sample 960 gives 1000000.
                w.Write((int)(i * 1e6 / 960));
                // A dip lasts 240 samples, 0.25 s at 960 samples/s.
                double amp = i >= dipAt && i < dipAt + 240 ? 0.5 : 1;
                // 16970 × 0.01 = 169.7 V peak, about 120 V RMS. Dividing by 16 gives 16 samples
                // per cycle, which is 60 Hz at 960 samples/s.
                w.Write((short)(amp * 16970 * Math.Sin(2 * Math.PI * i / 16)));
                for (int a = 2; a <= 6; a++) w.Write((short)0);
                // First digital word: bit 6 (0x40) is digital 7, the T5 bit, and bit 0 is digital
                // 1.
                w.Write((short)((rvcBits.Contains(i) ? 0x40 : 0) | (i == 5 ? 1 : 0)));
                // The second word holds digitals 17 to 32, all left clear.
                w.Write((short)0);
            }
    }

    /// <summary>Runs of samples with T5's bit set in a rewritten record, as "first-last".</summary>
    private static string[] RvcRuns(string dat)
    {
        byte[] d = File.ReadAllBytes(dat);
        var runs = new List<int[]>();
        for (int i = 0; i < d.Length / 24; i++)
        {
            // Byte 20 is the low byte of the first digital word (8 header bytes plus 12 analog
            // bytes), which holds the T5 bit.
            if ((d[i * 24 + 20] & 0x40) == 0) continue;
            // A set sample right after the current run extends it; any gap starts a new run. Bits
            // left only at 1000 and 1400 therefore read as two runs unless the rewrite filled the
            // samples between them.
            if (runs.Count > 0 && runs[runs.Count - 1][1] == i - 1) runs[runs.Count - 1][1] = i;
            else runs.Add(new[] { i, i });
        }
        return runs.Select(r => $"{r[0]}-{r[1]}").ToArray();
    }

    // ---- the jobs ----

    [Fact]
    public void DailyTask_WritesYesterdaysDailyFlagFile()
    {
        MainService s = env.Service();
        // The end-of-day states of 12/11 are all Normal, and the 12/12 processing starts from
        // them.
        File.WriteAllLines(Path.Combine(s.FDirPqDailyFlg, "20261211R01DailyFlag.csv"), new[] {
            "EOD,A1,100000.000000,-5,S,N,\"Bus VA\"", "EOD,A2,100000.000000,-5,S,N,\"Bus VB\"",
            "EOD,A3,100000.000000,-5,S,N,\"Bus VC\"", "EOD,L1,100000.000000,-5,S,N,\"Line 1\"" });
        // The day before Sunday, 12/12. A2's dip is unsynced, so L1, which takes A2's dip, is
        // unsynced too.
        WriteRaw(s, Sunday.AddDays(-1), "010000 A1 D", "010000 A2 D U", "010000 A3 D", "010002.5 A1 N", "010002.5 A2 N",
                 "010002.5 A3 N", "100000 Rec Stop", "100500 Rec Start", "235900 A2 D");
        // The RVC becomes an R row and then an N row on A1 and L1 at its start and end.
        WriteRvc(s, Sunday.AddDays(-1), "A1,120000.000000,120000.050000,-5,S,F0001");

        s.MainPqFlag.ProcessYesterdayPqFlagFile(Sunday);

        // Changes are sorted by time and followed by a blank line and the end-of-day section. The
        // 23:59 dip, still open at midnight, is written as a lowercase d.
        Assert.Equal(new[] {
            "Time,Local_Time_Code,Channel,Sync,State,Desc",
            "010000.000000,-5,A1,S,D,\"Bus VA\"", "010000.000000,-5,L1,U,D,\"Line 1\"",
            "010000.000000,-5,A2,U,D,\"Bus VB\"", "010000.000000,-5,A3,S,D,\"Bus VC\"",
            "010002.500000,-5,A1,S,N,\"Bus VA\"", "010002.500000,-5,A2,S,N,\"Bus VB\"",
            "010002.500000,-5,A3,S,N,\"Bus VC\"", "010002.500000,-5,L1,S,N,\"Line 1\"",
            "100000.000000,-5,Rec,-,Stop", "100500.000000,-5,Rec,-,Start",
            "120000.000000,-5,A1,S,R,\"Bus VA\"", "120000.000000,-5,L1,S,R,\"Line 1\"",
            "120000.050000,-5,A1,S,N,\"Bus VA\"", "120000.050000,-5,L1,S,N,\"Line 1\"",
            "235900.000000,-5,A2,S,d,\"Bus VB\"", "235900.000000,-5,L1,S,d,\"Line 1\"",
            "", "EOD_Indicator,Channel,Time,Local_Time_Code,Sync,State,Desc",
            "EOD,A1,120000.050000,-5,S,N,\"Bus VA\"",
            "EOD,A2,010002.500000,-5,S,N,\"Bus VB\"", "EOD,A2,235900.000000,-5,S,d,\"Bus VB\"",
            "EOD,A3,010002.500000,-5,S,N,\"Bus VC\"", "EOD,L1,235900.000000,-5,S,d,\"Line 1\"" }, Daily(s, Sunday.AddDays(-1)));
    }

    [Fact]
    public void WeeklyTask_OnSunday_SummarizesTheWeeksDailyFiles()
    {
        MainService s = env.Service();
        // 12/7 is the Monday of the week summarized. A1's dip lasts 1 s.
        WriteRaw(s, new DateTime(2026, 12, 7), "000000 A1 N", "000000 A2 N", "000000 A3 N", "080000 A1 D", "080001 A1 N");
        // The recorder stops at 14:00 and restarts at 15:00; the summary pairs the two rows.
        WriteRaw(s, new DateTime(2026, 12, 10), "090000 A2 S", "090003 A2 N", "140000 Rec Stop", "150000 Rec Start");
        WriteRvc(s, new DateTime(2026, 12, 12), "A1,120000.000000,120000.050000,-5,S,F0001");
        // The daily job runs at 5 o'clock for each day up to Sunday, so each day has processed the
        // day before it.
        for (DateTime day = new DateTime(2026, 12, 7, 5, 0, 0); day <= Sunday; day = day.AddDays(1))
            s.MainPqFlag.ProcessYesterdayPqFlagFile(day);

        var when = new MainService.CPqDateTime(Sunday);
        Assert.True(when.IsSundayToday);
        // The summary file is named after that Sunday, 12/06, and covers 12/06 to 12/12.
        s.MainWeeklyPqFlag.SummrizeOneWeekFlag(when.TLastSunday);

        string[] sum = File.ReadAllLines(Path.Combine(s.FDirPqWeeklySum, "20261206R01WeeklySummary.csv"));
        Assert.Equal("PQ Flag Summary for: 12/06/2026 - 12/12/2026", sum[0]);
        // The counts are Dip, Swell, Interruption and RVC. L1 counts A1's dip and RVC as well as
        // A2's swell.
        Assert.Equal(new[] { "A1,\"Bus VA\",1,0,0,1", "A2,\"Bus VB\",0,1,0,0", "A3,\"Bus VC\",0,0,0,0", "L1,\"Line 1\",1,1,0,1" },
                     sum.Skip(3).Take(4));
        Assert.Contains("A2,\"Bus VB\",12/10/2026,09:00:00.000000,-5,12/10/2026,09:00:03.000000,-5,S,S", sum);
        // The recorder's stop row comes last, ending at the matching start.
        Assert.Equal("Rec,,12/10/2026,14:00:00.000000,-5,12/10/2026,15:00:00.000000,-5,-,Stop", sum.Last());
    }

    [Fact]
    public void SavePqFlagSummary_WritesTheChosenDays_AndNothingWhenEndIsBeforeStart()
    {
        MainService s = env.Service();
        // An interruption from 01:00 to 01:05, then the recorder stops at noon.
        WriteRaw(s, new DateTime(2026, 12, 9), "000000 A1 N", "010000 A1 I", "010500 A1 N", "120000 Rec Stop");
        WriteRaw(s, new DateTime(2026, 12, 10), "000000 Rec Start", "020000 A1 S", "020001 A1 N");
        // Each call processes the day before the given 5 o'clock, here 12/9 and then 12/10.
        s.MainPqFlag.ProcessYesterdayPqFlagFile(new DateTime(2026, 12, 10, 5, 0, 0));
        s.MainPqFlag.ProcessYesterdayPqFlagFile(new DateTime(2026, 12, 11, 5, 0, 0));
        string path = Path.Combine(s.FDirPqCustomeFlg, "20261209_20261210_PQFlagSummary.csv");

        // A start after the end writes no file.
        s.CustomePqFlag.SummrizeFlag(new DateTime(2026, 12, 10), new DateTime(2026, 12, 9), path);
        Assert.False(File.Exists(path));

        s.CustomePqFlag.SummrizeFlag(new DateTime(2026, 12, 9), new DateTime(2026, 12, 10), path);
        // The stop row ends at the Start at 00:00 on 12/10, the first row of the next day.
        Assert.Equal(new[] {
            "PQ Flag Summary for: 12/09/2026 - 12/10/2026", "", "Channel,Desc,Dip,Swell,Interruption,RVC",
            "A1,\"Bus VA\",0,1,1,0", "",
            "Channel,Desc,Start_Date,Start_Time,Start_Local_Time_Code,End_Date,End_Time,End_Local_Time_Code,Sync,State",
            "A1,\"Bus VA\",12/09/2026,01:00:00.000000,-5,12/09/2026,01:05:00.000000,-5,S,I",
            "A1,\"Bus VA\",12/10/2026,02:00:00.000000,-5,12/10/2026,02:00:01.000000,-5,S,S",
            "Rec,,12/09/2026,12:00:00.000000,-5,12/10/2026,00:00:00.000000,-5,-,Stop" }, File.ReadAllLines(path));
    }

    [Fact]
    public void FaultRecord_EveryFifthSecond_IsRewrittenWithItsRvcFlagged()
    {
        // The window's Load initializes the service that the timer uses.
        MainForm form = env.Start(env.Inf());
        MainService s = Env.Get<MainService>(form, "m_service");
        // The T5 bits at 1000 and 1400 are 400 samples apart, under one second, so they form one
        // run. The bit at 2600 lies inside the dip from 2480 to 2719 and is cleared.
        WriteFault(s.FDirDrvData, 2480, 1000, 1400, 2600);
        string cfg = File.ReadAllText(Path.Combine(s.FDirDrvData, "PR01F0001.cfg"));
        string rvcFile = Path.Combine(s.FDirPqRawFlg, "20261212R01RvcFlag.csv");
        // An existing row in the day's RVC file must survive; the new row is appended after it.
        File.WriteAllText(rvcFile, "A1,070000.000000,070001.000000,-5,S,F0000\r\n");

        Env.Set(form, "BeatCounter5s", 0);
        // The first four ticks leave the record in place, as checked at the top of each pass, so
        // it is handled only on the fifth.
        for (int tick = 1; tick <= 5; tick++)
        {
            Assert.True(File.Exists(Path.Combine(s.FDirDrvData, "PR01F0001.cfg")));
            Env.Set(form, "Beat", 10);
            Env.Click(form, "timer_Main_Tick");
        }

        // The rewritten record drops the leading P from its name.
        Assert.Equal(new[] { "R01F0001.cfg", "R01F0001.dat" }, Directory.GetFiles(s.FDirDrvData).Select(Path.GetFileName).OrderBy(n => n));
        // The backup copy taken while rewriting is removed once the rewrite succeeds.
        Assert.Empty(Directory.GetFiles(s.FDirHelperDatBackup));
        Assert.Equal(cfg, File.ReadAllText(Path.Combine(s.FDirDrvData, "R01F0001.cfg")));
        Assert.Equal(new[] { "1000-1400" }, RvcRuns(Path.Combine(s.FDirDrvData, "R01F0001.dat")));
        // The start is 08:00:00 + 1000/960 s = 080001.041667, and the end is the sample after the
        // run, 1401/960 s = 080001.459375.
        Assert.Equal(new[] { "A1,070000.000000,070001.000000,-5,S,F0000", "A1,080001.041667,080001.459375,-5,S,F0001" },
                     File.ReadAllLines(rvcFile));
    }

    [Fact]
    public void FlagRetention_DeletesTheOldestFilesBeyondTheParsDays()
    {
        string par = Path.Combine(env.Setup, "R01.par");
        string[] lines = File.ReadAllLines(par);
        string[] header = lines[0].Substring("Header=".Length).Split(',');
        // Header field 51 is PQFlagDays; 2 keeps 3 raw, RVC and daily files each.
        header[51] = "2";   // PQFlagDays: 3 raw, RVC and daily files
        header[52] = "7";   // PQWeeklyFlagDays: 2 weekly summaries
        lines[0] = "Header=" + string.Join(",", header);
        File.WriteAllLines(par, lines);
        MainService s = env.Service();

        var made = new List<string>();
        // Five days of each of the four kinds are made, in the order kept is compared in.
        for (int day = 1; day <= 5; day++)
            foreach (string f in new[] { Path.Combine(s.FDirPqRawFlg, $"2026120{day}R01RawFlag.csv"), Path.Combine(s.FDirPqRawFlg, $"2026120{day}R01RvcFlag.csv"),
                                         Path.Combine(s.FDirPqDailyFlg, $"2026120{day}R01DailyFlag.csv"), Path.Combine(s.FDirPqWeeklySum, $"2026110{day}R01WeeklySummary.csv") })
            {
                File.WriteAllText(f, "");
                // Write times run from 12/1 to 12/5, so the files written first are deleted,
                // whatever the weekly names say.
                File.SetLastWriteTime(f, new DateTime(2026, 12, day));
                made.Add(f);
            }
        // This file belongs to recorder R02, so retention leaves it alone.
        File.WriteAllText(Path.Combine(s.FDirPqRawFlg, "20261201R02RawFlag.csv"), "");

        s.DeleteOldPqFlagFiles();

        string[] kept = made.Where(File.Exists).Select(Path.GetFileName).ToArray();
        Assert.Equal(new[] { "20261203R01RawFlag.csv", "20261203R01RvcFlag.csv", "20261203R01DailyFlag.csv",
                             "20261204R01RawFlag.csv", "20261204R01RvcFlag.csv", "20261204R01DailyFlag.csv", "20261104R01WeeklySummary.csv",
                             "20261205R01RawFlag.csv", "20261205R01RvcFlag.csv", "20261205R01DailyFlag.csv", "20261105R01WeeklySummary.csv" }, kept);
        Assert.True(File.Exists(Path.Combine(s.FDirPqRawFlg, "20261201R02RawFlag.csv")));
    }

    // ---- the rules they rest on ----

    /// <summary>A1's daily rows from one day's raw and RVC rows; A1 starts the day Normal.</summary>
    [Theory]
    [InlineData(new[] { "010000 A1 D", "010005 A1 I", "010100 A1 N" }, new string[0],
                new[] { "010000.000000 I", "010100.000000 N" })]                       // a dip growing into an interruption starts it
    [InlineData(new[] { "010000 A1 D", "010001 A1 D", "010002 A1 N" }, new string[0],
                new[] { "010000.000000 D", "010002.000000 N" })]                       // a repeated state keeps the first start
    [InlineData(new[] { "010000.1 A1 D", "010002 A1 N" }, new[] { "A1,010000.000000,010001.000000,-5,S,F1" },
                new[] { "010000.000000 D", "010001.000000 N" })]                       // a dip after an RVC takes the RVC's start
    [InlineData(new[] { "010000.1 A1 S", "010002 A1 N" }, new[] { "A1,010000.000000,010001.000000,-5,S,F1" },
                new[] { "010000.000000 S", "010001.000000 N" })]                       // so does a swell, saved at once; the RVC's end ends it
    [InlineData(new string[0], new[] { "A1,010000.000000,010010.000000,-5,S,F1", "A1,010005.000000,010020.000000,-5,S,F2" },
                new[] { "010000.000000 R", "010020.000000 N" })]                       // overlapping RVC rows join
    [InlineData(new string[0], new[] { "A1,010010.000000,010020.000000,-5,S,F1", "A1,010005.000000,010015.000000,-5,S,F2" },
                new[] { "010005.000000 R", "010020.000000 N" })]                       // so do they when the later row starts first
    [InlineData(new[] { "010000 A1 I", "010001 A1 D", "010002 A1 N" }, new string[0],
                new[] { "010000.000000 I", "010002.000000 N" })]                       // a dip after an interruption is dropped
    public void FlagStateChanges(string[] raw, string[] rvc, string[] expectedA1)
    {
        MainService s = env.Service();
        DateTime day = Sunday.AddDays(-1);
        // Each case starts the day with A1 Normal at midnight.
        WriteRaw(s, day, new[] { "000000 A1 N" }.Concat(raw).ToArray());
        if (rvc.Length > 0) WriteRvc(s, day, rvc);

        s.MainPqFlag.ProcessYesterdayPqFlagFile(Sunday);

        // Only A1 rows before the blank line are compared, as time and state (fields 0 and 4).
        Assert.Equal(new[] { "000000.000000 N" }.Concat(expectedA1),
                     Daily(s, day).TakeWhile(l => l != "").Where(l => l.Contains(",A1,")).Select(l => l.Split(',')[0] + " " + l.Split(',')[4]));
    }

    [Fact]
    public void DipOverMidnight_IsPendingUntilItEnds_AndCountedOnceWithItsWholeDuration()
    {
        MainService s = env.Service();
        // The dip starts at 23:59 on 12/9 and ends at 00:05 on 12/10, and a swell opens at 00:06
        // and never ends.
        WriteRaw(s, new DateTime(2026, 12, 9), "000000 A1 N", "235900 A1 D");
        WriteRaw(s, new DateTime(2026, 12, 10), "000500 A1 N", "000600 A1 S");
        for (int day = 10; day <= 11; day++) s.MainPqFlag.ProcessYesterdayPqFlagFile(new DateTime(2026, 12, day, 5, 0, 0));

        Assert.Contains("235900.000000,-5,A1,S,d,\"Bus VA\"", Daily(s, new DateTime(2026, 12, 9)));
        Assert.Equal(new[] { "EOD,A1,000000.000000,-5,S,N,\"Bus VA\"", "EOD,A1,235900.000000,-5,S,d,\"Bus VA\"" },
                     Daily(s, new DateTime(2026, 12, 9)).Where(l => l.StartsWith("EOD,A1")));
        // 12/10's file starts, after its header, with the carried dip marked "-1|".
        Assert.Equal("-1|235900.000000,-5,A1,S,D,\"Bus VA\"", Daily(s, new DateTime(2026, 12, 10))[1]);

        string path = Path.Combine(env.Root, "sum.csv");
        s.CustomePqFlag.SummrizeFlag(new DateTime(2026, 12, 9), new DateTime(2026, 12, 10), path);
        string[] sum = File.ReadAllLines(path);
        // Only the dip is counted, once, although it spans two daily files.
        Assert.Equal("A1,\"Bus VA\",1,0,0,0", sum[3]);   // the open swell at the end is not counted
        Assert.Contains("A1,\"Bus VA\",12/09/2026,23:59:00.000000,-5,12/10/2026,00:05:00.000000,-5,S,D", sum);
        // The still-open swell has empty end fields.
        Assert.Equal("A1,\"Bus VA\",12/10/2026,00:06:00.000000,-5,,,,S,S", sum.Last());

        // A period ending while the dip is pending keeps it, uncounted and without an end.
        s.CustomePqFlag.SummrizeFlag(new DateTime(2026, 12, 9), new DateTime(2026, 12, 9), path);
        sum = File.ReadAllLines(path);
        // Nothing is counted for a period ending while the dip is still pending.
        Assert.Equal("A1,\"Bus VA\",0,0,0,0", sum[3]);
        Assert.Equal("A1,\"Bus VA\",12/09/2026,23:59:00.000000,-5,,,,S,d", sum.Last());
    }

    /// <summary>T5 bits less than a second apart are one run; a run near a dip or swell is cleared.</summary>
    [Theory]
    [InlineData(9999, new[] { 1000, 1400 }, new[] { "1000-1400" }, new[] { "A1,080001.041667,080001.459375,-5,S,F0001" })]
    [InlineData(9999, new[] { 1000, 2000 }, new[] { "1000-1000", "2000-2000" },
                new[] { "A1,080001.041667,080001.042708,-5,S,F0001", "A1,080002.083333,080002.084375,-5,S,F0001" })]
    [InlineData(1800, new[] { 1000, 1400 }, new string[0], new string[0])]             // the dip is within a second after the run
    [InlineData(9999, new[] { 0, 100 }, new[] { "0-100" }, new string[0])]             // a run already on at the start gets no row
    public void RvcBitMerge(int dipAt, int[] bits, string[] expectedRuns, string[] expectedRows)
    {
        MainService s = env.Service();
        WriteFault(s.FDirDrvData, dipAt, bits);

        // The record is rewritten directly, without waiting for the window's timer.
        s.PostProcessFaults();

        Assert.Equal(expectedRuns, RvcRuns(Path.Combine(s.FDirDrvData, "R01F0001.dat")));
        string rvcFile = Path.Combine(s.FDirPqRawFlg, "20261212R01RvcFlag.csv");
        // A missing RVC file counts as no rows.
        Assert.Equal(expectedRows, File.Exists(rvcFile) ? File.ReadAllLines(rvcFile) : new string[0]);
    }

    [Fact]
    public void FaultRecord_NotBinary_StaysInBackup()
    {
        MainService s = env.Service();
        WriteFault(s.FDirDrvData, 9999, 1000);
        string cfg = Path.Combine(s.FDirDrvData, "PR01F0001.cfg");
        // Any non-binary file type is refused; ASCII is used here.
        File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("BINARY", "ASCII"));

        s.PostProcessFaults();

        Assert.Empty(Directory.GetFiles(s.FDirDrvData));
        // Both files of the record stay in the backup under their P names.
        Assert.Equal(2, Directory.GetFiles(s.FDirHelperDatBackup, "PR01F0001.*").Length);
        // The reason is written to the trace file in the Setup folder.
        Assert.Contains("Data File Type is not BINARY (ASCII)", File.ReadAllText(Path.Combine(env.Setup, "HTrace01.wri")));
    }
}
