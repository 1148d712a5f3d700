using System;
using System.IO;
using System.Linq;
using RaldeRia.Services;
using SolmeTo.PowerQuality.Comtrade;
using Xunit;
using Share = SolmeTo.Shared.Share;

/// <summary>
/// The rules the window's jobs rest on: Recorder.inf checks, reading R01.par, and the harmonic
/// COMTRADE layouts the daily jobs write.
/// </summary>
public class Rules : IDisposable
{
    private readonly Env env = new Env();

    public void Dispose() => env.Dispose();

    private MainService ServiceWithInf(string inf)
    {
        // MainService finds Recorder.inf through Share.BINDir, so that is set before it is built.
        // The value is static and shared by every test that sets it.
        Share.BINDir = env.Root;
        File.WriteAllText(Path.Combine(env.Root, "Recorder.inf"), inf);
        return new MainService();
    }

    [Theory]
    [InlineData("RecID=\n", -4)]
    [InlineData("RecID=A1\n", 5)]
    [InlineData("RecID=1\n", -4)]                                  // no SetupPath
    [InlineData("RecID=1\nSetupPath={S}\n", -5)]                   // no DataPath
    [InlineData("RecID=1\nSetupPath={S}\nDataPath={D}\n", -6)]     // no BINDir
    [InlineData("RecID=7\nSetupPath={S}\nDataPath={D}\nBINDir=b\n", 0)]
    public void RecorderInf_EachMissingOrBadEntryHasItsCode(string inf, int expected)
    {
        // {S} and {D} become the real setup and data directories.
        MainService service = ServiceWithInf(inf.Replace("{S}", env.Setup).Replace("{D}", env.Data));
        Assert.Equal(expected, service.InitRecorderInfo());
        if (expected == 0)
        {
            // A one-digit RecID is padded to two digits.
            Assert.Equal("07", service.RecIdStr);
            Assert.EndsWith("DailyFlag", service.FDirPqDailyFlg);
        }
    }

    [Fact]
    public void RecorderInf_Missing_IsReportedAndInitializeFails()
    {
        Share.BINDir = env.Root;
        MainService service = new MainService();
        Assert.Equal(-2, service.InitRecorderInfo());
        // A missing Recorder.inf gives -2, while Initialize reports 1 rather than that code.
        Assert.Equal(1, service.Initialize());
    }

