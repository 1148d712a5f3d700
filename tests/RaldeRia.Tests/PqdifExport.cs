/*
 * Tests for PQDIF export and PQ data retention. Helpers write COMTRADE cfg/dat inputs and edit
 * R01.par in a fresh Env, then each test runs either the daily task or ConvertPqdif for the day
 * before Tuesday. Each test then reads the resulting .pqd back as text and checks observations,
 * channel definitions, series values and trace log lines. Par edits are made before the service is
 * started or created. A new Env per test keeps the test files apart, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GSF.PQDIF.Logical;
using RaldeRia;
using RaldeRia.Services;
using SolmeTo.PowerQuality.Conversion;
using Xunit;

/// <summary>
/// PQDIF export and PQ data retention: the daily task as the window runs it on COMTRADE files made
/// here, then the mapping and timing rules the converter rests on. Each .pqd is read back.
/// </summary>
public class PqdifExport : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own Env, released in
    /// Dispose.
    /// </summary>
    private readonly Env env = new Env();

    // A Tuesday: yesterday is 20261214, last Sunday 20261213.
    private static readonly DateTime Tuesday = new DateTime(2026, 12, 15, 5, 10, 0);
    private string PqData => Path.Combine(env.Data, "PQData");
    /// <summary>
    /// The output is named after the converted day, 20261214 (the day before Tuesday), plus the
    /// recorder id; every check reads this one file.
    /// </summary>
    private string Pqd => Path.Combine(PqData, "PQDIFData", "20261214R01.pqd");

    public void Dispose()
    {
        env.Dispose();
    }

    /// <summary>
    /// Maps every existing line of R01.par through edit and appends extraLines at the end. An
    /// identity edit such as l =&gt; l only appends.
    /// </summary>
    private void EditPar(Func<string, string> edit, params string[] extraLines)
    {
        string par = Path.Combine(env.Setup, "R01.par");
        File.WriteAllLines(par, File.ReadAllLines(par).Select(edit).Concat(extraLines));
    }

    /// <summary>
    /// Splits the value list after the 7-character "Header=" prefix on commas and replaces the
    /// zero-based position field. For example, SetHeader(47, "1") changes the 48th value. Other
    /// lines are left as they are, and a field past the last value changes nothing.
    /// </summary>
    private void SetHeader(int field, string value) =>
        EditPar(l => l.StartsWith("Header=") ? "Header=" + string.Join(",", l.Substring(7).Split(',').Select((v, i) => i == field ? value : v)) : l);

    /// <summary>
    /// A 1999 cfg with one analog channel per name (ratio "primary,secondary") and its ASCII dat,
    /// or FLOAT32 dat (the harmonic layout), one row per entry of rows.
    /// </summary>
    private static void Comtrade(string pathNoExt, IList<string> names, double[][] rows, string rate = "0.333333",
        string start = "14/12/2026,00:00:00.000000", string ratio = "1,1", bool float32 = false, int? cfgRows = null)
    {
        // The first line holds station, recorder id and the 1999 revision. The second holds the
        // total channel count, the analog count with its A suffix, and no digital channels.
        List<string> cfg = new List<string> { "Station A,REC01,1999", $"{names.Count},{names.Count}A,0D" };
        // Each analog line gives index, name, empty phase and circuit, unit %, multiplier 1,
        // offset 0, skew 0, min/max, the primary,secondary ratio and S for secondary values.
        for (int i = 0; i < names.Count; i++) cfg.Add($"{i + 1},{names[i]},,,%,1,0,0,-32767,32767,{ratio},S");
        // Uses a 60 Hz nominal and one rate entry of "samples per second,last sample". cfgRows can
        // overstate the rows actually written. Start and trigger stamps are the same, and the time
        // multiplier is 1.
        cfg.AddRange(new[] { "60", "1", $"{rate},{cfgRows ?? rows.Length}", start, start, float32 ? "FLOAT32" : "ASCII", "1" });
        Directory.CreateDirectory(Path.GetDirectoryName(pathNoExt));
        File.WriteAllLines(pathNoExt + ".cfg", cfg);
        if (!float32)
        {
            // Each row holds a 1-based sample number, a timestamp of 3000 per row, then the
            // values. The invariant culture keeps a dot as the decimal separator in any locale.
            File.WriteAllLines(pathNoExt + ".dat", rows.Select((row, r) =>
                $"{r + 1},{r * 3000},{string.Join(",", row.Select(v => v.ToString(CultureInfo.InvariantCulture)))}"));
            return;
        }
        // The binary layout per row is an int32 sample number, an int32 timestamp, then each value
        // as float32. BinaryWriter writes these little-endian.
        using (BinaryWriter w = new BinaryWriter(File.Create(pathNoExt + ".dat")))
        {
            for (int r = 0; r < rows.Length; r++)
            {
                w.Write(r + 1);
                w.Write(r * 3000);
                foreach (double v in rows[r]) w.Write((float)v);
            }
        }
    }

    private static string[] Names(string prefix, int n) => Enumerable.Range(1, n).Select(i => prefix + i).ToArray();

    /// <summary>30 trigger columns (3 s file); column t holds (t + 1) / 64 + row / 2.</summary>
    private void Trend3s(int nColumns = 30, string rate = "0.333333", string start = "14/12/2026,00:00:00.000000", int? cfgRows = null) =>
        Comtrade(Path.Combine(PqData, "20261214TrR01_3sec"), Names("T", nColumns),
            Enumerable.Range(0, 2).Select(r => Enumerable.Range(0, nColumns).Select(t => (t + 1) / 64.0 + r / 2.0).ToArray()).ToArray(),
            rate, start, cfgRows: cfgRows);

    /// <summary>Harmonic 3 s daily file: columns h02..h50 then THD; column c holds (c + 1) / 128.</summary>
    private void HarmonicDaily(string name) =>
        Comtrade(Path.Combine(PqData, "PQHar", "HarVeryShort", "20261214" + name + "_VShort_3sec_Daily"),
            Enumerable.Range(2, 49).Select(h => $"h{h:D2}").Concat(new[] { "THD" }).ToArray(),
            new[] { Enumerable.Range(0, 50).Select(c => (c + 1) / 128.0).ToArray() }, float32: true);

    /// <summary>The data source, monitor settings and observation records written for one input.</summary>
    private static string Block(string pqd, string observation)
    {
        // Splits at each "[DataSource]" so every piece holds one input's records. The trailing ";"
        // in the match stops "A1 3sec daily harmonic" from also matching its "99%" or "[LOAD
        // FAILED]" variants. SingleOrDefault throws if two pieces match.
        string block = pqd.Split(new[] { "[DataSource]" }, StringSplitOptions.None)
            .SingleOrDefault(b => b.Contains("[Observation] Name=" + observation + ";"));
        Assert.True(block != null, observation + " not in the .pqd");
        return block;
    }

    /// <summary>
    /// Reads the trace file that conversion warnings and errors are written to.
    /// </summary>
    private string Log() => File.ReadAllText(Path.Combine(env.Setup, "HTrace01.wri"));

    [Fact]
    public void DailyTask_ConvertsEachInputToAnObservation_AndReportsMissingOnes()
    {
        Trend3s();
        // Writes the 10 min trend file with Max, Avg and Min per trigger, 90 columns in all, where
        // column c holds c / 256. The rate 0.001666667 gives one sample per 600 s, and ratio
        // 1000,5 is a CT ratio of 200.
        Comtrade(Path.Combine(PqData, "20261214TrR01"), Enumerable.Range(1, 30).SelectMany(t => new[] { "Max T" + t, "Avg T" + t, "Min T" + t }).ToArray(),
            new[] { Enumerable.Range(0, 90).Select(c => c / 256.0).ToArray() }, "0.001666667", ratio: "1000,5");
        // Writes the daily flicker input. No weekly trend, PLT or other harmonic file is written,
        // so those inputs become [LOAD FAILED] placeholders.
        Comtrade(Path.Combine(PqData, "20261214FkrR01"), Names("Pst A", 6), new[] { new[] { 0.5, 0.625, 0.75, 1, 1, 1 } }, "0.001666667");
        HarmonicDaily("IHR01T1A1");

        env.Start(env.Inf());
        env.DailyTask(Tuesday);

        string pqd = File.ReadAllText(Pqd);
        // Collects observation names in the order they were written to the .pqd.
        string[] observations = Regex.Matches(pqd, @"\[Observation\] Name=([^;]*);").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        string[] harmonic = { "3sec daily harmonic", "3sec daily harmonic 99%", "10min weekly harmonic" };
        Assert.Equal(new[] { "Trigger values - daily 3sec", "Trigger values - daily 10min trend", "Trigger values - weekly 2hr trend [LOAD FAILED]", "PST", "PLT [LOAD FAILED]" }
            .Concat(harmonic.Select(h => "A1 " + h))
            .Concat(new[] { "A4", "A4", "A1" }.SelectMany(a => harmonic.Select(h => a + " " + h + " [LOAD FAILED]"))), observations);
        // The missing weekly file is looked for under last Sunday's date, 20261213.
        Assert.Contains("COMTRADE cfg not found: " + PqData + "\\20261213TrR01_Weekly.cfg", Log());
        // The file must end with the closing [End] record, so the writer has finished.
        Assert.EndsWith("[End]" + Environment.NewLine, pqd);

        // 3 s: one value series per trigger; T1 is a harmonic trigger on the sample's Bus VA (Va), in percent.
        string block = Block(pqd, "Trigger values - daily 3sec");
        Assert.Contains("Channel 0: Name=T1 ; Phase=AN; Measured=Voltage;", block);
        Assert.Contains("Series 1: ValueType=SeriesValueType.Val; Name=; Units=Percent; Characteristic=QuantityCharacteristic.TotalTHD;", block);
        // Row values 0.015625 and 0.515625 times 100 give 1.5625 and 51.5625. The increment
        // 3.000003000003 is 1 / 0.333333 seconds.
        Assert.Contains("  Channel 0: T1 \n    Series 0: Increment Start=1; Count=2; Increment=3.000003000003\n    Series 1: Values(2)=1.5625 51.5625", block.Replace("\r", ""));

        // 10 min trend: Max, Avg and Min per trigger, the name without its prefix, the cfg's CT ratio.
        block = Block(pqd, "Trigger values - daily 10min trend");
        Assert.Contains("Channel 2: Name=T3 ; Phase=AN; Measured=Current;", block);
        Assert.Contains("Channel 2: T3 ; SystemSideRatio=200; MonitorSideRatio=1", block);
        // T3 reads columns 6, 7 and 8 (Max, Avg, Min). Divided by 256 and times 100, these give
        // 2.34375, 2.734375 and 3.125.
        Assert.Contains("    Series 1: Values(1)=2.34375\n    Series 2: Values(1)=2.734375\n    Series 3: Values(1)=3.125", block.Replace("\r", ""));

        // Flicker: the three bus voltages with Pst on.
        block = Block(pqd, "PST");
        Assert.Contains("Channels=3", block);
        Assert.Contains("Channel 2: Name=Pst A3 ; Phase=CN; Measured=Voltage;", block);
        Assert.Contains("Units=None; Characteristic=QuantityCharacteristic.FlkrPST;", block);
        // Pst A3 is the third flicker column, 0.75, written without percent scaling.
        Assert.Contains("Series 1: Values(1)=0.75", block);

        // Harmonic: the total first, then h02..h50, in percent.
        block = Block(pqd, "A1 3sec daily harmonic");
        Assert.Contains("Channel 0: Name=THD ; Phase=AN; Measured=Voltage;", block);
        Assert.Contains("Units=Percent; Characteristic=QuantityCharacteristic.TotalTHD;", block);
        // THD comes first at 0.390625 × 100 = 39.0625, then h02 at 0.0078125 × 100 = 0.78125.
        Assert.Contains("  Channel 0: THD \n    Series 0: Increment Start=1; Count=1; Increment=3.000003000003\n    Series 1: Values(1)=39.0625\n" +
                        "  Channel 1: h02 \n    Series 0: Increment Start=1; Count=1; Increment=3.000003000003\n    Series 1: Values(1)=0.78125", block.Replace("\r", ""));
    }

    [Fact]
    public void DailyTask_DeletesTheOldestTrendFlickerAndPqdifFilesBeyondTheParCounts()
    {
        // Each header position sets a retention count. The trailing comments give how many files
        // of that kind should remain.
        SetHeader(40, "2"); // Daily3sPQDays: 3 files
        SetHeader(42, "14"); // Weekly2hPQDays: 3 files
        SetHeader(43, "3"); // DailyPstPQDays: 4 files
        SetHeader(44, "7"); // WeeklyPltPQDays: 2 files
        SetHeader(47, "1"); // PqdifDays: 2 files
        Directory.CreateDirectory(Path.Combine(PqData, "PQDIFData"));
        for (int day = 1; day <= 5; day++)
        {
            // The last-write times match the dates in the names, so ordering by either gives the
            // same oldest files.
            DateTime written = new DateTime(2026, 11, day);
            string date = written.ToString("yyyyMMdd");
            foreach (string file in new[] { date + "TrR01_3sec.cfg", date + "TrR01_3sec.dat", date + "FkrR01.cfg", date + "FkrR01.dat", date + "TrR01.dat", date + "TrR01_Weekly.dat", date + "FkrR01_Weekly.dat", Path.Combine("PQDIFData", date + "R01.pqd") })
            {
                File.WriteAllText(Path.Combine(PqData, file), "");
                File.SetLastWriteTime(Path.Combine(PqData, file), written);
            }
        }

        env.Start(env.Inf());
        env.DailyTask(Tuesday);

        string[] Left(string dir, string pattern) => Directory.GetFiles(dir, pattern).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        Assert.Equal(new[] { "20261103TrR01_3sec.dat", "20261104TrR01_3sec.dat", "20261105TrR01_3sec.dat" }, Left(PqData, "*TrR01_3sec.dat"));
        Assert.Equal(new[] { "20261103TrR01_3sec.cfg", "20261104TrR01_3sec.cfg", "20261105TrR01_3sec.cfg" }, Left(PqData, "*TrR01_3sec.cfg"));
        Assert.Equal(new[] { "20261102FkrR01.dat", "20261103FkrR01.dat", "20261104FkrR01.dat", "20261105FkrR01.dat" }, Left(PqData, "*FkrR01.dat"));
        // All five 10 min trend files stay, since five is within its limit.
        Assert.Equal(5, Left(PqData, "*TrR01.dat").Length); // 10 min trend keeps 31
        Assert.Equal(new[] { "20261103TrR01_Weekly.dat", "20261104TrR01_Weekly.dat", "20261105TrR01_Weekly.dat" }, Left(PqData, "*TrR01_Weekly.dat"));
        Assert.Equal(new[] { "20261104FkrR01_Weekly.dat", "20261105FkrR01_Weekly.dat" }, Left(PqData, "*FkrR01_Weekly.dat"));
        // One old .pqd remains next to the one written for 20261214, two in all.
        Assert.Equal(new[] { "20261105R01.pqd", "20261214R01.pqd" }, Left(Path.Combine(PqData, "PQDIFData"), "*.pqd"));
    }

    [Fact]
    public void AutoPqdifOff_WritesNoPqd_AndLeavesOldPqdFiles()
    {
        // Sets PqdifDays to 1, so pruning would leave only two files if it ran.
        SetHeader(47, "1");
        // This position turns automatic PQDIF export off.
        SetHeader(48, "0");
        Trend3s();
        string pqdifData = Path.Combine(PqData, "PQDIFData");
        Directory.CreateDirectory(pqdifData);
        for (int day = 1; day <= 3; day++) File.WriteAllText(Path.Combine(pqdifData, $"2026110{day}R01.pqd"), "");

        env.Start(env.Inf());
        env.DailyTask(Tuesday);

        // The three old files are untouched and no new .pqd is added.
        Assert.Equal(3, Directory.GetFiles(pqdifData).Length);
    }

    [Fact]
    public void Slip_HarmonicTriggerOnAChannelThatIsNeitherVNorC_NoLongerFailsInitialize()
    {
        // A TDD trigger on a frequency channel outside the PQ line: InitHar leaves its slot unnamed.
        EditPar(l => l.Replace("C1=AAXXXXXXXX", "C1=AAAXXXXXXX"),
            "A7=\"Bus Hz\",f,1,100,0,F,6,-1,-1,0,0,0,-1,60,0.02,1.1,0.9,0.05,1,1",
            "T6=\"TDD Bus Hz\",6,25,1,0,5,0,0,0.01,0,9.5,5,1,0,13.8,7,8,9,10,11,120,132,108");
        // The DIHR file gives the A4 slot a current total despite the unnamed slot.
        HarmonicDaily("DIHR01T3A4");

        MainService service = env.Service();
        Assert.Equal("", service.IdvHarNames[4]);
        // Calls conversion directly on a created service, without the daily task.
        service.ConvertPqdif(new MainService.CPqDateTime(Tuesday));

        Assert.Contains("Channel 0: Name=THD ; Phase=AN; Measured=Current;", Block(File.ReadAllText(Pqd), "A4 3sec daily harmonic"));
    }

    /// <summary>
    /// Each trigger type's phase, quantity, unit, characteristic and percent scaling, as InitPqdif
    /// maps them from the PAR for the 3 s file.
    /// </summary>
    [Fact]
    public void Mapping_TriggerTypeGivesPhaseQuantityUnitsAndPercentScaling()
    {
        // Appends triggers T6 to T13 with different types and processes. With the file's first
        // five triggers they fill columns 0 to 12, and column 13 has no trigger.
        EditPar(l => l,
            "T6=\"RMS Bus VB\",1,1,1,0,5,0,0,0.01,0,9.5,5,1,0,13.8,1,2,3,4,5,120,132,108",
            "T7=\"RMS Feeder IB\",4,1,1,0,5,0,0,0.01,0,9.5,5,1,0,13.8,1,2,3,4,5,120,132,108",
            "T8=\"Hz Bus VC\",2,17,1,0,5,0,0,0.01,0,9.5,5,1,0,13.8,1,2,3,4,5,120,132,108",
            "T9=\"THD Feeder IC\",5,7,1,0,5,0,0,0.01,0,9.5,5,1,0,13.8,1,2,3,4,5,120,132,108",
            "T10=\"3ph W\",0,11,1,0,5,0,0,0.01,0,9.5,5,1,0,13.8,1,2,3,4,5,120,132,108",
            "T11=\"Zero seq\",0,3,1,0,5,0,0,0.01,0,9.5,5,1,0,13.8,1,2,3,4,5,120,132,108",
            "T12=\"Imbalance\",0,15,1,0,5,0,0,0.01,0,9.5,5,1,0,13.8,1,2,3,4,5,120,132,108",
            "T13=\"Var Bus VA\",0,9,1,0,5,0,0,0.01,0,9.5,5,1,0,13.8,1,2,3,4,5,120,132,108");
        Trend3s();

        env.Service().ConvertPqdif(new MainService.CPqDateTime(Tuesday));

        string block = Block(File.ReadAllText(Pqd), "Trigger values - daily 3sec").Replace("\r", "");
        string Channel(int i)
        {
            // The definition regex takes phase and quantity from the Name line, then units and
            // characteristic from the line two below it.
            Match d = Regex.Match(block, $@"  Channel {i}: Name=T{i + 1} ; Phase=(\w+); Measured=(\w+);.*\n.*\n.*Units=(\w+); Characteristic=([\w.]+);");
            // Captures only the first of the two values, row 0, which for channel i is (i + 1) /
            // 64 before any scaling.
            Match v = Regex.Match(block, $@"  Channel {i}: T{i + 1} \n.*\n    Series 1: Values\(2\)=(\S+)");
            return $"{d.Groups[1]} {d.Groups[2]} {d.Groups[3]} {d.Groups[4].Value.Replace("QuantityCharacteristic.", "")} {v.Groups[1]}";
        }
        // Row 0 of column 2 is 3 / 64 = 0.046875, and times 100 this is 4.6875.
        Assert.Equal("AN Current Percent TDD 4.6875", Channel(2));          // TDD on Ia, x100
        Assert.Equal("AN Voltage Percent RMS 0.078125", Channel(4));        // RVC on Va
        Assert.Equal("BN Voltage Volts RMS 0.09375", Channel(5));
        Assert.Equal("BN Current Amps RMS 0.109375", Channel(6));
        Assert.Equal("CN Voltage Hertz Frequency 0.125", Channel(7));
        Assert.Equal("CN Current Percent TotalTHD 14.0625", Channel(8));    // x100
        Assert.Equal("Total Power Watts P 0.15625", Channel(9));
        Assert.Equal("ZeroSequence Voltage Volts SZero 0.171875", Channel(10));
        // 12 / 64 = 0.1875, and times 100 this is 18.75.
        Assert.Equal("NegativeSequence Voltage Percent S2S1 18.75", Channel(11)); // x100
        Assert.Equal("AN Power Vars Q 0.203125", Channel(12));
        Assert.Equal("None None None None 0.21875", Channel(13));           // no process
    }

    [Theory]
    [InlineData("Va", Phase.AN, true)]
    [InlineData("ib", Phase.BN, false)]
    [InlineData("Vn", Phase.NG, true)]
    [InlineData("In", Phase.Residual, false)]
    [InlineData("Vba", Phase.AB, true)]
    [InlineData("VAC", Phase.CA, true)]
    [InlineData("A", Phase.None, false)]
    [InlineData("", Phase.None, false)]
    public void Mapping_PhaseNameGivesPhaseAndVoltageFlag(string name, Phase phase, bool isVolt)
    {
        // Names are matched without regard to case. Two-letter phase pairs map in the order
        // written, so Vba gives AB and VAC gives CA. A name without a known phase, or an empty
        // name, gives None and false.
        Assert.Equal(phase, ComtradeToPqdifConverter.GetGsfPqdifPhase(name, out bool volt));
        Assert.Equal(isVolt, volt);
    }

    /// <summary>
    /// The harmonic total takes its characteristic from the first letter of the channel's name
    /// (IHR: THD, DIHR and RIHR: TDD), each channel its own although all share one map.
    /// </summary>
    [Fact]
    public void Mapping_HarmonicTotalFollowsEachChannelsNamePrefix()
    {
        // Three harmonic files with different name prefixes are written into the same directory
        // and converted in one run.
        HarmonicDaily("IHR01T1A1");
        HarmonicDaily("DIHR01T3A4");
        HarmonicDaily("RIHR01T4A1");

        env.Service().ConvertPqdif(new MainService.CPqDateTime(Tuesday));

        // Picks only the plain 3sec daily harmonic blocks, then reads phase, quantity and
        // characteristic of each THD channel in file order.
        string[] totals = File.ReadAllText(Pqd).Split(new[] { "[DataSource]" }, StringSplitOptions.None)
            .Where(b => Regex.IsMatch(b, @"\[Observation\] Name=A\d 3sec daily harmonic;"))
            .Select(b => Regex.Match(b, @"Channel 0: Name=THD ; Phase=(\w+); Measured=(\w+);.*\n.*\n.*Characteristic=QuantityCharacteristic\.(\w+);"))
            .Select(m => $"{m.Groups[1]} {m.Groups[2]} {m.Groups[3]}").ToArray();
        // T1A1 IHR, T3A4 DIHR, T4A1 RIHR (T2A4 has no file).
        Assert.Equal(new[] { "AN Voltage TotalTHD", "AN Current TDD", "AN Voltage TDD" }, totals);
    }

    /// <summary>
    /// Start time and sample spacing come from the cfg; the rows read count, not the cfg's total.
    /// An input the converter cannot use becomes a placeholder and the reason is logged.
    /// </summary>
    [Theory]
    [InlineData(30, "0.5", 3, null)]
    [InlineData(30, "0", 2, "Invalid sample rate (0)")]
    [InlineData(29, "0.5", 2, "Invalid channel map index (29)")]
    public void Timing_StartAndIncrementFromTheCfg_BadInputsArePlaceholders(int nColumns, string rate, int cfgRows, string error)
    {
        // The start time carries microseconds so the check can see the cfg's stamp is kept
        // unrounded.
        Trend3s(nColumns, rate, "14/12/2026,06:30:15.250000", cfgRows);

        env.Service().ConvertPqdif(new MainService.CPqDateTime(Tuesday));

        string pqd = File.ReadAllText(Pqd).Replace("\r", "");
        if (error != null)
        {
            // A rejected input still writes an observation, marked [LOAD FAILED].
            Assert.Contains("[Observation] Name=Trigger values - daily 3sec [LOAD FAILED];", pqd);
            // With rate 0 there is no sample spacing. With 29 columns, map index 29 lies past the
            // last column, index 28.
            Assert.Contains(error, Log());
            return;
        }
        Assert.Contains("[Observation] Name=Trigger values - daily 3sec; StartTime=2026-12-14 06:30:15.250000; TimeTriggered=2026-12-14 06:30:15.250000;", pqd);
        // The increment of 2 is 1 / 0.5 seconds, and Count is the 2 rows read, not the cfg's 3.
        Assert.Contains("  Channel 0: T1 \n    Series 0: Increment Start=1; Count=2; Increment=2\n", pqd);
        Assert.Contains("Warning: expected (3) samples from cfg, actually read (2) from dat", Log());
    }
}
