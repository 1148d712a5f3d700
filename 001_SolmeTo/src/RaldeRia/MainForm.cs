/*
 * Runs the helper's single window: on load it wires logging to the text box, reads pending command
 * files and initializes the MainService, then drives all periodic work from a one-second timer.
 * Each tick advances Beat, a seconds counter aligned to the wall-clock 10-minute block, which
 * schedules command polling every other second, fault post-processing every fifth tick, an
 * optional memory snapshot every ten minutes and the PQ daily job during hour 5. Commands arrive
 * as *.hcmd files in the program folder and are latched into CmdFlags. A latched Clos flag also
 * decides at closing time whether the service shuts down or the window only hides while a DalvoBex
 * process runs.
 */
#pragma warning disable S3011, S2699

using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaldeRia.UI;
using RaldeRia.Services;
using Shared = SolmeTo.Shared.Share;

namespace RaldeRia;

/// <summary>
/// Represents the primary window for RaldeRia.
/// </summary>
public class MainForm : Form
{
    /// <summary>
    /// Search pattern for command files in the bin folder; the file name without this extension
    /// must equal a CMD member name.
    /// </summary>
    private const string const_CmdFilePattern = "*.hcmd";
    private const string const_DefaultTraceFileName = "HTrace";

    /// <summary>
    /// Static, so one About window is shared for the life of the process and is only hidden and
    /// re-shown, never recreated.
    /// </summary>
    private static readonly About AboutForm = new About();
    private static readonly UI.SftpLogForm SftpLogForm = new UI.SftpLogForm();
    /// <summary>
    /// Enum.GetNames orders names by value, and CMD values run 0 to 4, so CmdNames[(int)CMD.X] is
    /// always the text "X".
    /// </summary>
    private static readonly string[] CmdNames = Enum.GetNames(typeof(CMD));
    /// <summary>
    /// Backing field for Instance; it is cleared on FormClosed so a later access builds a fresh
    /// form.
    /// </summary>
    private static MainForm OpenMainForm = null!;

    private readonly MainService m_service;
    /// <summary>
    /// One latched flag per CMD member, indexed by (int)CMD; GetRecCmd sets flags and DoRecCmd
    /// clears them, except Clos, which stays set.
    /// </summary>
    private readonly bool[] CmdFlags = new bool[CmdNames.Length];
    /// <summary>
    /// Set when MainFormInit fails; it stops the scheduled tasks and makes the timer close the form
    /// near the end of the 10-minute block.
    /// </summary>
    private bool IsInitError = false;
    /// <summary>
    /// Seconds counter: normally 0 to 599, the position within the current wall-clock 10-minute
    /// block, resynchronized every 600 ticks.
    /// </summary>
    private int Beat = 0;
    /// <summary>
    /// Counts ticks so that TaskEvery1Second only acts on every fifth call.
    /// </summary>
    private int BeatCounter5s = 0;
    /// <summary>
    /// Latches the daily task as done; it is cleared only once the hour reaches 7, so hour-5 passes
    /// after a success do not run it again.
    /// </summary>
    private bool DoneDailyTaskToday = false;
    /// <summary>
    /// Minute of the last 10-minute task run; -1 ensures the first pass always runs it.
    /// </summary>
    private int LastMinute = -1;

    private IContainer components = null!;
    private OpenFileDialog openFileDialog_SelectSCD;
    private TextBox textBox_Msg;
    private Button button_ClearLog;
    private Splitter splitter1;
    private System.Windows.Forms.Timer timer_Main;
    private StatusStrip statusStrip_MainForm;
    private Label label_hart;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem editToolStripMenuItem;
    private ToolStripMenuItem clearStatusLogToolStripMenuItem;
    private ToolStripMenuItem snapshotMemoryToolStripMenuItem;
    private ToolStripMenuItem helpToolStripMenuItem;
    private ToolStripMenuItem aboutToolStripMenuItem1;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem reinitializeToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripMenuItem showDetailedHarmonicLimitsToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripMenuItem savePQFlagSummaryToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripMenuItem sftpLogToolStripMenuItem;

