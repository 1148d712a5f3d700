/*
 * Tests the GooseCap capture program end to end. Each test builds a Rig around the main form,
 * feeds it GOOSE frames (or sends them on lo), and drives ticks, menu clicks and handlers by name
 * through Priv. It then checks the files the program writes (.gser hand-overs, .cmd files, merged
 * COMTRADE records, the .inf and the gpar with its backup) and the form's state. Every test
 * belongs to the "GooseCap" xUnit collection, so they run one after another and never overlap on
 * MainForm's static state such as GcmdName. Frame times come from Goose.T0, and T1 marks changes
 * one second later.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GooseCap;
using SharpPcap;
using SharpPcap.LibPcap;
using Xunit;

namespace GooseCap.Tests
{
    [Collection("GooseCap")]
    public class JobTests
    {
        /// <summary>
        /// Expected event lines carry local time to the microsecond. For example, 10:00:00.25 UTC
        /// in a UTC+1 zone ends in "110000.250000".
        /// </summary>
        static string Local(DateTime utc) => utc.ToLocalTime().ToString("yyyyMMddHHmmss.ffffff");
        /// <summary>
        /// Change frames are stamped T1 so that their lines differ from the initial ones, which
        /// carry T0.
        /// </summary>
        static readonly DateTime T1 = Goose.T0.AddSeconds(1);

        /// <summary>
        /// Captures end to end on the lo device: starting the form reads the .inf, loads the
        /// two-device gpar, opens lo and starts capture at once, and the first .gser line is the
        /// "G,5" header.
        /// </summary>
        [Fact]
        public void StartUp_ReadsInf_LoadsGpar_AutoStartsOnLoopback_AndRecordsLiveFrames()
        {
            using (var rig = new Rig())
            {
                Assert.True(Directory.Exists(Path.Combine(rig.DrvDir, "Backup_G")));
                Assert.True(Directory.Exists(rig.SerDir));
                Assert.Equal(2, Priv.Get<GooseDevicesCollection>(rig.Form, "GoDevices").Length);
                Assert.Equal("lo", Priv.Get<ComboBox>(rig.Form, "DevListCBox").SelectedItem);
                Assert.True(rig.IsRunning);
                Assert.Equal("G,5", rig.Gser()[0]);

                var lo = CaptureDeviceList.New().OfType<LibPcapLiveDevice>().First(d => d.Name == "lo");
                lo.Open();
                try
                {
                    // A frame goes out every 100 ms until the header and three event lines are
                    // present, or until 50 tries (about 5 s) have passed, so a frame the capture
                    // does not see in time is sent again.
                    for (int i = 0; i < 50 && rig.Gser().Count < 4; i++)
                    {
                        lo.SendPacket(Goose.Dev1(1, false, false, true));
                        Thread.Sleep(100);
                        rig.Pump();
                    }
                }
                finally
                {
                    lo.Close();
                }
                // Device 1's data set has five entries, but only three rows carry a G number (the
                // quality entry and Spare have none, as the editor test shows), so three lines
                // follow the header. Dev1(1, false, false, true) maps false, false, true to O, O,
                // X.
                Assert.Equal(new[] { "G,5",
                    $"i,{Local(Goose.T0)},G1,O,N,-,\"<aR>Breaker trip\"",
                    $"i,{Local(Goose.T0)},G2,O,N,-,\"<xA>Gas alarm\"",
                    $"i,{Local(Goose.T0)},G3,X,N,-,\"<AP>Supply healthy\"" }, rig.Gser());
            }
        }

        [Fact]
        public void Capture_RecordsInitialFrameAndChanges_HandsOverNewGser_AndStops()
        {
            // Here initial states are recorded too, and those lines start with "I", where the
            // default rig's lines start with "i".
            using (var rig = new Rig(recordInitial: true))
            {
                // The recorder has taken the first hand-over (the "G,5" header).
                File.Delete(Path.Combine(rig.SerDir, "R01New.gser"));
                File.Delete(Path.Combine(rig.SerDir, "R01New.gend"));

                // Both frames have stNum 1, which is the first sight of each device, so every one
                // of the five numbered points gets an "I" line at T0.
                rig.Feed(Goose.Dev1(1, false, false, true), Goose.Dev2(1, 1, 2));
                rig.Feed(Goose.Dev1(1, true, true, true, T1));           // same stNum: no event
                // Gas alarm was true only in the frame that was ignored, so against the recorded
                // state only G1 changes, which gives a single "s" line at T1.
                rig.Feed(Goose.Dev1(2, true, false, true, T1));
                rig.Pump();

                Assert.Equal(new[] {
                    $"I,{Local(Goose.T0)},G1,O,N,-,\"<aR>Breaker trip\"",
                    $"I,{Local(Goose.T0)},G2,O,N,-,\"<xA>Gas alarm\"",
                    $"I,{Local(Goose.T0)},G3,X,N,-,\"<AP>Supply healthy\"",
                    $"I,{Local(Goose.T0)},G4,O,N,-,\"<bR>CB position\"",
                    $"I,{Local(Goose.T0)},G5,a,A,-,\"<nP>Isolator position\"",
                    $"s,{Local(T1)},G1,a,A,-,\"<aR>Breaker trip\"" },
                    File.ReadAllLines(Path.Combine(rig.SerDir, "R01New.gser")));
                Assert.True(File.Exists(Path.Combine(rig.SerDir, "R01New.gend")));
                // The store file is empty because every line went to the New hand-over.
                Assert.Equal(0, new FileInfo(Path.Combine(rig.SerDir, "R01Store.gser")).Length);

                rig.Feed(Goose.Dev1(3, false, false, true, T1.AddSeconds(1)));   // still queued at the stop
                using (var answer = new Answer(DialogResult.Yes))
                    Priv.Call(rig.Form, "StartStopClick", null, EventArgs.Empty);
                Assert.False(rig.IsRunning);
                Assert.Contains("Capture stopped.", rig.Log);
                // The frame queued before the stop still ends up as the last .gser line, so
                // stopping handles pending frames before capture ends.
                Assert.Equal($"s,{Local(T1.AddSeconds(1))},G1,O,N,-,\"<aR>Breaker trip\"", rig.Gser().Last());
            }
        }

        [Fact]
        public void PointTags_SendDfrStart_Alarm_AndPerpetualSetAndClear()
        {
            using (var rig = new Rig())
            {
                // Here the isolator value is 1, not 2, so unlike the capture test every perpetual
                // point starts in its normal state.
                rig.Feed(Goose.Dev1(1, false, false, true), Goose.Dev2(1, 1, 1));
                rig.Pump();
                rig.Tick(12);                                            // perpetual points all normal
                Assert.NotNull(rig.Cmd("GSPC.cmd"));
                Assert.Null(rig.Cmd("TRus.cmd"));
                Assert.Null(rig.Cmd("GSAL.cmd"));
                File.Delete(Path.Combine(rig.Bin, "GSPC.cmd"));         // taken by the recorder

                // The breaker trips and the gas alarm rises at T1: TRus.cmd gets the trip as an
                // event line without its leading letter, and GSAL.cmd is written for the alarm.
                rig.Feed(Goose.Dev1(2, true, true, true, T1));
                rig.Pump();
                Assert.Equal($"{Local(T1)},G1,a,A,-,\"<aR>Breaker trip\"" + Environment.NewLine, rig.Cmd("TRus.cmd"));
                Assert.NotNull(rig.Cmd("GSAL.cmd"));

                rig.Feed(Goose.Dev2(2, 1, 2, T1));                      // isolator leaves its normal state
                rig.Pump();
                Assert.NotNull(rig.Cmd("GSPS.cmd"));
                File.Delete(Path.Combine(rig.Bin, "GSPS.cmd"));

                rig.Feed(Goose.Dev2(3, 1, 1, T1.AddSeconds(1)));        // and comes back
                rig.Pump();
                Assert.NotNull(rig.Cmd("GSPC.cmd"));
                // GSPS.cmd was deleted above, so its absence shows that the return to normal
                // writes only GSPC.cmd.
                Assert.Null(rig.Cmd("GSPS.cmd"));
            }
        }

        [Fact]
        public void DeviceStatus_ShowsRunningAndStopped_AndCheckingIntervalIsSaved()
        {
            using (var rig = new Rig())
            {
                var grid = Priv.Get<DataGridView>(rig.Form, "dataGridView_GoDeviceStatus");
                // Only device 1 sends, so device 2 is never heard from and shows Stopped after the
                // first interval.
                rig.Feed(Goose.Dev1(1, false, false, true));
                rig.Tick(6);                                             // 3 checks of the heart = the interval
                Assert.Equal("Running", grid[1, 0].Value);
                Assert.Equal("Stopped", grid[1, 1].Value);
                // Six more ticks with no frame make a full interval without traffic, so device 1
                // also turns to Stopped.
                rig.Tick(6);
                Assert.Equal("Stopped", grid[1, 0].Value);

                Priv.Click(rig.Form, "setCheckingIntervalToolStripMenuItem");
                // The dialog shows the current interval of 3. Saving 5 writes it as the third line
                // of DefaultCapDevice.inf.
                Assert.Equal(3, Priv.Get<NumericUpDown>(rig.Form, "numericUpDown1").Value);
                Priv.Get<NumericUpDown>(rig.Form, "numericUpDown1").Value = 5;
                Priv.Call(rig.Form, "button_saveStatusCounter_Max_Click", null, EventArgs.Empty);
                Assert.Equal("5", File.ReadAllLines(Path.Combine(rig.Bin, "Setup", "DefaultCapDevice.inf"))[2]);
            }
        }

        [Fact]
        public void FaultRecord_GetsTheGoosePointsAsDigitalChannels()
        {
            using (var rig = new Rig())
            {
                rig.Feed(Goose.Dev1(1, false, false, true), Goose.Dev2(1, 1, 2));
                rig.Feed(Goose.Dev1(2, true, false, true, T1.AddSeconds(3)));     // 3 s into the record: sample 600
                rig.Pump();
                // The record starts at T1 and runs 1000 samples at 200 Hz, which is 5 s. The trip
                // at T1 + 3 s lands on sample 3 × 200 = 600, whose time stamp is 600 × 5000 µs = 3
                // s.
                Comtrade.Write(rig.DrvDir, "R01F0001", T1.ToLocalTime(), "BINARY");

                rig.Tick(2);

                var cfg = File.ReadAllLines(Path.Combine(rig.DrvDir, "R01G0001.cfg"));
                // Two analog channels, the record's two digital channels and four GOOSE points
                // make 8 channels, 6 of them digital. G2 is not among the added points.
                Assert.Equal("8,2A,6D", cfg[1]);
                Assert.Equal(new[] { "3,G1,?,<aR>Breaker trip,0", "4,G3,?,<AP>Supply healthy,0",
                    "5,G4,?,<bR>CB position,0", "6,G5,?,<nP>Isolator position,0" }, cfg.Skip(6).Take(4));
                Assert.Equal("60", cfg[10]);
                var dat = File.ReadAllBytes(Path.Combine(rig.DrvDir, "R01G0001.dat"));
                // Each sample keeps its 12 bytes (4-byte sample number, 4-byte time stamp, two
                // 2-byte analog values), followed by 2 bytes that now hold 6 digital bits, so a
                // sample is 14 bytes.
                Assert.Equal(1000 * 14, dat.Length);
                for (int k = 0; k < 1000; k++)
                {
                    Assert.Equal(Comtrade.Sample(k).Take(12), dat.Skip(k * 14).Take(12));
                    // old channel 1 set; G5 abnormal (bit 5); G1 trips from 3 s (bit 2)
                    Assert.Equal(k < 600 ? 0x21 : 0x25, dat[k * 14 + 12]);
                    Assert.Equal(0, dat[k * 14 + 13]);
                }
                Assert.Empty(Directory.GetFiles(Path.Combine(rig.DrvDir, "Backup_G")));
                // After the merge, the fault record's .cfg is gone and Backup_G holds no file.
                Assert.False(File.Exists(Path.Combine(rig.DrvDir, "R01F0001.cfg")));
            }
        }

        [Fact]
        public void CommandFiles_Close_Init_Show_AndUnknownIsReported()
        {
            using (var rig = new Rig(autoStart: false))
            {
                foreach (var cmd in new[] { "CLOS", "Init", "FOO" })
                {
                    // Each file is removed by one DoRecCmd call, whether or not its name is a
                    // known command.
                    File.WriteAllText(Path.Combine(rig.Bin, cmd + ".gcmd"), "");
                    Priv.Call(typeof(MainForm), "DoRecCmd");
                    Assert.Empty(Directory.GetFiles(rig.Bin, "*.gcmd"));
                }
                Assert.Contains("Bad comand (FOO)", rig.Log);
                Assert.Contains("Read comand (CLOS)", rig.Log);
                Assert.Contains("Read comand (INIT)", rig.Log);
                // The commands were read in the order CLOS, Init, FOO. The unknown FOO does not
                // replace the last known command, and Init is held in upper case.
                Assert.Equal("INIT", Priv.Get<object>(typeof(MainForm), "GcmdName").ToString());

                Priv.Set(typeof(MainForm), "GcmdName", "NONE");
                File.WriteAllText(Path.Combine(rig.Bin, "SHOW.gcmd"), "");
                Priv.Call(typeof(MainForm), "DoRecCmd");
                // A SHOW command file brings the form up visible and in the Normal window state.
                Assert.True(rig.Form.Visible);
                Assert.Equal(FormWindowState.Normal, rig.Form.WindowState);
            }
        }

        [Fact]
        public void Menus_Reinitialize_ClearLogs_LogFrameInfo_AndLogContextMenu()
        {
            using (var rig = new Rig())
            {
                Priv.Click(rig.Form, "toolStripMenuItem_Reinitialize");
                // Four 500 ms ticks (2 s) let the restart run through, stopping and starting
                // capture again.
                for (int i = 0; i < 4; i++) Priv.Call(rig.Form, "timer_500ms_Tick", null, EventArgs.Empty);
                Assert.Contains("Restarting, please wait...", rig.Log);
                Assert.Contains("Capture stopped.", rig.Log);
                Assert.True(rig.IsRunning);
                Assert.Equal("NONE", Priv.Get<object>(typeof(MainForm), "GcmdName").ToString());

                var frameInfo = Priv.Get<ToolStripMenuItem>(rig.Form, "menuCheckbox_LogFrameInfo");
                frameInfo.Checked = true;
                // Checking the context-menu entry checks the main-menu entry too, so both stay in
                // step.
                Assert.True(Priv.Get<ToolStripMenuItem>(rig.Form, "logFrameInfoToolStripMenuItem").Checked);
                rig.Feed(Goose.Dev1(1, false, false, true), Goose.Dev1(2, true, false, true, T1));
                rig.Pump();
                Assert.Contains("Logging Frame Info.", rig.CaptureLog);
                Assert.Contains($"Event recorded: s,{Local(T1)},G1,a,A,-,\"<aR>Breaker trip\"", rig.CaptureLog);

                var log = Priv.Get<TextBox>(rig.Form, "CapMsgBox");
                Assert.Same(Priv.Get<ContextMenuStrip>(rig.Form, "contextMenuStrip_MainForm"), log.ContextMenuStrip);
                Assert.Null(log.ContextMenu);                           // Mono's own menu would hide it
                // A status line is written first, so the clear has text to remove.
                Status("Some status");
                Priv.Click(rig.Form, "toolStripMenuItem_ClearStatusLog");
                Assert.Equal("", log.Text);
                Priv.Click(rig.Form, "toolStripMenuItem_ClearCaptureLog");
                Assert.Equal("", rig.CaptureLog);
            }
        }

        static void Status(string line) => SolmeTo.Shared.Share.WriteLine(line, false, false);

        [Fact]
        public void PointEditor_LoadsEditsAndSavesTheGpar_WithBackupAndInitCommand()
        {
            using (var rig = new Rig(autoStart: false))
            {
                string gpar = Path.Combine(rig.Bin, "Setup", "R01.gpar");
                // The file is read before any edit, so the .bak made on save can be compared with
                // it.
                string original = File.ReadAllText(gpar);
                var ed = PntEditForm.Instance;
                ed.Show();
                var tabs = Priv.Get<TabControl>(ed, "TabDevices");
                Assert.Equal(2, tabs.TabCount);
                // The device combo box and the tab control start on the same device.
                Assert.Equal(ed.comboBox_SelectDevice.SelectedIndex, tabs.SelectedIndex);
                var d1 = (DeviceForm)tabs.TabPages[0].Controls[0];
                var d2 = (DeviceForm)tabs.TabPages[1].Controls[0];
                // Device 1's rows are the five data set entries in order; the quality entry and
                // Spare have no G number.
                Assert.Equal(new[] { "G1", "", "G2", "G3", "" }, d1.Points.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                Assert.Equal(new object[] { "G4", "open", "both", "Run", "bR", "CB position", "Status value" },
                    d2.Points[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));

                // Spare (row 5 of device 1): normally open, DFR up, SER alarm
                ed.comboBox_SelectDevice.SelectedIndex = 0;
                var grid = Priv.Get<DataGridView>(d1, "PntsDgv");
                grid.ClearSelection();
                grid.Rows[4].Selected = true;
                foreach (var item in new[] { "openToolStripMenuItem", "upToolStripMenuItem", "alarmToolStripMenuItem" })
                    Priv.Click(d1, item);
                Assert.Equal(new object[] { "G4", "open", "up", "Alarm", "aA", "Spare" },
                    d1.Points[4].Cells.Cast<DataGridViewCell>().Take(6).Select(c => c.Value));

                Priv.Click(d1, "qualityToolStripMenuItem");             // type: no tag, no G number
                Assert.Equal("", d1.Points[4].Cells[4].Value);
                Priv.Click(d1, "undoToolStripMenuItem");
                Assert.Equal("aA", d1.Points[4].Cells[4].Value);
                Priv.Click(d1, "redoToolStripMenuItem");
                Assert.Equal("Quality", d1.Points[4].Cells[6].Value);
                // The final undo leaves the Alarm point that is saved below, with tag aA and
                // IsCapture set.
                Priv.Click(d1, "undoToolStripMenuItem");

                grid.ClearSelection();
                // Row 5 is selected again before the description is typed, and the saved name
                // "<aA>Spare trip" shows the text landed on Spare.
                grid.Rows[4].Selected = true;
                Priv.Click(d1, "insertRowBelowToolStripMenuItem1");
                Assert.Equal(6, d1.NumPnts);
                Priv.Click(d1, "deleteRowsToolStripMenuItem");
                Assert.Equal(5, d1.NumPnts);
                grid.ClearSelection();
                grid.Rows[4].Selected = true;
                Priv.Get<TextBox>(d1, "textBox_gooseDescription").Text = "Spare trip";

                Priv.Click(ed, "AddDevMenuItem");
                Assert.Equal(3, tabs.TabCount);
                using (new Answer(DialogResult.Yes))
                    Priv.Click(ed, "RemDevMenuItem");
                Assert.Equal(2, tabs.TabCount);
                ed.comboBox_SelectDevice.SelectedIndex = 1;
                // Duplicating device 2 copies its control block, GOOSE ID, data set and point
                // names, as the checks on saved[2] below show.
                Priv.Click(ed, "DupDevMenuItem");
                Assert.Equal(3, tabs.TabCount);

                using (var answer = new Answer(DialogResult.OK))
                {
                    Priv.Click(ed, "saveToolStripMenuItem");
                    Assert.Equal(new[] { "GPAR Saved" }, answer.Shown);
                }
                Assert.False(rig.Form.IsDisposed);                       // closing the editor leaves GooseCap running
                Assert.Equal(original, File.ReadAllText(gpar + ".bak"));
                // Saving also leaves an Init.gcmd file, the same command file the command test has
                // GooseCap read as INIT.
                Assert.True(File.Exists(Path.Combine(rig.Bin, "Init.gcmd")));
                var saved = new GooseDevicesCollection(gpar);
                Assert.Equal(3, saved.Length);
                Assert.Equal("<aA>Spare trip", saved[0].Points[4].Name);
                Assert.True(saved[0].Points[4].IsCapture);
                Assert.Equal(new[] { saved[1].CbRef, saved[1].GoId, saved[1].DatSet }, new[] { saved[2].CbRef, saved[2].GoId, saved[2].DatSet });
                Assert.Equal(saved[1].Points.Select(p => p.Name), saved[2].Points.Select(p => p.Name));

                // Cancel asks, and leaves the gpar as it was.
                string before = File.ReadAllText(gpar);
                // After the save, Instance yields a new editor rather than the closed one.
                Assert.NotSame(ed, PntEditForm.Instance);
                ed = PntEditForm.Instance;
                ed.Show();
                Assert.Equal(3, Priv.Get<TabControl>(ed, "TabDevices").TabCount);
                Assert.Equal(ed.comboBox_SelectDevice.SelectedIndex, Priv.Get<TabControl>(ed, "TabDevices").SelectedIndex);
                // Renaming a device makes an unsaved change, so Cancel asks before closing.
                Priv.Get<TabControl>(ed, "TabDevices").TabPages.Cast<TabPage>().First().Controls.Cast<DeviceForm>().First().DeviceName = "Changed";
                using (var answer = new Answer(DialogResult.Yes))
                {
                    Priv.Click(ed, "cancelToolStripMenuItem");
                    Assert.Equal(new[] { "Close without saving?" }, answer.Shown);
                    Assert.NotSame(ed, PntEditForm.Instance);
                }
                Assert.Equal(before, File.ReadAllText(gpar));
                // Cancel leaves the gpar byte for byte as it was, and no .tmp file remains.
                Assert.False(File.Exists(gpar + ".tmp"));
            }
        }
    }
}
