/*
 * Tests the pieces the translation is built on, without the form: PARecord reading and writing
 * R01.par, GPARecord writing R01.gpar and its backup rule, and SCD parsing in normal and SEL mode.
 * The PAR and GPAR tests use a FormDriver only for its setup folder. The SCD tests read samples
 * straight from FormDriver.Samples, or from a temp copy whose attributes are rewritten by string
 * replacement. The failure cases go through button_Start_Click and check that a logged error
 * leaves no R01.gpar behind.
 */
using System.Collections.Generic;
using System.IO;
using AppSCD;
using CyleLio;
using ValviTor;
using Xunit;

namespace SelreNia.Tests
{
  /// <summary>
  /// The rules the translation rests on: the PAR file, the GPAR writer and the SCD reader.
  /// </summary>
  public class RuleTests
  {
    [Fact]
    public void Par_ReadThenWrite_KeepsChassisStreamsAndChannels()
    {
      using (var d = new FormDriver())
      {
        string file = Path.Combine(d.Setup, "R01.par");
        // Adds a stream line for chassis 1 and a second analog channel, so reading must merge them
        // with the sample's entries.
        File.AppendAllText(file, "C1S1=\"MU1\",\"01:0C:CD:04:00:01\",L,8,i,8,Y,0.001|0.001|0.001|0.001|0.01|0.01|0.01|0.01\n" +
                                 "A2=\"Feeder 2 Ib\",c,400.0,100.0,0.0,Ib,-1,-1,-1\n");
        // Record number 1 maps to R01.par in the setup folder.
        var par = new PARecord(d.Setup, 1);
        // ReadRec returns false on success, as WriteRec does below.
        Assert.False(par.ReadRec(""));
        Assert.Equal("Station A", par.Rec.h.station);
        Assert.True(par.Rec.c[0].IsGPU);
        Assert.Equal(2, par.Rec.c[0].Sv.Count);
        Assert.Equal("MU1", par.Rec.c[0].Sv[0].SvId);
        Assert.Equal(18, par.NSvAnAtGPU(0));
        Assert.Equal("Feeder 2 Ib", par.Rec.a[1].adesc);

        Assert.False(par.WriteRec(""));
        // Reading the written file back shows that the stream ID, CT/PT ratio and channel flag
        // survive a round trip.
        var back = new PARecord(d.Setup, 1);
        back.ReadRec("");
        Assert.Equal("MU1", back.Rec.c[0].Sv[0].SvId);
        Assert.Equal(400.0f, back.Rec.a[1].ctpt_ratio);
        Assert.Equal('c', back.Rec.a[1].vcflag);
        // The third line of the rewritten file is the chassis line, now of type GPU with 2
        // streams.
        Assert.StartsWith("C1=AAAAAAXXXX,127.0.0.1,0,0,GPU,2,", File.ReadAllText(file).Split('\n')[2]);
      }
    }

    [Fact]
    public void Start_ChassisWithTooFewAnalogCards_StopsBeforeWriting()
    {
      using (var d = new FormDriver())
      {
        string file = Path.Combine(d.Setup, "R01.par");
        // Changing one letter of the chassis card string leaves chassis 1 short of A cards for two
        // SV streams.
        File.WriteAllText(file, File.ReadAllText(file).Replace("AAAAAAXXXX", "AAAVAAXXXX"));
        d.SelectScd("Sample.scd");
        d.CheckIeds("REC1", "REC2");
        d.Call("button_Start_Click");
        Assert.Contains(">> PAR Error: Not enough 'A' cards in chassis #1 for 2 SV streams.", d.Log);
        Assert.False(File.Exists(Path.Combine(d.Setup, "R01.gpar")));
      }
    }

    [Fact]
    public void Gpar_SameContent_LeavesTheFileAndMakesNoBackup()
    {
      using (var d = new FormDriver())
      {
        var gpar = new GPARecord(d.Setup, 1);
        // One device with one timestamp point, which the writer emits with type "t".
        gpar.GoDevCollect.CapRetrans = RETRANS.CAP;
        gpar.GoDevCollect.GoDevs = new[] { new GooseDevice { DeviceName = "D1", CbRef = "cb", GoId = "id", DatSet = "ds",
          Points = new[] { new GoosePoint { Name = "p", Type = GOOSE_POINT_TYPE.Timestamp } } } };
        gpar.CreateGparFile("");
        string text = File.ReadAllText(gpar.FullFileName);
        Assert.Contains("<DEVICES num=\"1\" retrans=\"cap\">", text);
        Assert.Contains("<ALLDATA num=\"1\">", text);
        Assert.Contains("<DA type=\"t\">p</DA>", text);

        // Writing identical content again makes neither a numbered backup nor a .modify file.
        gpar.CreateGparFile("");
        Assert.Empty(Directory.GetFiles(d.Setup, "R01.gpar_*"));
        Assert.Empty(Directory.GetFiles(d.Setup, "*.modify"));
      }
    }