    /// <summary>
    /// Commands that can be sent through command files in bin.
    /// </summary>
    private enum CMD
    {
        /// <summary>
        /// Each member name doubles as the exact, case-sensitive file name (before .hcmd) that
        /// raises its flag.
        /// </summary>
        Clos,
        Hide,
        Show,
        Init,
        Falt
    }

    /// <summary>
    /// Private so the window is only created through Instance.
    /// </summary>
    private MainForm()
    {
        InitializeComponent();
        m_service = new MainService();
    }

    /// <summary>
    /// Gets access to singleton instance of main window.
    /// </summary>
    public static MainForm Instance
    {
        get
        {
            // Lazy creation on first access; once the form closes the handler below resets the
            // field, and the next access constructs and initializes a new MainForm.
            if (OpenMainForm is null)
            {
                OpenMainForm = new MainForm();
                OpenMainForm.FormClosed += (_, _) =>
                {
                    OpenMainForm = null!;
                };
            }

            return OpenMainForm;
        }
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
        // set up bin folder
        Shared.BINDir = AppDomain.CurrentDomain.BaseDirectory;
        // redirect trace output to log display
        Shared.LogTextBox = textBox_Msg;
        // set up trace
        Shared.Trace = new QuaneBex.CTrace(Shared.BINDir, const_DefaultTraceFileName, 20, 15, 90, "wri");

        // Flags read here are only latched; they are acted on later when DoRecCmd's own poll finds
        // a new command file, and a latched Clos already affects FormClosing.
        try
        {
            GetRecCmd();
        }
        catch (Exception ex)
        {
            Shared.WriteExceptionMessage(ex);
        }
        statusStrip_MainForm.BackColor = statusStrip_MainForm.BackColor;
        AboutForm.Hide();

        // Runs after BINDir, the log box and the trace are set up, so initialization messages
        // reach both the window and the trace.
        InitializeMain();
    }

    /// <summary>
    /// Start This service
    /// </summary>
    private void MainForm_Shown(object sender, EventArgs e)
    {
        // if another instance of the APPRecord is running, hide self
        Process[] recorderProcesses = Process.GetProcessesByName("DalvoBex");
        if (recorderProcesses.Length != 0)
            this.Hide();
    }

