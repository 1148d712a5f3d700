using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoVo;
using RaldeRia;
using SolmeTo.PowerQuality;
using SolmeTo.PowerQuality.Comtrade;
using SolmeTo.PowerQuality.Reporting.Html;
using Xunit;

/// <summary>
/// The harmonic jobs as the window's daily task (5 o'clock) runs them, on the recorder's 3 s
/// harmonic COMTRADE files written here: 50 float32 columns (orders 2 to 50, then the total
/// distortion), 28800 rows a day.
/// </summary>
public class HarmonicJobs : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own environment.
    /// </summary>
    private readonly Env env = new Env();
    private readonly string al17 = Path.Combine(Env.BaseDir, "Al17.cmd");

    /// <summary>
    /// Al17.cmd is removed before and after each test, so a test that finds it knows its own run
    /// wrote it.
    /// </summary>
    public HarmonicJobs() { File.Delete(al17); }

    public void Dispose()
    {
        File.Delete(al17);
        env.Dispose();
    }

    private string Pq => Path.Combine(env.Data, "PQData");
    private string Reports => Path.Combine(Pq, "PQReport");

    /// <summary>
    /// Yesterday's 3 s file of a channel: 0.5 % on every order, 2 % on order 5 and 3 % total; order
    /// 5 is at 8 % from 01:00 for spikeRows rows.
    /// </summary>
    private void WriteDay(DateTime day, string chName, int spikeRows)
    {
        // One file per channel and day: the date, the channel name, then the fixed 3 s daily
        // suffix.
        string name = Path.Combine(Pq, "PQHar", "HarVeryShort", day.ToString("yyyyMMdd") + chName + "_VShort_3sec_Daily");
        var cfg = new List<string> { "Station A," + chName + "_VShort_3sec_Daily,1999", "50,50A,0D" };
        // Column i holds order i + 1 and column 50 the total, with multiplier 1 and offset 0, so
        // the float is the stored value.
        for (int i = 1; i <= 50; i++) cfg.Add($"{i},{(i < 50 ? $"h{i + 1:D2}" : "THD")},,,%,1,0,0,-32767,32767,1,1,S");
        string start = day.ToString("dd/MM/yyyy") + ",00:00:00.000000";
        // 0.333333 Hz is one sample per 3 s, and 28800 × 3 s = 86400 s, one day.
        cfg.AddRange(new[] { "60", "1", "0.333333,28800", start, start, "FLOAT32", "1000" }); // time stamps in ms
        File.WriteAllLines(name + ".cfg", cfg);

        // 208 bytes a row: a 4-byte sample number, a 4-byte time stamp, then 50 × 4-byte floats.
        byte[] row = new byte[208], spike = new byte[208];
        for (int c = 0; c < 50; c++)
        {
            // Column c is order c + 2, so column 3 is order 5 and column 49 is the total. Values
            // are fractions: 0.02 is 2 %.
            float v = c == 49 ? 0.03f : c == 3 ? 0.02f : 0.005f;
            BitConverter.GetBytes(v).CopyTo(row, 8 + 4 * c);
            // The spike row differs from the plain row only in order 5.
            BitConverter.GetBytes(c == 3 ? 0.08f : v).CopyTo(spike, 8 + 4 * c);
        }
        using (var fs = new FileStream(name + ".dat", FileMode.Create))
            for (int r = 0; r < 28800; r++)
            {
                // Row 1200 × 3 s = 3600 s, which is 01:00. Both buffers are shared, and every row
                // rewrites their first 8 bytes before the write.
                byte[] b = r >= 1200 && r < 1200 + spikeRows ? spike : row;
                BitConverter.GetBytes(r + 1).CopyTo(b, 0);
                // The sample number starts at 1; the time steps 3000 ms a row.
                BitConverter.GetBytes(r * 3000).CopyTo(b, 4);
                fs.Write(b, 0, 208);
            }
    }

    /// <summary>
    /// Single throws when the key is missing or repeated, so a lost or doubled channel fails the
    /// test.
    /// </summary>
    private static string[] Row(HarReportData rep, string key, int rowIndex) =>
        rep.Channels.Single(c => c.TnAnStr == key).Rows[rowIndex];

    [Fact]
    public void Daily_WritesWeekRows_Yearly99_AndTheDailyReports()
    {
        env.Start(env.Inf());
        DateTime tNow = new DateTime(2026, 12, 9, 5, 10, 0); // Wednesday: Tuesday's data, the week's third day
        // T1A1 and T4A1 get 400 high rows, 400 / 28800 = 1.39 % of the day, more than the 1 % the
        // 99th leaves out.
        foreach (string ch in new[] { "IHR01T1A1", "IHR01T2A4", "DIHR01T3A4", "RIHR01T4A1" })
            WriteDay(tNow.AddDays(-1), ch, ch == "IHR01T1A1" || ch == "RIHR01T4A1" ? 400 : 0);
        env.DailyTask(tNow);

        // 10-minute rows: the RMS of 200 values, in Tuesday's block of the week's file.
        string weekly = Path.Combine(Pq, "PQHar", "HarShort", "20261206IHR01T1A1_Short_10min_Weekly");
        // The week starts Sunday 6 December with 144 ten-minute rows a day, so 1008 rows and
        // Tuesday's block starts at 2 × 144 = 288.
        float[][] week = AppComtrade.ReadHarmonicComtrade(weekly + ".dat", 1008);
        Assert.Equal(1008 * 208, new FileInfo(weekly + ".dat").Length);
        Assert.Equal(0f, week[3][143]); // Sunday's block: no data that day
        Assert.Equal(0.02f, week[3][288], 5);
        // A 10-minute row is 200 rows of 3 s. High rows 1200–1599 fill Tuesday's slots 6 and 7
        // (01:00–01:20), and the RMS of a constant is that constant.
        Assert.Equal(0.08f, week[3][288 + 6], 5);
        // 288 + 143 is Tuesday's last slot.
        Assert.Equal(0.03f, week[49][288 + 143], 5);
        string[] cfg = File.ReadAllLines(weekly + ".cfg");
        // 0.001666667 Hz is one row per 600 s.
        Assert.Equal("0.001666667,1008", cfg[54]);
        Assert.Equal("06/12/2026,00:00:00.000000", cfg[55]);

        // The day's 99th percentile in the year's file, row day-of-year - 1.
        float[][] year = AppComtrade.ReadHarmonicComtrade(Path.Combine(Pq, "PQHar", "20260101IHR01T1A1_VShort_3sec_Daily_99.dat"), 366);
        // 8 December is day 342 of 2026, so row 341. Row 340 (7 December) had no data.
        Assert.Equal(0.08f, year[3][341]);
        Assert.Equal(0.03f, year[49][341]);
        Assert.Equal(0f, year[3][340]);

        string vst = Path.Combine(Reports, "Daily", "20261208R01VShortHarDailyReport.html");
        Assert.Contains("Largest Max: Order-5: 8.000", File.ReadAllText(vst));
        Assert.Contains("<img src='data:image/png;base64,", File.ReadAllText(vst)); // the report logo
        // Harmonic, Min, Avg, Max, 99th: the day's average of a steady 3 % is 3 %.
        Assert.Equal(new[] { "THD", "3.000", "3.000", "3.000", "3.000" }, Row(HarReport.ReadHarReport(vst), "T1A1", 49));
        HarReportData chd = HarReport.ReadHarReport(Path.Combine(Reports, "Compliance Report", "Daily", "20261208R01DailyHarCompliance.html"));
        Assert.Equal(new[] { "T1A1", "T2A4", "T3A4", "T4A1" }, chd.Channels.Select(c => c.TnAnStr));
        Assert.Equal(new[] { "THD", "3.000", "7.500", "100.000", "PASS", "3.000", "00:00:00" }, Row(chd, "T1A1", 0));
        // 400 of 28800 rows are over the 4.5 % limit, so 100 − 1.389 = 98.611 % are within. The
        // maximum is first reached at row 1200, 01:00:00.
        Assert.Equal(new[] { "h05", "8.000", "4.500", "98.611", "FAIL", "8.000", "01:00:00" }, Row(chd, "T1A1", 4));
        Assert.Equal(Limits.StandardType.IEEE2800, chd.Channels[3].Standard);
        // The IEEE 2800 row has six cells: the value it judges is the maximum, with no separate
        // 99th column.
        Assert.Equal(new[] { "h05", "8.000", "4.000", "98.611", "FAIL", "01:00:00" }, Row(chd, "T4A1", 4));
        Assert.Equal("PASS", Row(chd, "T3A4", 4)[4]);
        Assert.Equal("", Row(chd, "T2A4", 4)[1]); // no standard for THD on a current channel
        // The FAIL above leaves the alarm file.
        Assert.True(File.Exists(al17));
    }

    [Fact]
    public void Sunday_WritesWeekly99And95_AndTheWeeklyAndYearlyReports_FromTheWeeksDailyReports()
    {
        env.Start(env.Inf());
        string[] chs = { "IHR01T1A1", "DIHR01T3A4" };
        // Saturday of the week before, Friday with order 5 high for 3 hours, then Saturday.
        foreach (var (tNow, spike) in new[] { (new DateTime(2026, 12, 6, 5, 0, 0), 0), (new DateTime(2026, 12, 12, 5, 0, 0), 3600), (new DateTime(2026, 12, 13, 5, 0, 0), 0) })
        {
            // Each run writes the data of the day before its task time.
            foreach (string ch in chs) WriteDay(tNow.AddDays(-1), ch, spike);
            // 13 December is a Sunday, so the last run also builds the weekly and yearly files for
            // 6–12 December.
            env.DailyTask(tNow);
        }

        // Week 48 (Sunday 6 December is day 340): 18 high rows of 1008 set the 99th (top 12) but not the 95th (top 52).
        float[][] p99 = AppComtrade.ReadHarmonicComtrade(Path.Combine(Pq, "PQHar", "2026IHR01T1A1_Short_10min_Weekly_99.dat"), 54);
        float[][] p95 = AppComtrade.ReadHarmonicComtrade(Path.Combine(Pq, "PQHar", "2026IHR01T1A1_Short_10min_Weekly_95.dat"), 54);
        Assert.Equal(0.08f, p99[3][48], 5);
        Assert.Equal(0.02f, p95[3][48], 5);
        // Row 47 comes from the 5 December data in the week before. Row 49 has no data yet.
        Assert.Equal(0.02f, p95[3][47], 5); // the week before
        Assert.Equal(0f, p95[3][49]);

        HarReportData chw = HarReport.ReadHarReport(Path.Combine(Reports, "Compliance Report", "Weekly", "20261206R01WeeklyHarCompliance.html"));
        string[] h05 = Row(chw, "T1A1", 4);
        Assert.Equal(new[] { "h05", "2.000", "3.000" }, h05.Take(3));
        Assert.Equal("PASS", h05[4]);
        // The worst day of the week's daily reports is Friday, with a link to its report.
        Assert.Equal(new[] { "8.000", "4.500", "FAIL", "12/11/2026" + ReportConstants.DataLinkSeparator + "../Daily/20261211R01DailyHarCompliance.html" }, h05.Skip(7).Take(4));
        Assert.Equal(17, Row(chw, "T3A4", 4).Length);

        HarReportData chy = HarReport.ReadHarReport(Path.Combine(Reports, "Compliance Report", "2026R01YearlyHarCompliance.html"));
        // One yearly row per week that has data: the week of 5 December and the week of 6
        // December.
        Assert.Equal(new[] { "11/29/2026", "12/06/2026" }, chy.Channels[0].Rows.Select(r => r[0]));
        Assert.Equal(new[] { "12/06/2026", "PASS", "PASS", "PASS", "FAIL" }, chy.Channels[0].Rows[1]);
        Assert.Equal("Weekly/20261206R01WeeklyHarCompliance.html", chy.Channels[0].Link[1]);

        HarReportData vsthw = HarReport.ReadHarReport(Path.Combine(Reports, "Weekly", "20261206R01VShortHarWeeklyReport.html"));
        Assert.Equal(new[] { "12/11/2026", "Order-5", "8.000", "Order-5", "6.000", "3.000", "3.000" }, Row(vsthw, "T1A1", 0));
        // Only 11 and 12 December have data in this week, giving two rows.
        Assert.Equal(2, vsthw.Channels[0].Rows.Count);
        Assert.Equal(2, HarReport.ReadHarReport(Path.Combine(Reports, "2026R01VShortHarYearlyReport.html")).Channels[0].Rows.Count);
        HarReportData sthy = HarReport.ReadHarReport(Path.Combine(Reports, "2026R01ShortHarYearlyReport.html"));
        Assert.Equal(new[] { "12/06/2026", "Order-5", "8.000" }, sthy.Channels[0].Rows[1].Take(3));
        Assert.True(File.Exists(Path.Combine(Reports, "Weekly", "20261206R01ShortHarWeeklyReport.html")));
    }

    [Fact]
    public void ComplianceAlarm_OnlyAFailedResultLeavesAl17()
    {
        env.Start(env.Inf());
        WriteDay(new DateTime(2026, 12, 8), "IHR01T1A1", 200); // under 1 % of the day: the 99th stays low
        // The constructor removed Al17, so its absence here means no result failed.
        env.DailyTask(new DateTime(2026, 12, 9, 5, 0, 0));
        Assert.False(File.Exists(al17));

        // 300 of 28800 rows is 1.04 %, just over 1 %, so the 99th rises to 8 % and fails.
        WriteDay(new DateTime(2026, 12, 9), "IHR01T1A1", 300);
        env.DailyTask(new DateTime(2026, 12, 10, 5, 0, 0));
        Assert.True(File.Exists(al17));
    }

    [Fact]
    public void Retention_DeletesTheOldestHarmonicFilesBeyondTheParCounts()
    {
        string par = Path.Combine(env.Setup, "R01.par");
        string[] lines = File.ReadAllLines(par);
        string[] header = lines[0].Substring("Header=".Length).Split(',');
        header[45] = "2"; // HarVShortPQDays: 4 channels x 3 files are kept
        header[46] = "2"; // HarShortPQDays: 4 channels x 2 files are kept
        lines[0] = "Header=" + string.Join(",", header);
        File.WriteAllLines(par, lines);
        env.Start(env.Inf());

        // Names and write times both ascend with i, so index 0 is the oldest either way.
        List<string> Fake(string dir, string suffix, int n)
        {
            var names = new List<string>();
            for (int i = 0; i < n; i++)
            {
                string name = Path.Combine(Pq, "PQHar", dir, new DateTime(2026, 11, 1).AddDays(i).ToString("yyyyMMdd") + "IHR01T1A1" + suffix);
                // An empty .cfg sits beside every .dat, so a removal can be seen to take both.
                File.WriteAllText(name + ".cfg", "");
                File.WriteAllText(name + ".dat", "");
                File.SetLastWriteTime(name + ".dat", DateTime.Now.AddDays(i - n));
                names.Add(name);
            }
            // other.dat matches neither suffix and has to stay.
            File.WriteAllText(Path.Combine(Pq, "PQHar", dir, "other.dat"), "");
            return names;
        }
        // 14 files against the kept 12 (4 × 3): the two oldest go.
        List<string> vShort = Fake("HarVeryShort", "_VShort_3sec_Daily", 14);
        // 10 files against the kept 8 (4 × 2): again the two oldest go.
        List<string> shortW = Fake("HarShort", "_Short_10min_Weekly", 10);
        env.DailyTask(new DateTime(2026, 12, 9, 5, 0, 0));

        Assert.Equal(new[] { false, false, true }, vShort.Take(3).Select(n => File.Exists(n + ".dat")));
        Assert.False(File.Exists(vShort[0] + ".cfg"));
        Assert.Equal(12, Directory.GetFiles(Path.Combine(Pq, "PQHar", "HarVeryShort"), "*_VShort_3sec_Daily.dat").Length);
        Assert.Equal(new[] { false, false, true }, shortW.Take(3).Select(n => File.Exists(n + ".dat")));
        Assert.True(File.Exists(Path.Combine(Pq, "PQHar", "HarShort", "other.dat")));
    }
}

