/*
 * Drives RaldeRia's MainForm through its jobs in xunit tests. Each test starts the window from a
 * generated Recorder.inf through its own Env, calls handlers by name, then reads back the log text
 * box, private fields and files under the test's data and setup folders. Timer ticks are not
 * waited for: the private Beat counter is set first, then timer_Main_Tick is invoked and messages
 * are pumped, so a test lands on a chosen beat in one call. Static form fields such as AboutForm
 * and SftpLogForm are read by reflection. Cleanup goes to Env in Dispose, which xunit calls after
 * each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RaldeRia;
using RaldeRia.Services;
using SolmeTo.Recorder.Comm.SFTP;
using Xunit;

/// <summary>
/// Each job as the window runs it: the form is shown (Load starts the service), then its menu
/// handlers and timer tick are called as their events would call them.
/// </summary>
public class WindowJobs : IDisposable
{
    /// <summary>
    /// One Env per class instance; xunit builds a new WindowJobs for every test, so folders and
    /// forms are not carried from one test to the next.
    /// </summary>
    private readonly Env env = new Env();
    /// <summary>One timer tick with Beat set first (an odd Beat after the tick polls command files).</summary>
    private static void Tick(MainForm f, int beatBefore)
    {
        // Beat is written rather than counted up, so reaching a late beat such as 597 or 599 takes
        // a single tick.
        Env.Set(f, "Beat", beatBefore);
        Env.Click(f, "timer_Main_Tick");
        // Pumping messages lets whatever the tick posted, such as a close or a visibility change,
        // take effect before the test asserts.
        Application.DoEvents();
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field fails here with a
    /// NullReferenceException.
    /// </summary>
    private static T Static<T>(string name) =>
        (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    public void Dispose()
    {
        env.Dispose();
    }

    [Fact]
    public void StartUp_ReadsSetup_MakesFolders_LogsRetention()
    {
        // Env.Inf() with no argument gives the baseline setup; later tests append lines to it or
        // replace keys in it.
        MainForm f = env.Start(env.Inf());

        Assert.Contains("AppHelper V3.4.8", Env.Log(f));
        Assert.DoesNotContain("Initialization Error", Env.Log(f));
        Assert.True(Directory.Exists(Path.Combine(env.Data, "PQData", "PQHar", "HarVeryShort")));
        Assert.True(Directory.Exists(Path.Combine(env.Data, "PQData", "PQReport", "Compliance Report", "Weekly")));
        // Retention counts go to HTrace01.wri in the setup folder, not to the log.
        string trace = File.ReadAllText(Path.Combine(env.Setup, "HTrace01.wri"));
        Assert.Contains("3s PQ: 8 daily records", trace);
        Assert.Contains("PQ Flag Weekly Summary: 54 weekly records", trace);
    }

    [Fact]
    public void StartUp_BrokenInf_LogsError_AndClosesAtTheTenMinuteBoundary()
    {
        // Without a RecID the inf fails its check, which logs both the missing key and the general
        // initialization error.
        MainForm f = env.Start("SetupPath=x\n");

        Assert.Contains("Error: 'RecID' is empty in 'Recorder.inf'.", Env.Log(f));
        Assert.Contains("AppHelper V3.4.8 Initialization Error!", Env.Log(f));
        // Beat 596 leaves the form open after the tick and 597 disposes it, so after an init error
        // the window closes at that exact boundary, not at once.
        Tick(f, 596);
        Assert.False(f.IsDisposed);
        Tick(f, 597);
        Assert.True(f.IsDisposed);
    }

    [Fact]
    public void Reinitialize_ReadsRecorderInfAgain()
    {
        MainForm f = env.Start(env.Inf());
        // Renaming DataPath to NoDataPath drops that one key while keeping the rest, so the reload
        // fails on DataPath alone.
        env.WriteBinInf(env.Inf().Replace("DataPath=", "NoDataPath="));
        Env.Click(f, "reinitializeToolStripMenuItem_Click");
        Assert.Contains("Error: 'DataPath' is empty in 'Recorder.inf'.", Env.Log(f));
        Assert.True(Env.Get<bool>(f, "IsInitError"));

        // Restoring the file clears IsInitError on the next reinitialize, so the flag is worked
        // out again on every reload.
        env.WriteBinInf(env.Inf());
        Env.Click(f, "reinitializeToolStripMenuItem_Click");
        Assert.False(Env.Get<bool>(f, "IsInitError"));
    }

    [Fact]
    public void CommandFiles_AreObeyedOnceAndDeleted()
    {
        MainForm f = env.Start(env.Inf());
        // Command files are named after the command with an .hcmd extension and are read from
        // Env.BaseDir.
        string Cmd(string name) => Path.Combine(Env.BaseDir, name + ".hcmd");

        File.WriteAllText(Cmd("Hide"), "");
        // Beat 10 is used for every command tick so that the tick reaches the command-file poll.
        Tick(f, 10);
        Assert.False(f.Visible);
        Assert.False(File.Exists(Cmd("Hide")));

        File.WriteAllText(Cmd("Show"), "");
        // Three files are handled in the same poll; the unknown name is logged rather than
        // stopping the others.
        File.WriteAllText(Cmd("Falt"), "");
        File.WriteAllText(Cmd("Bogus"), "");
        Tick(f, 10);
        Assert.True(f.Visible);
        Assert.Contains("Got comand (Falt)", Env.Log(f));
        Assert.Contains("Got unknown comand :Bogus", Env.Log(f));

        File.WriteAllText(Cmd("Init"), "");
        Tick(f, 10);
        Assert.Contains("Got comand (Init)", Env.Log(f));
        // Splitting on the banner plus a newline and subtracting one counts banner lines: one from
        // start-up and one from Init makes 2.
        Assert.Equal(2, Env.Log(f).Split(new[] { "AppHelper V3.4.8" + Environment.NewLine }, StringSplitOptions.None).Length - 1);

        File.WriteAllText(Cmd("Clos"), "");
        Tick(f, 10);
        Assert.True(f.IsDisposed);
        // After Clos no .hcmd file is left, so commands are deleted even when the form shuts down.
        Assert.Empty(Directory.GetFiles(Env.BaseDir, "*.hcmd"));
    }

    [Fact]
    public void SnapshotMemory_FromMenu_WritesMemoryTrace()
    {
        MainForm f = env.Start(env.Inf());
        Env.Click(f, "snapShotMemoryToolStripMenuItem_Click");

        Assert.Contains("Memory snapshot saved.", Env.Log(f));
        Assert.Contains("Memory Snapshot:", File.ReadAllText(Path.Combine(env.Setup, "MemoryTrace", "MemoryTrace01.wri")));
    }

    [Fact]
    public void SnapshotMemory_Periodic_OnlyWithDoMemTrace()
    {
        string memTrace = Path.Combine(env.Setup, "MemoryTrace", "MemoryTrace01.wri");
        MainForm f = env.Start(env.Inf());
        // Beat 599 reaches the periodic snapshot point; without DoMemTrace the trace file may
        // exist but must hold no snapshot.
        Tick(f, 599);
        Assert.False(File.Exists(memTrace) && File.ReadAllText(memTrace).Contains("Memory Snapshot:"));
        // The first form is closed before a second one starts with DoMemTrace=1 appended to the
        // inf.
        f.Close();

        f = env.Start(env.Inf("DoMemTrace=1\n"));
        Tick(f, 599);
        Assert.Contains("Memory Snapshot:", File.ReadAllText(memTrace));
    }

    [Fact]
    public void ShowDetailedHarmonicLimits_PutsTheLimitsInTheLog()
    {
        MainForm f = env.Start(env.Inf());
        Env.Click(f, "showDetailedHarmonicLimitsToolStripMenuItem_Click");

        string limits = Env.Get<MainService>(f, "m_service").DetailedHarmonicLimits;
        // The whole log equals the service's DetailedHarmonicLimits text, so this menu item
        // replaces the log rather than appending to it.
        Assert.Equal(limits, Env.Log(f));
        Assert.Contains(">>T1A1 bus voltage is 13.800 kV: Use IEEE519 THD limits for voltage channel.", limits);
        Assert.Contains("TRD", limits);
    }

    [Fact]
    public void ClearLog_ButtonAndMenu_AndAboutHidesOnClose()
    {
        MainForm f = env.Start(env.Inf());
        Env.Click(f, "button_ClearLog_Click");
        Assert.Equal("Log Cleared", Env.Log(f));
        // Text is appended straight to the box so the menu clear is tested on a non-empty log;
        // PerformClick goes through the item's event wiring instead of calling the handler by
        // name.
        Env.Get<TextBox>(f, "textBox_Msg").AppendText("more");
        Env.Get<ToolStripMenuItem>(f, "clearStatusLogToolStripMenuItem").PerformClick();
        Assert.Equal("Log Cleared", Env.Log(f));

        Env.Click(f, "aboutToolStripMenuItem_Click");
        Form about = Static<Form>("AboutForm");
        Assert.True(about.Visible);
        // Closing About only hides it, so the same static instance can be shown again.
        about.Close();
        Assert.False(about.Visible);
        Assert.False(about.IsDisposed);
    }

    [Fact]
    public void SftpLogWindow_ShowsAndFollowsTheLog()
    {
        MainForm f = env.Start(env.Inf());
        // Entries added before the window opens must appear as soon as it opens.
        SftpLog.Add("before open");
        Env.Click(f, "sftpLogToolStripMenuItem_Click");
        Form window = Static<Form>("SftpLogForm");
        TextBox box = (TextBox)window.Controls[0];
        Assert.Contains("before open", box.Text);

        SftpLog.Add("while open");
        // The box is updated through the message loop, so DoEvents is needed before each check;
        // Clear empties the box as well.
        Application.DoEvents();
        Assert.Contains("while open", box.Text);
        SftpLog.Clear();
        Application.DoEvents();
        Assert.Equal("", box.Text);

        // Like About, the SFTP log window hides on close and stays undisposed.
        window.Close();
        Assert.False(window.IsDisposed);
    }

    [Fact]
    public void Closing_HidesWhileDalvoBexRuns_ElseShutsDown()
    {
        MainForm f = env.Start(env.Inf());
        // A copy of /bin/sleep named DalvoBex, made executable with chmod, gives a running process
        // of that name for 60 seconds; this needs a Unix-like host.
        string fake = Path.Combine(env.Root, "DalvoBex");
        File.Copy("/bin/sleep", fake);
        Process.Start("chmod", "+x " + fake).WaitForExit();
        using (Process recorder = Process.Start(fake, "60"))
        {
            try
            {
                // While that process runs, Close only hides the form.
                f.Close();
                Assert.False(f.IsDisposed);
                Assert.False(f.Visible);
            }
            finally
            {
                // The process is killed in finally so a failed assertion cannot leave it running.
                recorder.Kill();
                recorder.WaitForExit();
            }
        }
        // Once the process has ended, Close disposes the form.
        f.Close();
        Assert.True(f.IsDisposed);
    }
}