    /// <summary>
    /// Form closing handler
    /// </summary>
    private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        try
        {
            // A Clos command or a shared close request always shuts the service down. Otherwise
            // the helper exits only when no DalvoBex process is running. Exceptions are
            // swallowed so a failed lookup or shutdown does not stop the close.
            if (CmdFlags[(int)CMD.Clos] || Shared.IsShareAskClosing)    // exit the service only
            {
                m_service.Shutdown();
            }
            else // recorder still on, do not exit
            {
                Process[] recorderProcesses = Process.GetProcessesByName("DalvoBex");
                if (recorderProcesses.Length != 0)
                {
                    this.Hide(); // just hide this one
                    e.Cancel = true;
                }
                else // recorder is off, exit both
                {
                    m_service.Shutdown();
                }
            }
        }
        catch
        {
            // ignored
        }
    }
    /// <summary>
    /// Perform first initialization.
    /// </summary>
    private void InitializeMain()
    {
        DoneDailyTaskToday = false;
        IsInitError = false;
        // A non-zero result, including -1 from an exception, marks the init error, which stops the
        // scheduled tasks and later closes the form from the timer.
        if (MainFormInit() != 0)
        {
            IsInitError = true;
            Shared.WriteLine("AppHelper V3.4.8 Initialization Error!", true);
        }
        else
        {
            // write out our retention settings
            string settingsInfo =
                "\r\nPQ data retention settings:\r\n" +
                $"  3s PQ: {m_service.NFilesPQTr3s} daily records\r\n" +
                $"  10min trend: {m_service.NFilesPQTr10m} daily records\r\n" +
                $"  2h trend: {m_service.NFilesPQTr2h} weekly records\r\n" +
                $"  Pst Flicker: {m_service.NFilesPQPst} daily records\r\n" +
                $"  Plt Flicker: {m_service.NFilesPQPlt} weekly records\r\n" +
                $"  3s daily PQ Harmonic: {m_service.NFilesPQIHVShort} daily records\r\n" +
                $"  10min weekly PQ Harmonic: {m_service.NFilesPQIHShort} weekly records\r\n" +
                $"  PQ Flag: {m_service.NFilesPQFlg} daily records\r\n" +
                $"  PQ Flag Weekly Summary: {m_service.NFilesPQWeeklyFlg} weekly records";

            Shared.WriteToTrace(settingsInfo, false);
            Shared.WriteLine("AppHelper V3.4.8", isTrace: false);
        }
    }

    /// <summary>
    /// MainForm service start-up.
    /// </summary>
    /// <returns>Non-zero return code indicates failure.</returns>
    private int MainFormInit()
    {
        DateTime tNow = DateTime.Now;
        // Aligns Beat to the wall clock: at 12:37:25, 37 % 10 = 7, so Beat = 7 * 60 + 25 = 445,
        // and the 10-minute pass fires 155 ticks later at 12:40:00.
        Beat = tNow.Minute % 10 * 60 + tNow.Second;
        try
        {
            // The timer stays off while Initialize runs and is turned back on in finally even on
            // failure, because the init-error close depends on ticks continuing.
            timer_Main.Enabled = false;
            return m_service.Initialize();
        }
        catch (Exception ex)
        {
            Shared.WriteExceptionMessage(ex, caller: nameof(MainFormInit));
            return -1;
        }
        finally
        {
            timer_Main.Enabled = true;
        }
    }

    /// <summary>
    /// Timer procedure to periodically check file system for updates
    /// </summary>
    private void timer_Main_Tick(object sender, EventArgs e)
    {
        Beat++;
        // Caps Beat when no resync happens, such as after an init error, where MainLoop returns
        // before reaching the resync.
        if (Beat >= 600 * 100) Beat = 0;
        MainLoop(Beat % 60 == 0);
        // Heartbeat marker that alternates each tick, showing the timer is alive.
        label_hart.Text = (Beat & 1) != 0 ? "*" : " ";
        // With Beat aligned at init, this closes the form around second 598 of the block. Example:
        // a failure at 12:03:20 (Beat 200) closes about 398 ticks later. If FormClosing cancels,
        // the close is retried every tick.
        if (IsInitError && Beat >= 598) Close();
    }

    /// <summary>
    /// Timer Calls
    /// </summary>
    /// <param name="is60Sec">Flag indicating 5 sec*12=1  minutes.</param>
    private void MainLoop(bool is60Sec)
    {
        // do things every other second
        if ((Beat & 1) != 0)
        {
            // Odd beats only, so command files are polled about every two seconds.
            DoRecCmd();
        }

        // Nothing to do if something is wrong
        if (IsInitError) return;

        // Called every tick, but it acts only every fifth call.
        TaskEvery1Second();

        // do every 60 seconds
        if (!is60Sec) return;
        DateTime tNow = DateTime.Now;

        // Only a multiple of 60 at or above 600 passes here, which happens once per 10-minute
        // block. Beat is then reset from the clock, e.g. to 0 at 12:40:00, or to 2 if the ticks
        // lagged to 12:40:02.
        if (Beat >= 10 * 60) Beat = tNow.Minute % 10 * 60 + tNow.Second; else return;

        // Guards against running the 10-minute task twice in the same wall-clock minute.
        if (LastMinute != tNow.Minute)
        {
            LastMinute = tNow.Minute;
            TaskEvery10Minutes();
        }

        // The daily task is attempted only on 10-minute passes during hour 5, so a failure (false)
        // is retried on the next pass within that hour.
        if (DoneDailyTaskToday)
        {
            if (tNow.Hour >= 7) DoneDailyTaskToday = false;
        }
        else if (tNow.Hour == 5)   // test time
        {
            if (TaskEveryDay(tNow))
            {
                DoneDailyTaskToday = true;
            }
            // WinForms timer ticks are not delivered while this handler runs, so seconds spent in
            // the daily task are missed; resyncing Beat keeps it aligned with the clock.
            tNow = DateTime.Now;
            Beat = tNow.Minute % 10 * 60 + tNow.Second;
        }
    }

    /// <summary>
    /// Read all commands from file in bin.
    /// </summary>
    private bool GetRecCmd()
    {
        bool hasCmd = false;
        try
        {
            foreach (string fn in Directory.EnumerateFiles(Shared.BINDir, const_CmdFilePattern))
            {
                string shortName = Path.GetFileNameWithoutExtension(fn);
                // Exact string equality with the enum name; a name in different case falls through
                // to the unknown-command branch.
                if (shortName == CmdNames[(int)CMD.Clos])
                {
                    CmdFlags[(int)CMD.Clos] = true;
                    hasCmd = true;
                }
                else if (shortName == CmdNames[(int)CMD.Hide])
                {
                    CmdFlags[(int)CMD.Hide] = true;
                    hasCmd = true;
                }
                else if (shortName == CmdNames[(int)CMD.Show])
                {
                    CmdFlags[(int)CMD.Show] = true;
                    hasCmd = true;
                }
                else if (shortName == CmdNames[(int)CMD.Init])
                {
                    CmdFlags[(int)CMD.Init] = true;
                    hasCmd = true;
                }
                else if (shortName == CmdNames[(int)CMD.Falt])
                {
                    CmdFlags[(int)CMD.Falt] = true;
                    hasCmd = true;
                }
                else
                {
                    // Unknown names are logged and still deleted below.
                    Shared.WriteLine("Got unknown comand :" + shortName, true);
                }

                // Every matched file is deleted so a command is consumed once. A failed delete is
                // logged without ending the loop, and the file is then read again on the next
                // poll.
                try
                {
                    Shared.DeleteFileWithRetry(fn);
                }
                catch (Exception ex)
                {
                    Shared.WriteExceptionMessage(ex, "Delete CMD");
                }
            }
        }
        catch (Exception ex)
        {
            Shared.WriteExceptionMessage(ex);
            // Returns false on an enumeration failure, so DoRecCmd skips that round even if flags
            // were latched.
            return false;
        }

        // True only when at least one recognized command file was seen in this call.
        return hasCmd;
    }

    /// <summary>
    /// Do one round of command check and take proper action.
    /// </summary>
    private void DoRecCmd()
    {
        // Latched flags are acted on only when this round found a new recognized file.
        if (!GetRecCmd()) return;

        // Clos takes priority, leaves the other flags untouched and is never cleared, so
        // FormClosing then shuts the service down instead of only hiding.
        if (CmdFlags[(int)CMD.Clos])
        {
            Shared.WriteLine("Got comand (Clos)");
            Close();
        }
        else
        {
            // Hide is handled before Show, so when both arrive in one round the window ends up
            // shown; Init runs last, after Falt.
            if (CmdFlags[(int)CMD.Hide])
            {
                CmdFlags[(int)CMD.Hide] = false;
                Hide();
            }
            if (CmdFlags[(int)CMD.Show])
            {
                CmdFlags[(int)CMD.Show] = false;
                Show();
            }
            if (CmdFlags[(int)CMD.Falt])
            {
                CmdFlags[(int)CMD.Falt] = false;
                Shared.WriteLine("Got comand (Falt)");
                // Manual trigger to check and download latest events
                m_service.TriggerClearViewWsDownload();
            }
            if (CmdFlags[(int)CMD.Init])
            {
                CmdFlags[(int)CMD.Init] = false;
                Shared.WriteLine("Got comand (Init)");
                InitializeMain();
            }
        }
    }

    /// <summary>
    /// Tasks done every few seconds.
    /// </summary>
    private void TaskEvery1Second()
    {
        try
        {
            BeatCounter5s++;
            // Resets after five calls, so with one-second ticks the body runs roughly every 5
            // seconds.
            if (BeatCounter5s < 5) return;
            BeatCounter5s = 0;
            // Post processes them if there is new files to proceed
            if (m_service._nRVC > 0)
                m_service.PostProcessFaults();
        }
        catch (Exception ex)
        {
            Shared.WriteExceptionMessage(ex, nameof(TaskEvery1Second), caller: nameof(TaskEvery1Second));
        }
    }

    /// <summary>
    /// Task done every ten minutes.
    /// </summary>
    private void TaskEvery10Minutes()
    {
        try
        {
            if (m_service.IsDoMemoryTrace) m_service.SnapShotMemoryUsage(m_service.MemoryTrace);
        }
        catch (Exception ex)
        {
            Shared.WriteExceptionMessage(ex, nameof(TaskEvery10Minutes), caller: nameof(TaskEvery10Minutes));
        }
    }

    /// <summary>
    /// Task done one a day (5 am)
    /// </summary>
    private bool TaskEveryDay(DateTime tNow)
    {
        try
        {
            // When continuous PQ data is off, nothing runs and the method still returns true,
            // which marks the day as done.
            if (m_service.Par.Rec.h.IsContPQData)
            {
                // A fresh date snapshot from tNow is stored on the service and used by every later
                // step of this run.
                m_service.PqDateTime = new MainService.CPqDateTime(tNow);

                bool isCompatibilityMode = m_service.IsCompatibilityMode();
                // 0 releases no buffers, 1 the daily flag buffers, 2 both daily and weekly; it is
                // set only when the flag steps actually ran.
                int flagReleaseChoice = 0;

                if (!isCompatibilityMode && m_service.MainPqFlag.Enabled)
                {
                    m_service.MainPqFlag.ProcessYesterdayPqFlagFile(tNow);
                    flagReleaseChoice = 1; // Only Daily

                    if (m_service.PqDateTime.IsSundayToday)
                    {
                        // run weekly PQ Flag summarize app
                        m_service.MainWeeklyPqFlag.SummrizeOneWeekFlag(m_service.PqDateTime.TLastSunday);
                        flagReleaseChoice = 2; // Both
                    }

                    m_service.DeleteOldPqFlagFiles();
                }

                // Harmonic processing also needs at least one harmonic trend channel; on Sundays a
                // weekly reload request also triggers the reload command.
                if (!isCompatibilityMode && m_service.Par.Rec.h.IsDoPqHar && m_service.NHarTrCh > 0)
                {
                    m_service.ProcessHarmonic_Daily(m_service.PqDateTime, out bool needReload);

                    if (m_service.PqDateTime.IsSundayToday)
                    {
                        m_service.ProcessHarmonic_Weekly(m_service.PqDateTime, out bool needReloadWeekly);
                        if (needReloadWeekly) needReload = true;
                    }

                    // Writing the command file is guarded on its own so a failure there is logged
                    // and DeleteIHarFiles still runs.
                    try
                    {
                        if (needReload)
                        {
                            Shared.WriteCommand(Shared.BINDir, "Al17", "cmd"); // to initialize DalvoBex
                        }
                    }
                    catch (Exception rex)
                    {
                        Shared.WriteExceptionMessage(rex, "Create Al17.cmd");
                    }

                    // do cleanup
                    m_service.DeleteIHarFiles();
                }

                // Buffers are released after the harmonic steps, weekly first when it ran, then
                // daily.
                if (flagReleaseChoice > 0)
                {
                    if (flagReleaseChoice > 1)
                    {
                        m_service.MainWeeklyPqFlag.ReleaseBuffers();
                    }
                    m_service.MainPqFlag.ReleaseBuffers();
                }

                if (!isCompatibilityMode && m_service.Par.Rec.h.AutoPQDIF)
                {
                    m_service.ConvertPqdif(m_service.PqDateTime);
                }

                // Old PQ files are deleted on every run with continuous PQ data, whatever the
                // compatibility mode.
                m_service.DeleteOldPqFiles();

                Shared.WriteToTrace("Done PQ Task.");

            }

            return true;
        }
        catch (Exception ex)
        {
            Shared.WriteExceptionMessage(ex, nameof(TaskEveryDay), caller: nameof(TaskEveryDay));
            // Returning false leaves DoneDailyTaskToday unset, so MainLoop retries at the next
            // hour-5 pass.
            return false;
        }
    }

    /// <summary>
    /// Handler for Clear Log button
    /// </summary>
    private void button_ClearLog_Click(object sender, EventArgs e)
    {
        // Replaces the whole log text rather than appending.
        textBox_Msg.Text = "Log Cleared";
    }

    /// <summary>
    /// Handler for Reinitialize menu item.
    /// </summary>
    private void reinitializeToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Also clears DoneDailyTaskToday, so a reinit after the daily task lets an hour-5 pass run
        // it again.
        InitializeMain();
    }

    /// <summary>
    /// Handler for Snapshot Memory Usage.
    /// </summary>
    private void snapShotMemoryToolStripMenuItem_Click(object sender, EventArgs e)
    {
        Shared.WriteLine("Memory snapshot saved.", isTrace: false);
        m_service.SnapShotMemoryUsage(m_service.MemoryTrace);
    }

    /// <summary>
    /// Handler for About menu Item.
    /// </summary>
    private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
        AboutForm.Hide();
        // Centers the About box over this form using integer division. Example: X 100, Width 517,
        // About width 300 gives 100 + 217 / 2 = 208. A negative result is clamped to 0 below.
        int l = Location.X + (Width - AboutForm.Width) / 2;
        int t = Location.Y + (Height - AboutForm.Height) / 2;
        AboutForm.StartPosition = FormStartPosition.Manual;
        AboutForm.Location = new System.Drawing.Point(Math.Max(l, 0), Math.Max(t, 0));
        AboutForm.Show();
    }

    /// <summary>
    /// Handler for Show Detailed Harmonic Limits menu item.
    /// </summary>
    private void showDetailedHarmonicLimitsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Replaces the log text with the limits report; Clear Log restores a short message.
        textBox_Msg.Text = m_service.DetailedHarmonicLimits;
    }

    /// <summary>
    /// Handler for Save PQ Flag Summary menu item.
    /// </summary>
    private void savePQFlagSummaryToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Show date range selection dialog
        DateTime startDate, endDate;
        using (var dateRangeForm = new RaldeRia.UI.DateRangeSelectionForm())
        {
            // Cancelling the date range dialog ends the action before any file dialog appears.
            if (dateRangeForm.ShowDialog(this) != DialogResult.OK)
                return;
            startDate = dateRangeForm.StartDate;
            endDate = dateRangeForm.EndDate;
        }

        // Create save file dialog
        var saveDialog = new System.Windows.Forms.SaveFileDialog
        {
            Title = "Save PQ Flag Summary File",
            Filter = "CSV Files (*.csv)|*.csv",
            DefaultExt = "csv",
            InitialDirectory = m_service.FDirPqCustomeFlg,
            FileName = $"{startDate:yyyyMMdd}_{endDate:yyyyMMdd}_PQFlagSummary.csv",
            AddExtension = true
        };

        var result = saveDialog.ShowDialog(this);
        // The summary is written only after the user confirms a path; the default name puts the
        // start and end dates as yyyyMMdd before _PQFlagSummary.csv.
        if (result == DialogResult.OK)
        {
            string filePath = saveDialog.FileName;
            m_service.CustomePqFlag.SummrizeFlag(startDate, endDate, filePath);
        }
    }

    /// <summary>
    /// Handler for SFTP Log menu item.
    /// </summary>
    private void sftpLogToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Show the SFTP log form
        SftpLogForm.Show(this);
        // The log window is static and shared; Show(this) sets this form as owner, and Activate
        // brings it to the front if it is already open.
        SftpLogForm.Activate();
    }

    /// <summary>
    /// Clean up the components and controls used on this form.
    /// </summary>
    /// <param name="disposing">true to dispose of the components.</param>
    protected override void Dispose(bool disposing)
    {
        // Disposes the designer container, which holds timer_Main, before base cleanup.
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and lays out the controls of this form.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
        openFileDialog_SelectSCD = new OpenFileDialog();
        textBox_Msg = new TextBox();
        button_ClearLog = new Button();
        statusStrip_MainForm = new StatusStrip();
        label_hart = new Label();
        splitter1 = new Splitter();
        timer_Main = new System.Windows.Forms.Timer(components);
        menuStrip1 = new MenuStrip();
        editToolStripMenuItem = new ToolStripMenuItem();
        clearStatusLogToolStripMenuItem = new ToolStripMenuItem();
        toolStripSeparator2 = new ToolStripSeparator();
        showDetailedHarmonicLimitsToolStripMenuItem = new ToolStripMenuItem();
        savePQFlagSummaryToolStripMenuItem = new ToolStripMenuItem();
        toolStripSeparator3 = new ToolStripSeparator();
        snapshotMemoryToolStripMenuItem = new ToolStripMenuItem();
        toolStripSeparator1 = new ToolStripSeparator();
        reinitializeToolStripMenuItem = new ToolStripMenuItem();
        helpToolStripMenuItem = new ToolStripMenuItem();
        aboutToolStripMenuItem1 = new ToolStripMenuItem();
        toolStripMenuItem1 = new ToolStripSeparator();
        sftpLogToolStripMenuItem = new ToolStripMenuItem();
        menuStrip1.SuspendLayout();
        SuspendLayout();
        //
        // textBox_Msg
        //
        textBox_Msg.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        textBox_Msg.BorderStyle = BorderStyle.FixedSingle;
        textBox_Msg.Cursor = Cursors.IBeam;
        textBox_Msg.Font = new Font("Microsoft Sans Serif", 8.25F);
        textBox_Msg.Location = new Point(0, 24);
        textBox_Msg.Margin = new Padding(0);
        textBox_Msg.Multiline = true;
        textBox_Msg.Name = "textBox_Msg";
        textBox_Msg.ReadOnly = true;
        textBox_Msg.ScrollBars = ScrollBars.Vertical;
        textBox_Msg.Size = new Size(517, 332);
        textBox_Msg.TabIndex = 4;
        //
        // button_ClearLog
        //
        button_ClearLog.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        button_ClearLog.Location = new Point(428, 359);
        button_ClearLog.Name = "button_ClearLog";
        button_ClearLog.Size = new Size(63, 23);
        button_ClearLog.TabIndex = 5;
        button_ClearLog.Text = "Clear Log";
        button_ClearLog.UseVisualStyleBackColor = true;
        button_ClearLog.Click += button_ClearLog_Click;
        //
        // statusStrip_MainForm
        //
        statusStrip_MainForm.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        statusStrip_MainForm.Dock = DockStyle.None;
        statusStrip_MainForm.Location = new Point(315, 360);
        statusStrip_MainForm.Name = "statusStrip_MainForm";
        statusStrip_MainForm.Size = new Size(202, 22);
        statusStrip_MainForm.TabIndex = 7;
        statusStrip_MainForm.Text = "statusStrip1";
        //
        // label_hart
        //
        label_hart.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        label_hart.AutoSize = true;
        label_hart.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
        label_hart.Location = new Point(8, 363);
        label_hart.Name = "label_hart";
        label_hart.Size = new Size(12, 15);
        label_hart.TabIndex = 9;
        label_hart.Text = "*";
        label_hart.TextAlign = ContentAlignment.MiddleLeft;
        //
        // splitter1
        //
        splitter1.Location = new Point(0, 24);
        splitter1.Name = "splitter1";
        splitter1.Size = new Size(3, 358);
        splitter1.TabIndex = 8;
        splitter1.TabStop = false;
        //
        // timer_Main
        //
        timer_Main.Interval = 1000;
        timer_Main.Tick += timer_Main_Tick;
        //
        // menuStrip1
        //
        menuStrip1.Items.AddRange(new ToolStripItem[] { editToolStripMenuItem, helpToolStripMenuItem });
        menuStrip1.Location = new Point(0, 0);
        menuStrip1.Name = "menuStrip1";
        menuStrip1.Size = new Size(517, 24);
        menuStrip1.TabIndex = 10;
        menuStrip1.Text = "menuStrip1";
        //
        // editToolStripMenuItem
        //
        editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
        {
            clearStatusLogToolStripMenuItem,
            toolStripSeparator2,
            showDetailedHarmonicLimitsToolStripMenuItem,
            savePQFlagSummaryToolStripMenuItem,
            toolStripSeparator3,
            snapshotMemoryToolStripMenuItem,
            toolStripMenuItem1,
            sftpLogToolStripMenuItem,
            toolStripSeparator1,
            reinitializeToolStripMenuItem
        });
        editToolStripMenuItem.Name = "editToolStripMenuItem";
        editToolStripMenuItem.Size = new Size(47, 20);
        editToolStripMenuItem.Text = "Tools";
        //
        // clearStatusLogToolStripMenuItem
        //
        clearStatusLogToolStripMenuItem.Name = "clearStatusLogToolStripMenuItem";
        clearStatusLogToolStripMenuItem.Size = new Size(240, 22);
        clearStatusLogToolStripMenuItem.Text = "Clear Log";
        clearStatusLogToolStripMenuItem.Click += button_ClearLog_Click;
        //
        // toolStripSeparator2
        //
        toolStripSeparator2.Name = "toolStripSeparator2";
        toolStripSeparator2.Size = new Size(237, 6);
        //
        // showDetailedHarmonicLimitsToolStripMenuItem
        //
        showDetailedHarmonicLimitsToolStripMenuItem.Name = "showDetailedHarmonicLimitsToolStripMenuItem";
        showDetailedHarmonicLimitsToolStripMenuItem.Size = new Size(240, 22);
        showDetailedHarmonicLimitsToolStripMenuItem.Text = "Show Detailed Harmonic Limits";
        showDetailedHarmonicLimitsToolStripMenuItem.Click += showDetailedHarmonicLimitsToolStripMenuItem_Click;
        //
        // savePQFlagSummaryToolStripMenuItem
        //
        savePQFlagSummaryToolStripMenuItem.Name = "savePQFlagSummaryToolStripMenuItem";
        savePQFlagSummaryToolStripMenuItem.Size = new Size(240, 22);
        savePQFlagSummaryToolStripMenuItem.Text = "Save PQ Flag Summary...";
        savePQFlagSummaryToolStripMenuItem.Click += savePQFlagSummaryToolStripMenuItem_Click;
        //
        // toolStripSeparator3
        //
        toolStripSeparator3.Name = "toolStripSeparator3";
        toolStripSeparator3.Size = new Size(237, 6);
        //
        // snapshotMemoryToolStripMenuItem
        //
        snapshotMemoryToolStripMenuItem.Name = "snapshotMemoryToolStripMenuItem";
        snapshotMemoryToolStripMenuItem.Size = new Size(240, 22);
        snapshotMemoryToolStripMenuItem.Text = "Snapshot Memory";
        snapshotMemoryToolStripMenuItem.Click += snapShotMemoryToolStripMenuItem_Click;
        //
        // toolStripSeparator1
        //
        toolStripSeparator1.Name = "toolStripSeparator1";
        toolStripSeparator1.Size = new Size(237, 6);
        //
        // reinitializeToolStripMenuItem
        //
        reinitializeToolStripMenuItem.Name = "reinitializeToolStripMenuItem";
        reinitializeToolStripMenuItem.Size = new Size(240, 22);
        reinitializeToolStripMenuItem.Text = "Reinitialize";
        reinitializeToolStripMenuItem.Click += reinitializeToolStripMenuItem_Click;
        //
        // helpToolStripMenuItem
        //
        helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { aboutToolStripMenuItem1 });
        helpToolStripMenuItem.Name = "helpToolStripMenuItem";
        helpToolStripMenuItem.Size = new Size(44, 20);
        helpToolStripMenuItem.Text = "Help";
        //
        // aboutToolStripMenuItem1
        //
        aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
        aboutToolStripMenuItem1.Size = new Size(107, 22);
        aboutToolStripMenuItem1.Text = "About";
        aboutToolStripMenuItem1.Click += aboutToolStripMenuItem_Click;
        //
        // toolStripMenuItem1
        //
        toolStripMenuItem1.Name = "toolStripMenuItem1";
        toolStripMenuItem1.Size = new Size(237, 6);
        //
        // sftpLogToolStripMenuItem
        //
        sftpLogToolStripMenuItem.Name = "sftpLogToolStripMenuItem";
        sftpLogToolStripMenuItem.Size = new Size(240, 22);
        sftpLogToolStripMenuItem.Text = "SFTP Log";
        sftpLogToolStripMenuItem.Click += sftpLogToolStripMenuItem_Click;
        //
        // MainForm
        //
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(517, 382);
        Controls.Add(button_ClearLog);
        Controls.Add(label_hart);
        Controls.Add(textBox_Msg);
        Controls.Add(statusStrip_MainForm);
        Controls.Add(splitter1);
        Controls.Add(menuStrip1);
        Icon = (Icon)resources.GetObject("$this.Icon");
        MainMenuStrip = menuStrip1;
        Margin = new Padding(3, 2, 3, 2);
        MinimumSize = new Size(450, 240);
        Name = "MainForm";
        Text = "APP Recorder Helper";
        FormClosing += MainForm_FormClosing;
        Load += MainForm_Load;
        Shown += MainForm_Shown;
        menuStrip1.ResumeLayout(false);
        menuStrip1.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
