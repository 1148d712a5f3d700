/*
 * Exercises SelreNia's MainForm job by job, each test opening its own FormDriver so the BIN
 * folder, form and dialog answers start fresh. Most tests pick a sample SCD, check IEDs, set the
 * translate-for combo or the SEL menu option, call button_Start_Click, then assert on the log and
 * on the R01.par, R01.gpar, numbered backups and Init618.rep left in the folders. Confirmation
 * dialogs raised inside Start are answered by the driver's timer, Yes unless a test sets Answer.
 * Other tests cover the checks Start makes before translating, the .tcmd command poll and the log
 * clear button.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SelreNia.Tests
{
  /// <summary>
  /// One test per job of SelreNia's window, driven through MainForm's own handlers.
  /// </summary>
  public class MainFormJobTests
  {
    [Fact]
    public void SelectScd_ListsEverySubscriberNamedInTheControlBlocks()
    {
      using (var d = new FormDriver())
      {
        // SelectScd copies the sample and fills the IED list from its control blocks.
        d.SelectScd("Sample.scd");
        // REC2 follows REC1 directly in GCB1, and REC2 follows OTHER directly in MSVCB02.
        Assert.Equal(new[] { "OTHER", "REC1", "REC2" }, d.IedNames);
      }
    }

    [Fact]
    public void SelOption_ForcesGooseOnlyAndListsTheScdsIeds()
    {
      using (var d = new FormDriver())
      {
        d.SelectScd("SampleSel.scd");
        var sel = d.Get<ToolStripMenuItem>("checkBox_SelGooseTransMethod");
        var translateFor = d.Get<ComboBox>("comboBox_TranslateFor");
        // Index 2 is the SV-only choice, set first to show that the SEL option overrides it and
        // then gives it back.
        translateFor.SelectedIndex = 2;

        // Checking SEL forces index 1, locks the combo and relists the IEDs from SampleSel.scd.
        sel.Checked = true;
        Assert.Equal(1, translateFor.SelectedIndex);
        Assert.False(translateFor.Enabled);
        Assert.Equal(new[] { "REC1", "REC2" }, d.IedNames);

        // Unchecking restores index 2 and re-enables the combo, so the earlier choice is
        // remembered.
        sel.Checked = false;
        Assert.Equal(2, translateFor.SelectedIndex);
        Assert.True(translateFor.Enabled);
      }
    }

    [Fact]
    public void Start_GooseAndSv_WritesParGparBackupsAndInit618()
    {
      using (var d = new FormDriver())
      {
        d.SelectScd("Sample.scd");
        d.CheckIeds("REC1", "REC2");
        // With the combo left as the form opens, Start writes both the par and the gpar.
        d.Call("button_Start_Click");

        Assert.Contains(">> Translation successful.", d.Log);
        string par = File.ReadAllText(Path.Combine(d.Setup, "R01.par"));
        // One stream slot per subscribed stream, C1S1 and C1S2, and channel A9 carries the
        // publisher stream, control block, description and signal.
        Assert.Contains("C1S1=\"PUB1_SV1\"", par);
        Assert.Contains("C1S2=\"PUB2_SV1\"", par);
        Assert.Contains("A9=\"PUB2_SV1/MSVCB02/Bus 2 merging unit/Ia\",c,", par);
        // R01.par_01 is the numbered backup taken before the par is rewritten.
        Assert.True(File.Exists(Path.Combine(d.Setup, "R01.par_01")));
        string gpar = File.ReadAllText(Path.Combine(d.Setup, "R01.gpar"));
        Assert.Contains("<DEVICES num=\"2\" retrans=\"nocap\">", gpar);
        Assert.Contains("<DA type=\"stVal\">PUB1 LD0/PTRC1.Tr.stVal</DA>", gpar);
        Assert.Contains("<DA type=\"stVal\">PUB2 LD0/BFRBRF1.OpEx.stVal</DA>", gpar);
        Assert.True(File.Exists(Path.Combine(d.Bin, "Init618.rep")));

        // A second run with other content keeps the old gpar as a backup.
        File.WriteAllText(Path.Combine(d.Setup, "R01.gpar"), "<DEVICES num=\"0\" retrans=\"cap\"/>");
        // The gpar on disk now differs from what Start writes, so the second run keeps it as
        // R01.gpar_01.
        d.Call("button_Start_Click");
        Assert.True(File.Exists(Path.Combine(d.Setup, "R01.gpar_01")));
      }
    }

    [Fact]
    public void Start_GooseOnly_WritesTheGparAlone()
    {
      using (var d = new FormDriver())
      {
        d.SelectScd("Sample.scd");
        d.CheckIeds("REC2");
        // Index 1 translates GOOSE only, so the par text must stay exactly as it was.
        d.Get<ComboBox>("comboBox_TranslateFor").SelectedIndex = 1;
        string parBefore = File.ReadAllText(Path.Combine(d.Setup, "R01.par"));
        d.Call("button_Start_Click");

        Assert.Contains(">> Translation successful.", d.Log);
        Assert.Equal(parBefore, File.ReadAllText(Path.Combine(d.Setup, "R01.par")));
        string gpar = File.ReadAllText(Path.Combine(d.Setup, "R01.gpar"));
        // Checking REC2 alone still yields two GOOSE devices.
        Assert.Contains("<DEVICES num=\"2\"", gpar);
      }
    }

    [Fact]
    public void Start_SvOnly_WritesTheParAlone()
    {
      using (var d = new FormDriver())
      {
        d.SelectScd("Sample.scd");
        d.CheckIeds("REC1");
        // Index 2 translates SV only, so no gpar is created.
        d.Get<ComboBox>("comboBox_TranslateFor").SelectedIndex = 2;
        d.Call("button_Start_Click");

        Assert.Contains(">> Translation successful.", d.Log);
        Assert.False(File.Exists(Path.Combine(d.Setup, "R01.gpar")));
        string par = File.ReadAllText(Path.Combine(d.Setup, "R01.par"));
        Assert.Contains("C1S1=\"PUB1_SV1\"", par);
        // Only one stream is subscribed by REC1, so the chassis keeps one stream slot.
        Assert.DoesNotContain("C1S2=", par);
      }
    }

    [Fact]
    public void Start_SelSubscriber_WritesTheSubscribedPublishers()
    {
      using (var d = new FormDriver())
      {
        d.SelectScd("SampleSel.scd");
        // In SEL mode the gpar lists the publisher control blocks that the checked IEDs subscribe
        // to, with data attributes written as a path or as a type name in parentheses.
        d.Get<ToolStripMenuItem>("checkBox_SelGooseTransMethod").Checked = true;
        d.CheckIeds("REC1", "REC2");
        d.Call("button_Start_Click");

        Assert.Contains(">> Translation successful.", d.Log);
        string gpar = File.ReadAllText(Path.Combine(d.Setup, "R01.gpar"));
        Assert.Contains("<CBREF>PUB1LD0/LLN0$GO$GCB1</CBREF>", gpar);
        Assert.Contains("<DA type=\"stVal\">PUB1 CFG/PTRC1.Tr.general</DA>", gpar);
        Assert.Contains("<DA type=\"q\">PUB1 CFG (BVstring13)</DA>", gpar);
        Assert.Contains("<DA type=\"t\">PUB1 CFG (Utctime)</DA>", gpar);
        Assert.Contains("<DA type=\"stVal\">PUB2 CFG (BOOL)</DA>", gpar);
      }
    }

    [Fact]
    public void Start_LogsTheErrorsItChecksFor()
    {
      using (var d = new FormDriver())
      {
        // The checks are hit in turn, each step fixing the previous fault: missing SCD, no IED
        // checked, incomplete Recorder.inf, then no Recorder.inf.
        d.Get<TextBox>("textBox_ScdFileDir").Text = Path.Combine(d.Bin, "none.scd");
        d.Call("button_Start_Click");
        Assert.Contains(">> Error: Please select a valid SCD file.", d.Log);

        d.SelectScd("Sample.scd");
        d.Call("button_Start_Click");
        Assert.Contains(">> Error: Please select IED Name(s)", d.Log);

        d.CheckIeds("REC1");
        // RecID without SetupPath fails the inf check.
        File.WriteAllText(Path.Combine(d.Bin, "Recorder.inf"), "RecID=1\n");
        d.Call("button_Start_Click");
        Assert.Contains(">> Error: 'RecID' or 'SetupPath' is empty in 'Recorder.inf'.", d.Log);

        File.Delete(Path.Combine(d.Bin, "Recorder.inf"));
        d.Call("button_Start_Click");
        Assert.Contains(">> Error: Cannot find '", d.Log);
        // After a logged error Start leaves its button enabled.
        Assert.True(d.Get<Button>("button_Start").Enabled);
      }
      // Without R01.par the translation is aborted before any gpar is written.
      using (var d = new FormDriver(withPar: false))
      {
        d.SelectScd("Sample.scd");
        d.CheckIeds("REC1");
        d.Call("button_Start_Click");
        Assert.Contains(">> Cannot find '", d.Log);
        Assert.Contains(">> Translation aborted.", d.Log);
        Assert.False(File.Exists(Path.Combine(d.Setup, "R01.gpar")));
      }
    }

    [Fact]
    public void Start_AnsweredNo_WritesNothing()
    {
      using (var d = new FormDriver())
      {
        // Declining the confirmation stops Start before either output is written.
        d.Answer = "No";
        d.SelectScd("Sample.scd");
        d.CheckIeds("REC2");
        d.Call("button_Start_Click");
        Assert.Contains(">> User canceled the process.", d.Log);
        Assert.False(File.Exists(Path.Combine(d.Setup, "R01.gpar")));
        Assert.False(File.Exists(Path.Combine(d.Bin, "Init618.rep")));
      }
    }

    [Fact]
    public void CommandFiles_AreConsumedAndClosCloses()
    {
      using (var d = new FormDriver())
      {
        File.WriteAllText(Path.Combine(d.Bin, "Other.tcmd"), "");
        // Any .tcmd file is deleted when polled, but only clos closes the form.
        d.Call("timer_GetTcmd_Tick");
        Assert.False(File.Exists(Path.Combine(d.Bin, "Other.tcmd")));
        Assert.True(d.Form.Visible);

        File.WriteAllText(Path.Combine(d.Bin, "clos.tcmd"), "");
        d.Call("timer_GetTcmd_Tick");
        Assert.True(d.Form.IsDisposed);
        // After the close, MainForm.Instance gives a new form rather than the disposed one.
        Assert.NotSame(d.Form, MainForm.Instance);
      }
    }

    [Fact]
    public void ClearLog_EmptiesTheLog()
    {
      using (var d = new FormDriver())
      {
        // With no SCD selected, Start logs an error, which gives the log some text to clear.
        d.Call("button_Start_Click");
        Assert.NotEqual("", d.Log);
        d.Call("button_ClearLog_Click");
        Assert.Equal("", d.Log);
      }
    }
  }
}