    [Fact]
    public void Scd_CountsOnlyControlBlocksThatNameASelectedIed()
    {
      // Only REC2 is selected and the third argument is false, so only control blocks naming REC2
      // are counted.
      var scd = new SCD(Path.Combine(FormDriver.Samples, "Sample.scd"), new List<string> { "REC2" }, false);
      Assert.Equal("SampleSubstation", scd.HeaderId);
      Assert.Equal(2, scd.nGoose);
      Assert.Equal(1, scd.nSV);
      Assert.False(scd.Ied[0].AP[0].LD[0].hasSV);
      Assert.True(scd.Ied[1].AP[0].LD[0].hasSV);
      // "general" is read as "stVal".
      Assert.Equal("stVal", scd.Ied[0].AP[0].LD[0].DS[0].FCDA[0].daName);
    }

    [Fact]
    public void SelScd_ReadsSubscriptionsOnceWithTheirInputs()
    {
      string file = Path.GetTempFileName();
      // REC2 subscribes to PUB1 as REC1 does; the publisher is listed once.
      File.WriteAllText(file, File.ReadAllText(Path.Combine(FormDriver.Samples, "SampleSel.scd"))
        .Replace("iedName=\"PUB2\"", "iedName=\"PUB1\"").Replace("appId=\"PUB2_GOOSE1\" goCbRef=\"PUB2LD0/LLN0$GO$GCB2\" datSetRef=\"PUB2LD0/LLN0$GooseDS2\"",
                                                             "appId=\"PUB1_GOOSE1\" goCbRef=\"PUB1LD0/LLN0$GO$GCB1\" datSetRef=\"PUB1LD0/LLN0$GooseDS1\""));
      // The third argument is true here, reading subscriptions instead of the control-block
      // subscriber lists used in the test above.
      var scd = new SCD(file, new List<string> { "REC1", "REC2" }, true);
      // The temp copy is deleted as soon as it has been parsed.
      File.Delete(file);

      Assert.Equal(1, scd.nSelGoose);
      Assert.Equal(4, scd.nSelGoosePoints);
      Assert.Equal(2, scd.Ied[0].AP[0].LD[0].ExtRef.Count);
      Assert.Equal("VB001", scd.Ied[0].AP[0].LD[0].ExtRef[0].intAddr);
      var entry = scd.SelGseDevices[0].esel_GooseRxEntry[0];
      Assert.Equal(new[] { "BOOL", "BVstring13" }, entry.Type);
      Assert.Equal(new[] { true, false }, entry.IsInput);
      Assert.Empty(scd.Ied[0].AP[0].LD[0].GSEC);
    }

    [Fact]
    public void Start_SelEntryWithoutExtRef_IsReported()
    {
      using (var d = new FormDriver())
      {
        // Renaming VB002 to VB099 leaves the GooseRxEntry for VB002 without a matching ExtRef.
        File.WriteAllText(Path.Combine(d.Bin, "SampleSel.scd"), File.ReadAllText(Path.Combine(FormDriver.Samples, "SampleSel.scd")).Replace("intAddr=\"VB002\"", "intAddr=\"VB099\""));
        d.Get<System.Windows.Forms.TextBox>("textBox_ScdFileDir").Text = Path.Combine(d.Bin, "SampleSel.scd");
        d.Get<System.Windows.Forms.ToolStripMenuItem>("checkBox_SelGooseTransMethod").Checked = true;
        d.CheckIeds("REC1");
        d.Call("button_Start_Click");
        Assert.Contains("\"PUB1\" No matching ExtRef from Inputs for esel:GooseRxEntry \" {(VB002$stVal)BOOL,Utctime}\".", d.Log);
        // That error stops the translation before the gpar is written.
        Assert.False(File.Exists(Path.Combine(d.Setup, "R01.gpar")));
      }
    }
  }
}