/// <summary>
/// The rules the harmonic jobs rest on: the percentiles, the limit checks of the compliance
/// tables, and reading a generated report back.
/// </summary>
public class HarmonicRules : IDisposable
{
    /// <summary>
    /// A unique folder per instance keeps parallel tests apart.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "RaldeRiaHar_" + Guid.NewGuid().ToString("N"));

    public HarmonicRules() { Directory.CreateDirectory(dir); }

    /// <summary>
    /// Cleanup errors are swallowed so they cannot fail a passed test.
    /// </summary>
    public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

    [Theory]
    [InlineData(true, 288, 1f)]    // the top 1 % (288 of 28800) is left out of the 99th
    [InlineData(true, 289, 5f)]
    [InlineData(false, 1440, 1f)]  // and the top 5 % out of the 95th
    [InlineData(false, 1441, 5f)]
    public void Percentile28800_LeavesOutTheTopShare(bool is99, int nHigh, float expected)
    {
        float[] data = Enumerable.Repeat(1f, 28800).ToArray();
        // Spacing by 7 keeps the high samples apart; the last index, 1440 × 7 = 10080, stays
        // inside 28800.
        for (int i = 0; i < nHigh; i++) data[i * 7] = 5f;
        Assert.Equal(expected, AppMath.GetPercentile28800(data, is99, new bool[28800]));
    }