    [Fact]
    public void Par_SampleHeaderChannelsAndLineGroupAreRead()
    {
        MainService service = ServiceWithInf(env.Inf());
        Assert.Equal(0, service.Initialize());

        var h = service.Par.Rec.h;
        Assert.Equal("Station A", h.station);
        Assert.True(h.IsContPQData && h.AutoPQDIF && h.IsDoPqHar);
        Assert.Equal(6, h.nAnCh);
        Assert.Equal(30, h.nTrCh);
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, service.Par.Rec.pql[0].PqPhsAn.ToArray());
        Assert.Equal(1, service._nRVC);
        Assert.True(service.MainPqFlag.Enabled);
        // THD on A1 and A4, TDD on A4 and TRD on A1 are four harmonic channels.
        Assert.Equal(new[] { "IHR01T1A1", "IHR01T2A4", "DIHR01T3A4", "RIHR01T4A1" }, service.IdvHarNames);
    }

    [Fact]
    public void Par_RetentionBelowTwoDaysIsRaised_AndAMissingParFails()
    {
        string par = Path.Combine(env.Setup, "R01.par");
        string[] lines = File.ReadAllLines(par);
        string[] header = lines[0].Substring("Header=".Length).Split(',');
        // Zero days is raised to the two-day minimum, which keeps three files.
        header[41] = "0"; // Daily10mPQDays
        lines[0] = "Header=" + string.Join(",", header);
        File.WriteAllLines(par, lines);

        MainService service = ServiceWithInf(env.Inf());
        Assert.Equal(0, service.Initialize());
        Assert.Equal(2, service.Par.Rec.h.Daily10mPQDays);
        Assert.Equal(3, service.NFilesPQTr10m);

        File.Delete(par);
        // With R01.par gone, InitPar returns 6.
        Assert.Equal(6, service.InitPar());
    }

    [Fact]
    public void Comtrade_EmptyDatFile_HasNumberedRowsOf208Bytes()
    {
        string dat = Path.Combine(env.Root, "e.dat");
        // Each row is 8 bytes of sample number and timestamp plus 200 data bytes, so 54 rows take
        // 54 × 208. The last row starts at 53 × 208 and holds sample number 54.
        AppComtrade.MakeEmptyDatFile(dat, 54, 200);

        byte[] bytes = File.ReadAllBytes(dat);
        Assert.Equal(54 * 208, bytes.Length);
        Assert.Equal(54, BitConverter.ToInt32(bytes, 53 * 208));
        Assert.All(bytes.Skip(8).Take(200), b => Assert.Equal(0, b));
    }

    [Fact]
    public void Comtrade_ReadHarmonic_GivesColumnsPerOrder_AndZeroesPastTheFileEnd()
    {
        string dat = Path.Combine(env.Root, "h.dat");
        using (var w = new BinaryWriter(File.Create(dat)))
        {
            for (int r = 0; r < 2; r++)
            {
                w.Write(r + 1);
                w.Write(r * 3000);
                for (int c = 0; c < 50; c++) w.Write(r * 100f + c);
            }
        }

        // The result is indexed [column][row]. Row 1, column 49 is 100 + 49 = 149, and rows past
        // the two written read as zero, up to the 1008 asked for.
        float[][] data = AppComtrade.ReadHarmonicComtrade(dat, 1008);
        Assert.Equal(50, data.Length);
        Assert.Equal(1008, data[0].Length);
        Assert.Equal(149f, data[49][1]);
        Assert.Equal(2f, data[2][0]);
        Assert.Equal(0f, data[0][2]);
    }

    /// <summary>
    /// 1008 rows at 0.001666667 is a week of 10 min rows (7 × 144). 0.000011574 is one row a day
    /// for 366 rows, and 0.000001653 one row a week for 54.
    /// </summary>
    [Theory]
    [InlineData(AppComtrade.HarCfgConvertType.VSTHD2STHW, "0.001666667,1008")]
    [InlineData(AppComtrade.HarCfgConvertType.VSTHD2P99VSTHY, "0.000011574,366")]
    [InlineData(AppComtrade.HarCfgConvertType.STHW2P95STHY, "0.000001653,54")]
    public void Comtrade_ConvertHarCfg_SetsNameRateRowsAndStart(AppComtrade.HarCfgConvertType type, string rateLine)
    {
        string src = Path.Combine(env.Root, "src.cfg"), dst = Path.Combine(env.Root, "dst.cfg");
        var cfg = new System.Collections.Generic.List<string> { "Station A,IHR01T1A1_VShort_3sec_Daily,1999", "50,50A,0D" };
        for (int i = 1; i <= 50; i++) cfg.Add($"{i},h{i + 1:D2},A,,%,1,0,0,-32767,32767,1,1,S");
        // The source is a 3 s daily file: 86400 / 3 = 28800 rows.
        cfg.AddRange(new[] { "60", "1", "0.333333,28800", "13/12/2026,00:00:00.000000", "13/12/2026,00:00:00.000000", "FLOAT32", "1" });
        File.WriteAllLines(src, cfg);

        Assert.Equal(0, AppComtrade.ConvertHarCfg(type, src, "NEWNAME", dst, "06/12/2026"));
        string[] lines = File.ReadAllLines(dst);
        Assert.Equal("Station A,NEWNAME,1999", lines[0]);
        // The count line, the 50 channel lines and the frequency line are copied unchanged. The
        // rate line sits at index 54, and start and trigger time take the given date at midnight.
        Assert.Equal(cfg.Skip(1).Take(52), lines.Skip(1).Take(52));
        Assert.Equal(rateLine, lines[54]);
        Assert.Equal("06/12/2026,00:00:00.000000", lines[55]);
        Assert.Equal("06/12/2026,00:00:00.000000", lines[56]);
        Assert.Equal("FLOAT32", lines[57]);

        // A cfg cut to 40 lines must give a nonzero code.
        File.WriteAllLines(src, cfg.Take(40));
        Assert.NotEqual(0, AppComtrade.ConvertHarCfg(type, src, "NEWNAME", dst, "06/12/2026"));
    }
}