    [Fact]
    public void Percentiles_LeaveOutFlaggedSamples_And1008Interpolates()
    {
        float[] data = Enumerable.Repeat(1f, 28800).ToArray();
        bool[] flags = new bool[28800];
        // Flagging 900 of the 1000 high samples leaves 100 unflagged, under the 288 the 99th
        // drops.
        for (int i = 0; i < 1000; i++) { data[i] = 5f; flags[i] = i < 900; }
        Assert.Equal(5f, AppMath.GetPercentile28800(data, true, new bool[28800]));
        Assert.Equal(1f, AppMath.GetPercentile28800(data, true, flags));

        float[] week = Enumerable.Range(0, 1008).Select(i => (float)i).ToArray();
        // Each value equals its index: 0.99 × 1008 − 1 = 996.92 and 0.95 × 1008 − 1 = 956.6.
        Assert.Equal(996.92f, AppMath.GetPercentile1008(week, true, new bool[1008]), 3);
        Assert.Equal(956.6f, AppMath.GetPercentile1008(week, false, new bool[1008]), 3);
    }

    /// <summary>10 samples of 50 columns, all 1 % but column 0 (h02) and 49 (total).</summary>
    private static float[][] Data(float h02, float h02Peak, float total)
    {
        // Column c is order c + 2; column 49 is the total.
        float[][] d = new float[50][];
        for (int c = 0; c < 50; c++) d[c] = Enumerable.Repeat(c == 0 ? h02 : c == 49 ? total : 0.01f, 10).ToArray();
        // A single peak at sample 7.
        d[0][7] = h02Peak;
        return d;
    }

    private static float[] P99(float h02, float total) =>
        Enumerable.Range(0, 50).Select(c => c == 0 ? h02 : c == 49 ? total : 0.01f).ToArray();

    [Fact]
    public void DailyCompliance_Ieee519_JudgesThe99th_ALimitValuePasses()
    {
        // 13.8 kV bus voltage: daily 99th limits 4.5 % per order and 7.5 % THD.
        var limits = new HarmonicLimits(true, Limits.StandardType.IEEE519, 13800);
        // The limits are read from the object, so the test follows its table.
        float h = limits.Ieee519P99Daily.IndividualHarmonic[0], thd = limits.Ieee519P99Daily.Distortion;
        var (head, rows, result) = HarReport.ProcessHarDataRepCHD(limits, HarReport.HarmonicType.THD, Data(h, 0.09f, thd), new bool[10], P99(h, thd));
        Assert.Equal("PASS", result);
        // A 99th equal to the limit passes. 1 of 10 samples is over, giving 90 %. The peak of 9 %
        // is at sample 7 × 3 s = 21 s.
        Assert.Equal(new[] { "h02", "4.500", "4.500", "90.000", "PASS", "9.000", "00:00:21" }, rows[1]);
        Assert.Equal("Voltage", head[0][0].Text);

        bool[] flags = new bool[10];
        flags[7] = true; // a flagged sample counts as within the limit and is no maximum
        (_, rows, result) = HarReport.ProcessHarDataRepCHD(limits, HarReport.HarmonicType.THD, Data(h, 0.09f, thd + 0.001f), flags, P99(h, thd + 0.001f));
        // The total just above its limit fails the channel even though every order passes.
        Assert.Equal("FAIL", result);
        Assert.Equal(new[] { "h02", "4.500", "4.500", "100.000", "PASS", "4.500", "00:00:00" }, rows[1]);
        Assert.Equal("FAIL", rows[0][4]);
    }

    [Fact]
    public void DailyCompliance_Ieee2800_JudgesTheMaximum_AndNoStandardIsNA()
    {
        // IEEE 2800 caps h02 at 1 %: one sample above it fails even when the 99th is low.
        var limits = new HarmonicLimits(false, Limits.StandardType.IEEE2800, 13800);
        var (_, rows, result) = HarReport.ProcessHarDataRepCHD(limits, HarReport.HarmonicType.TRD, Data(0.005f, 0.011f, 0.02f), new bool[10], P99(0.005f, 0.02f));
        Assert.Equal("FAIL", result);
        // 1 of 10 samples is over 1 %, so 90 % and FAIL, though the 99th is only 0.5 %.
        Assert.Equal(new[] { "h02", "1.100", "1.000", "90.000", "FAIL", "00:00:21" }, rows[1]);
        Assert.Equal(new[] { "TRD", "2.000", "5.000", "100.000", "PASS", "00:00:00" }, rows[0]);

        var none = new HarmonicLimits(false, Limits.StandardType.NoStandard, 0);
        (_, rows, result) = HarReport.ProcessHarDataRepCHD(none, HarReport.HarmonicType.THD, Data(0.5f, 0.5f, 0.5f), new bool[10], P99(0.5f, 0.5f));
        Assert.Equal("N/A", result);
        // With no standard every judged cell is null and the result is N/A.
        Assert.Equal(new[] { "h02", null, null, null, null, null }, rows[1]);
    }

    [Fact]
    public void ReportParser_ReadsBackAGeneratedReport()
    {
        var report = new HtmlReport();
        report.InitializeReport("Title", "Header");
        var head = new[] { new[] { new TableHeaderCell("Harmonic"), new TableHeaderCell("Value") } };
        report.AddReport("T1: Report<br>A2: Bus VA", head, new[] { new[] { "THD", "1.000" }, new[] { "h02", "2.000¶aDaily/x.html" } },
            new[] { "12/08/2026" }, new[] { "IEEE2800-2022", "Result: PASS" }, "key=T1A2;type=TRD;std=2800", new[] { "a.html", "b.html" }, "-9,-1", "1Va", "Line 1", "-9,-1");
        // No comment: the key comes from the header and the type from the table head.
        var tddHead = new[] { new[] { new TableHeaderCell("TDD (%)"), new TableHeaderCell("Value") } };
        report.AddReport("T12: Report<br>A34: Feeder", tddHead, new[] { new[] { "TDD", "3.000" } });
        // A channel whose table has no rows is not read back, hence two channels.
        report.AddReport("T5: Empty<br>A5: x", head, new string[0][]);
        string path = Path.Combine(dir, "r.html");
        report.GenerateReport(path);

        HarReportData data = HarReport.ReadHarReport(path);
        Assert.Equal(2, data.Channels.Count);
        var ch = data.Channels[0];
        Assert.Equal(new HarReportData.ChannelID(1, 2, HarReport.HarmonicType.TRD, Limits.StandardType.IEEE2800), ch.ID);
        Assert.Equal("T1: Report<br>A2: Bus VA", ch.Header);
        Assert.Equal(new[] { "h02", "2.000¶aDaily/x.html" }, ch.Rows[1]);
        Assert.Equal(new[] { "a.html", "b.html" }, ch.Link);
        Assert.Equal(new HarReportData.ChannelID(12, 34, HarReport.HarmonicType.TDD), data.Channels[1].ID);
        // A channel given no links reads back as a single null link.
        Assert.Equal(new string[] { null }, data.Channels[1].Link);

        // A missing file gives an empty channel list rather than an exception.
        Assert.Empty(HarReport.ReadHarReport(Path.Combine(dir, "missing.html")).Channels);
    }
}
