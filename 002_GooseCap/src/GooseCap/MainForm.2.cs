/*
 * Captures network frames of one EtherType from a chosen adapter, matches them to the configured
 * GOOSE devices, and writes each change of a captured Boolean or Bitstring point to a .gser text
 * file. The capture callback runs on the capture thread and hands each event to the UI through a
 * fixed ring buffer (CapMainFIFO) with separate read and write indices. A 500 ms UI timer drains
 * that ring into per-point time histories, sends trigger and perpetual-state command files, polls
 * *.gcmd command files, and refreshes the device status grid. About once a second it also takes
 * the oldest pending fault cfg/dat pair and rewrites it with one extra digital channel per
 * qualifying GOOSE point, whose bits come from those histories. Most state is static, so it
 * outlives a closed form, and InitializeMainForm must succeed before capture can start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SharpPcap;
using System.Data;
using System.Data.OleDb;
using PacketDotNet;
using System.Threading;
using System.Linq;
using System.Globalization;
using ElmeVo;


namespace GooseCap
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Base name of the trace log; once initialisation succeeds a two-digit RecID is appended,
        /// so RecID 3 gives "GTrace03".
        /// </summary>
        private const string GTRACE_NAME = "GTrace";
        /// <summary>
        /// Recorder number taken from the points form; AssignGnames formats it with two digits into
        /// every .gser and .gend name.
        /// </summary>
        private static int RecId;
        /// <summary>
        /// Set true only by FlipStartStop(true); while false DoGooseRun returns at once, so FIFO
        /// draining, the heartbeat, status refresh and fault processing all pause when capture is
        /// stopped.
        /// </summary>
        private static bool IsDoHeart = false;
        /// <summary>
        /// Sum of NumCapPoints over all devices; it sizes every per-point array and is written as
        /// the "G,&lt;n&gt;" header of the store file and as the second line of the default device
        /// file.
        /// </summary>
        private static int TotalGoosePoints = 0;
        /// <summary>
        /// Last processed frame for each device, indexed like GoDevices; the capture callback
        /// compares it point by point with the new frame to find changes.
        /// </summary>
        private static GooseFrame[] PrevGoFrame;
        /// <summary>
        /// True for a device until its first processed frame, whose changes are then labelled 'i'
        /// or 'I' instead of 's'.
        /// </summary>
        private static bool[] IsInitialFrame;
        /// <summary>
        /// Maps a combo box index minus one to a CaptureDeviceList index, because index 0 of the
        /// combo box is a placeholder and unnamed devices are left out of the list.
        /// </summary>
        private static List<int> CboxDevNum = null;
        /// <summary>
        /// Combo box index read from the default device file; stays -1 until a read succeeds, and
        /// AutoStart only acts on values above 0.
        /// </summary>
        private static int DefaultCapDeviceIndex = -1;
        private CaptureDeviceList CapDeviceList;
        private ICaptureDevice CapDevice;
        private GooseDevicesCollection GoDevices;
        private static bool IsGoDeviceStarted = false;
        /// <summary>
        /// Per-device flag: the capture thread sets it to 1 on any matching frame and
        /// UpdateDeviceStatus reads and clears it atomically, so a device reads "Running" if at
        /// least one frame arrived since the last check.
        /// </summary>
        private static int[] GoDevicesStatus;
        /// <summary>
        /// Counts UpdateDeviceStatus calls since the grid was last refreshed.
        /// </summary>
        private static int GoDevicesStatusCounter;
        /// <summary>
        /// Refresh period in UpdateDeviceStatus calls (each about one second); loaded from and
        /// saved to the third line of the default device file.
        /// </summary>
        private static int GoDevicesStatusCounter_Max = 3;


        /// <summary>
        /// Slots in the ring buffer; one slot always stays empty so that equal indices mean empty,
        /// which leaves room for at most 1999 pending entries.
        /// </summary>
        private const int BUFFER_SIZE = 2000;
        /// <summary>
        /// One ring slot. Type is 's' for a change, 'i' or 'I' for an initial-frame change, and 'm'
        /// for a message; Msg carries the point name on initial entries and the text on 'm'
        /// entries.
        /// </summary>
        public class Cap_MainForm_FIFO {
            public char Type;
            public string Msg;
            public DateTime DateT;
            public int GooseNumber;
            public char State;
            public char Normal;
        }
        /// <summary>
        /// Time-ordered history of one GOOSE point, plus the DFR start and SER run settings parsed
        /// from the point's tag on its first initial-frame entry.
        /// </summary>
        public class CTimedGoosePoints
        {
            /// <summary>
            /// One recorded change: its frame timestamp, the state letter and the 'N'/'A' normal
            /// letter.
            /// </summary>
            public class CGoosePoint {
                public DateTime DateT;
                public char Status;
                public char Normal;
                public CGoosePoint(DateTime dt, char stat, char norm) {
                    DateT = dt;
                    Status = stat;
                    Normal = norm;
                }
            }
            /// <summary>
            /// Kept in ascending DateT order by Add, so the last entry is the newest and index 0
            /// the oldest.
            /// </summary>
            public List<CGoosePoint> GoosePoints;
            public string Description;
            public PntEditFmGlobleVar.DfrStartType DfrStart;
            public PntEditFmGlobleVar.SerRunType SerRun;
            /// <summary>
            /// DfrStart and SerRun stay NA until ReadPcapThreadMsg parses the tag; ProcessFault
            /// skips points whose DfrStart is still NA.
            /// </summary>
            public CTimedGoosePoints() {
                GoosePoints = new List<CGoosePoint>(4);
                Description = "";
                DfrStart = PntEditFmGlobleVar.DfrStartType.NA;
                SerRun = PntEditFmGlobleVar.SerRunType.NA;
            }

            /// <summary>
            /// Appends a point, moves it back into time order, then trims old history.
            /// </summary>
            public void Add(DateTime dt, char stat, char norm) {
                GoosePoints.Add(new CGoosePoint(dt, stat, norm));
                // One insertion-sort pass: the new entry is swapped back past every later-timed
                // entry. Frames usually arrive in order, so the loop mostly stops after one
                // comparison.
                for (int i = GoosePoints.Count - 1; i > 0; i--)
                {
                    if (GoosePoints[i].DateT < GoosePoints[i - 1].DateT) GoosePoints.Swap(i, i - 1);
                    else break;
                }
                // Trimming runs after sorting so that Last below really is the newest entry.
                ClearObsoleteGoosePoints();
            }
            /// <summary>
            /// Keeps only the history a fault record can still need. The newest entry that is at
            /// least two back and more than ElmeVo.AppConst.T_10min older than the last entry is
            /// kept as the state in force at the window start, and everything before it is removed.
            /// </summary>
            private void ClearObsoleteGoosePoints() {
                // With two or fewer entries nothing is trimmed, so the last two entries are never
                // removed.
                if (GoosePoints.Count <= 2) return;
                CGoosePoint Last = GoosePoints.Last();
                // Scans from Count-3 down to 1. Example with 5 entries: i takes 2 then 1; if entry
                // 2 is old enough, entries 1 and 0 are removed and 3 entries remain.
                for (int i = GoosePoints.Count - 3; i > 0; i--) {
                    if (Last.DateT - GoosePoints[i].DateT > ElmeVo.AppConst.T_10min)
                    {
                        // Removal goes from the highest index down so that each RemoveAt leaves
                        // the lower indices still to be removed unchanged.
                        for (int j = i - 1; j >= 0; j--) {
                            GoosePoints.RemoveAt(j);
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The single-producer, single-consumer ring shared by the capture thread (writer) and the
        /// UI timer (reader); its slot objects are created once and reused.
        /// </summary>
        private static Cap_MainForm_FIFO[] CapMainFIFO;
        /// <summary>
        /// Indexed by GOOSE number minus one and rebuilt at every capture start, so the histories
        /// do not survive a stop and start.
        /// </summary>
        private static CTimedGoosePoints[] TimedGoosePoints;
        /// <summary>
        /// Newest normal letter of each perpetual point, in the order the points were registered;
        /// '\0' until a slot is used.
        /// </summary>
        private static char[] PerpetualPoints;
        /// <summary>
        /// Maps a GOOSE index to its slot in PerpetualPoints, or -1 when the point is not
        /// perpetual.
        /// </summary>
        private static int[] PerpetualPoints_i;
        /// <summary>
        /// Number of perpetual points registered since capture start; DoPerpetual only looks at
        /// slots below it.
        /// </summary>
        private static int N_PerpetualPoints;



        /// <summary>
        /// Append stream on the store .gser file; CheckAndSwitch replaces both it and GseWriter
        /// when it rotates the file, and the capture thread writes through them.
        /// </summary>
        private Stream GseStream;
        private StreamWriter GseWriter;
        /// <summary>
        /// Full path of the store file, which is renamed to FNewPath on rotation.
        /// </summary>
        private static string GdatPath;
        private static string GstoreName;
        private static string GnewName;
        private static string GendName;
        /// <summary>
        /// Path of the renamed "New" .gser file; while it exists the store is not renamed again.
        /// </summary>
        private static string FNewPath;
        /// <summary>
        /// Path of the .gend marker; while it exists CheckAndSwitch does nothing.
        /// </summary>
        private static string FEndPath;
        /// <summary>
        /// Search pattern for fault cfg files, such as "R03F*.cfg" for RecID 3.
        /// </summary>
        private static string FaultFileNameFormat;


        /// <summary>
        /// True between a successful start and a stop; MainFormClosing and StartStopClick rely on
        /// it.
        /// </summary>
        private static bool IsRunning = false;
        /// <summary>
        /// Set when the closing request comes from ElmeVo.Share.IsShareAskClosing, so the close is
        /// never cancelled.
        /// </summary>
        private static bool IsClosing = false;
        /// <summary>
        /// True only when every step of InitializeMainForm succeeded; AutoStart checks it.
        /// </summary>
        private static bool LoadSuccessful = false;


        private static PntEditForm PointsForm = null;
        /// <summary>
        /// Capture filter that keeps only frames of one EtherType, either untagged or inside a VLAN
        /// tag.
        /// </summary>
        private static readonly string CapFilter = "ether proto 0x88b8 or (vlan and ether proto 0x88b8)";
        /// <summary>
        /// Index of the last slot the UI has consumed; only the UI thread advances it, and the
        /// writer reads it to detect a full ring.
        /// </summary>
        private static int MsgFIFORead_i = 0;
        /// <summary>
        /// Index of the last slot the capture thread has filled; it is published with
        /// Interlocked.Exchange only after the slot fields are written, so the reader never sees a
        /// half-filled slot.
        /// </summary>
        private static int MsgFIFOWrite_i = 0;
        /// <summary>
        /// Countdown in timer ticks to the next DoPerpetual call; -10 means idle, any value above
        /// -5 means armed, and DoGooseRun fires when it reaches 0.
        /// </summary>
        private static int PerpetualDelayCounter = -10;
        /// <summary>
        /// Last perpetual command file sent: 1 for GSPS.cmd, 0 for GSPC.cmd, -1 for none since
        /// start, so the same command is never sent twice in a row.
        /// </summary>
        private static int LastPerpetualCmd = -1;
        /// <summary>
        /// Number of extra delayed DoPerpetual re-evaluations still to run after a perpetual point
        /// changes.
        /// </summary>
        private static int PerpetualIdleCounter = 0;
        /// <summary>
        /// Timer ticks since the last *.gcmd poll; a poll runs once it exceeds
        /// DO_REC_CMD_COUNTER_MAX.
        /// </summary>
        private static int DoRecCmdCounter;
        private const int DO_REC_CMD_COUNTER_MAX = 2;
        /// <summary>
        /// Relative name at first; CreateDataDir combines it with SetupPath. The file holds three
        /// lines: combo index, point total and status interval.
        /// </summary>
        private static string DefaultCapDeviceInfPath = "DefaultCapDevice.inf";
        /// <summary>
        /// Allows only one TRus.cmd per FIFO drain; ReadPcapThreadMsg sets it at entry and clears
        /// it after sending.
        /// </summary>
        private static bool DoTrusCmdFlag = true;
        /// <summary>
        /// Command names looked for in *.gcmd file names; each position matches the ENUM_GCMD value
        /// of the same number.
        /// </summary>
        private static readonly string[] GCMD = new string[] { "CLOS", "INIT", "SHOW" };
        private enum ENUM_GCMD
        {
            NONE = -1,
            CLOS = 0,
            INIT = 1,
            SHOW = 2
        }
        /// <summary>
        /// Pending command. CLOS and INIT make StopSelectedDevice skip its confirmation dialog, and
        /// the timer acts on them at the next command check.
        /// </summary>
        private static ENUM_GCMD GcmdName = ENUM_GCMD.NONE;
        private static MainForm OpenMainForm = null;
        /// <summary>
        /// Lazily creates the single form. The FormClosed handler clears the reference, so the next
        /// access builds a new form, while the static fields keep their values.
        /// </summary>
        public static MainForm Instance
        {
            get
            {
                if (OpenMainForm == null)
                {
                    OpenMainForm = new MainForm();
                    OpenMainForm.FormClosed += new FormClosedEventHandler((object a, FormClosedEventArgs b) => { OpenMainForm = null; });
                }
                return OpenMainForm;
            }
        }

        /// <summary>
        /// Number of further failed dat moves for FailedDatFileName; ProcessFault gives up on that
        /// record after 30.
        /// </summary>
        private int NMoveDatFileFail = 0;
        private string FailedDatFileName = "";







        /// <summary>
        /// Private, so forms are only made through Instance. The FIFO slot objects are created here
        /// once, so the capture thread only overwrites their fields and never allocates them.
        /// </summary>
        private MainForm()
        {
            InitializeComponent();
            CapMainFIFO = new Cap_MainForm_FIFO[BUFFER_SIZE];
            for (int i = 0; i < CapMainFIFO.Length; i++) CapMainFIFO[i] = new Cap_MainForm_FIFO();
            IsDoHeart = false;
        }

        /// <summary>
        /// Sets the shared ElmeVo paths and log target, then runs the full initialisation and
        /// starts the timer. If setting the paths throws, the form is asked to close.
        /// </summary>
        private void MainFormLoad(object sender, EventArgs e)
        {
            try
            {
                ElmeVo.Share.SelfAppName = "GooseCap";
                ElmeVo.Share.BINDir = Application.StartupPath;
                ElmeVo.Share.LogTextBox = Instance.CapMsgBox;
                ElmeVo.Share.DataPath = Path.Combine(ElmeVo.Share.BINDir, "Data");
                ElmeVo.Share.SetupPath = Path.Combine(ElmeVo.Share.BINDir, "Setup");
                ElmeVo.Share.SelfAppName = "GooseCap";
                // Temporary trace in the program folder; InitializeMainForm replaces it with one
                // in SetupPath once the recorder number is known.
                ElmeVo.Share.Trace = new QuaneBex.CTrace(ElmeVo.Share.BINDir + "", GTRACE_NAME, 50, 15, 90, "wri");
            }
            catch (Exception)
            {
                IsRunning = false;
                Close();
            }

            DoRecCmdCounter = 0;
            TotalGoosePoints = 0;
            GoDevicesStatusCounter_Max = 3;
            panel1.Visible = false;
            InitializeMainForm();
            timer_500ms.Enabled = true;

        }//MainFormLoad

        /// <summary>
        /// Stops a running capture before the window closes. Unless the close was requested through
        /// the shared flag, the user's No answer cancels the close.
        /// </summary>
        private void MainFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (IsRunning)
                {
                    // Setting CLOS here makes StopSelectedDevice answer Yes without a dialog, and
                    // IsClosing stops the close from being cancelled.
                    if (ElmeVo.Share.IsShareAskClosing) {
                        GcmdName = ENUM_GCMD.CLOS;
                        IsClosing = true;
                    }
                    if (StopSelectedDevice() == DialogResult.No) if(!IsClosing) e.Cancel = true;
                }
            }
            catch
            {

            }
        }//MainFormClosing


        /// <summary>
        /// Full (re)initialisation, also run after an INIT command: resets the FIFO and perpetual
        /// counters, reloads directories, devices, the GPAR file and file names, then auto-starts
        /// capture when a saved device exists.
        /// </summary>
        private void InitializeMainForm()
        {
            // Turning the timer off stops ticks from draining the FIFO or polling commands while
            // the state is being rebuilt; the finally block turns it back on even if a step
            // throws.
            timer_500ms.Enabled = false;
            MsgFIFORead_i = 0;
            MsgFIFOWrite_i = 0;
            PerpetualDelayCounter = -10;
            PerpetualIdleCounter = 0;
            LoadSuccessful = false;
            try
            {
                menuCheckbox_LogFrameInfo.Checked = false;

                // The && chain stops at the first failing step, so later steps never run on
                // missing paths or devices. CreateDataDir throws rather than returning false, and
                // the catch below logs that.
                if (CreateDataDir() && ListDevices() && LoadGpar() && AssignGnames())
                {
                    // The trace is reopened in SetupPath with the recorder number, e.g. RecID 7
                    // gives "GTrace07".
                    ElmeVo.Share.Trace = new QuaneBex.CTrace(ElmeVo.Share.SetupPath, string.Format("{0}{1:D2}", GTRACE_NAME, ElmeVo.Share.RecID), 50, 15, 90, "wri");
                    ElmeVo.Share.WriteLine(ElmeVo.Share.SelfAppName + " V3.4.5", false, true);
                    LoadSuccessful = true;
                    AutoStart();
                }
                else
                {
                    // On failure the trace still moves to SetupPath, under the plain base name
                    // because no recorder number is trusted.
                    ElmeVo.Share.Trace = new QuaneBex.CTrace(ElmeVo.Share.SetupPath, GTRACE_NAME, 50, 15, 90, "wri");
                    ElmeVo.Share.WriteLine("V3.4.5 Init Error.", true, true);
                }
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "InitializeMainForm");
            }
            finally
            {
                timer_500ms.Enabled = true;
            }
        }//InitializeMainForm

        /// <summary>
        /// Shows the single points editor window and brings it to the front; the form is shared
        /// through PntEditForm.Instance with LoadGpar.
        /// </summary>
        private void EditGoPntsClick(object sender, EventArgs e)
        {
            try
            {
                PointsForm = PntEditForm.Instance;
                PointsForm.Show();
                PointsForm.BringToFront();
                ElmeVo.Share.WriteLine("Editing GOOSE point assignment record...", false, false);
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "EditGoPntsClick");
            }
        }//EditGoPntsClick

        /// <summary>
        /// Starts capture without user action when initialisation succeeded and a saved combo index
        /// above 0 exists; index 0 is the "Select a device" placeholder.
        /// </summary>
        private void AutoStart()
        {
            // LoadDefaultCapDevice runs only when LoadSuccessful is true, and it also loads
            // GoDevicesStatusCounter_Max from the same file.
            if (LoadSuccessful && LoadDefaultCapDevice() && DefaultCapDeviceIndex > 0)
            {
                // Setting SelectedIndex raises SelectedDeviceChanged, which enables the Start
                // button before capture starts.
                DevListCBox.SelectedIndex = DefaultCapDeviceIndex;
                StartSelectedDevice();
            }
        }//AutoStart

        /// <summary>
        /// Reads DataPath, SetupPath and RecID from Recorder.inf in the program folder, derives the
        /// GOOSE data, SER and backup folders and the fault file pattern, and creates all of them.
        /// It throws when the file is missing.
        /// </summary>
        private bool CreateDataDir()
        {
            string recInfPath = Path.Combine(ElmeVo.Share.BINDir, "Recorder.inf");
            if (File.Exists(recInfPath))
            {
                using (StreamReader sr = new StreamReader(recInfPath))
                {
                    string temp;
                    string[] segs;
                    // Each line is split on '='; keys other than the three known ones are ignored,
                    // and a later duplicate key overwrites an earlier one.
                    while ((temp = sr.ReadLine()) != null)
                    {
                        segs = temp.Split('=');
                        if (segs[0] == "DataPath")
                        {
                            ElmeVo.Share.DataPath = segs[1];
                        }
                        else if (segs[0] == "SetupPath")
                        {
                            ElmeVo.Share.SetupPath = segs[1];
                        }
                        else if (segs[0] == "RecID")
                        {
                            ElmeVo.Share.RecID = Int32.Parse(segs[1]);
                        }
                    }
                }
            }
            else throw new Exception("INF file not found.");

            // The fault cfg/dat files are searched in GdrvDir, the .gser files go to GdatDir, and
            // fault records being processed are held in GdrvBackupDir.
            ElmeVo.Share.GdrvDir = Path.Combine(ElmeVo.Share.DataPath, "DrvData");
            ElmeVo.Share.GdatDir = Path.Combine(ElmeVo.Share.GdrvDir, "SerData");
            ElmeVo.Share.GdrvBackupDir = Path.Combine(ElmeVo.Share.GdrvDir, "Backup_G");

            // RecID 3 gives RecorderName "R03" and FaultFileNameFormat "R03F*.cfg".
            ElmeVo.Share.RecorderName = "R" + ElmeVo.Share.RecID.ToString("D2");
            FaultFileNameFormat = ElmeVo.Share.RecorderName + "F*.cfg";

            DefaultCapDeviceInfPath = Path.Combine(ElmeVo.Share.SetupPath, DefaultCapDeviceInfPath);
            // Directory.CreateDirectory does nothing for folders that already exist, so this is
            // safe to repeat on reinitialise.
            Directory.CreateDirectory(ElmeVo.Share.DataPath);
            Directory.CreateDirectory(ElmeVo.Share.SetupPath);
            Directory.CreateDirectory(ElmeVo.Share.GdrvDir);
            Directory.CreateDirectory(ElmeVo.Share.GdrvBackupDir);
            Directory.CreateDirectory(ElmeVo.Share.GdatDir);
            ElmeVo.Share.WriteLine("Init directories successful.", false, true);
            return true;
        }//CreateDataDir

        /// <summary>
        /// Returns true when the first line of the default device file parses as an integer. The
        /// second line (point total) is skipped, and a valid third line replaces
        /// GoDevicesStatusCounter_Max.
        /// </summary>
        private bool LoadDefaultCapDevice()
        {
            if (File.Exists(DefaultCapDeviceInfPath))
            {
                using (StreamReader sr = new StreamReader(DefaultCapDeviceInfPath))
                {
                    if (Int32.TryParse(sr.ReadLine(), out DefaultCapDeviceIndex))
                    {
                        // The second line holds the TotalGoosePoints written by SaveSelectedDevice
                        // and is not used on load.
                        sr.ReadLine();
                        int statusCounter_max;
                        // If the third line is missing or not a number, the current interval stays
                        // unchanged and the method still returns true.
                        if(Int32.TryParse(sr.ReadLine(), out statusCounter_max)) GoDevicesStatusCounter_Max = (int)statusCounter_max;
                        return true;
                    }
                    else return false;
                }
            }
            else return false;
        }//LoadDefaultCapDevice

        /// <summary>
        /// Builds the GOOSE device collection from the editor's GPAR file and takes its recorder
        /// ID; without a GPAR file initialisation stops here.
        /// </summary>
        private bool LoadGpar()
        {
            PointsForm = PntEditForm.Instance;
            if (PointsForm.GparExists())
            {
                GoDevices = new GooseDevicesCollection(PointsForm.GparPath);
                RecId = PointsForm.RecorderID;
                return true;
            }
            else
            {
                ElmeVo.Share.WriteLine("GOOSE point assignment record does not exist." + Environment.NewLine +
                                        "Please edit the GOOSE points or use 618Translator to create a new GOOSE point assignment record.",
                                        false, false);
                ElmeVo.Share.Trace.Add("No GPAR.", true);
                return false;
            }
        }//LoadGpar

        /// <summary>
        /// Builds the .gser and .gend names from RecId, e.g. 7 gives "R07Store.gser", "R07New.gser"
        /// and "R07New.gend". It always returns true.
        /// </summary>
        private bool AssignGnames()
        {
            GstoreName = string.Format("R{0:d2}Store.gser", RecId);
            GnewName = string.Format("R{0:d2}New.gser", RecId);
            GendName = string.Format("R{0:d2}New.gend", RecId);
            FNewPath = Path.Combine(ElmeVo.Share.GdatDir, GnewName);
            FEndPath = Path.Combine(ElmeVo.Share.GdatDir, GendName);
            ElmeVo.Share.WriteLine(string.Format("Recorder number R{0:d2} assigned to GOOSE filenames successfully", RecId), false, false);
            ElmeVo.Share.Trace.Add("AssignGnames Success.", false);
            return true;
        }//AssignGnames

        /// <summary>
        /// Fills the combo box from the capture library's device list and rebuilds CboxDevNum. It
        /// returns false and disables the box when no adapter is found.
        /// </summary>
        private bool ListDevices()
        {
            CapDeviceList = CaptureDeviceList.Instance;
            CboxDevNum = new List<int>();
            DevListCBox.Items.Clear();
            CboxDevNum.Clear();

            if (CapDeviceList.Count < 1)
            {
                DevListCBox.Items.Add("No devices found");
                DevListCBox.SelectedIndex = 0;
                DevListCBox.Enabled = false;
                ElmeVo.Share.WriteLine("No devices found." + Environment.NewLine +
                                         "Please make sure you have WinPcap installed.", false, false);
                ElmeVo.Share.Trace.Add("No devices found.", true);
                return false;
            }
            else
            {
                // The placeholder at index 0 is why OpenCaptureDevice subtracts one and why
                // AutoStart needs an index above 0.
                DevListCBox.Items.Add("Select a device");

                for (int i = 0; i < CapDeviceList.Count; i++)
                {
                    // Devices whose FriendlyName is null fail the is-string test and are left out.
                    // Example: devices 0, 1 and 2 with 1 unnamed give CboxDevNum [0, 2], so combo
                    // index 2 opens device 2.
                    if (CapDeviceList[i].FriendlyName is string)
                    {
                        DevListCBox.Items.Add(CapDeviceList[i].FriendlyName);
                        CboxDevNum.Add(i);
                    }
                }
                DevListCBox.SelectedIndex = 0;
                ElmeVo.Share.WriteLine("Capture devices load successful.", false, true);
                return true;
            }
        }//ListDevices


        /// <summary>
        /// Start is only enabled for a real device; index 0 is the placeholder.
        /// </summary>
        private void SelectedDeviceChanged(object sender, EventArgs e)
        {
            if (DevListCBox.SelectedIndex != 0)
            {
                StartStopButton.Enabled = true;
            }
            else
            {
                StartStopButton.Enabled = false;
            }
        }//SelectedDeviceChanged

        /// <summary>
        /// Opens the store file in append mode, so data left from a previous run stays and new
        /// lines follow it.
        /// </summary>
        private void OpenStream()
        {
            GdatPath = Path.Combine(ElmeVo.Share.GdatDir, GstoreName);
            GseStream = File.Open(GdatPath, FileMode.Append, FileAccess.Write);
            GseWriter = new StreamWriter(GseStream);
            ElmeVo.Share.WriteLine("GSER file stream '" + GstoreName + "' opened.", false, true);
        }//OpenStream

        private void CloseStream()
        {
            GseStream.Close();
            ElmeVo.Share.WriteLine("GSER file stream closed.", false, true);
        }//CloseStream

        /// <summary>
        /// Hands the store file over once it holds data and no .gend marker exists. If no "New"
        /// file exists, the store is closed, renamed to the New name and reopened empty. The marker
        /// is created either way, so nothing more happens until it is gone.
        /// </summary>
        private void CheckAndSwitch()
        {
            // Position is the file length after an append open plus any writes, so an empty store
            // is never handed over.
            if (GseStream.Position > 0 && !File.Exists(FEndPath))
            {
                if (!File.Exists(FNewPath))
                {
                    // The stream must be closed before File.Move can rename the file. The caller
                    // flushed GseWriter before this point, so buffered lines go into the renamed
                    // file and not the new one.
                    GseStream.Close();
                    File.Move(GdatPath, FNewPath);
                    GseStream = File.Open(GdatPath, FileMode.Append, FileAccess.Write);
                    GseWriter = new StreamWriter(GseStream);
                }
                // Creating the marker and closing it at once leaves an empty file whose existence
                // is the signal.
                File.Create(FEndPath).Close();
            }
        }//CheckAndSwitch

        /// <summary>
        /// Opens the chosen adapter in promiscuous mode with the event handler attached and the
        /// filter set; packets only arrive after StartCapture, which the caller runs later.
        /// </summary>
        private void OpenCaptureDevice()
        {
            // Combo index minus one gives the CboxDevNum entry, which holds the real device list
            // index.
            CapDevice = CapDeviceList[CboxDevNum[DevListCBox.SelectedIndex - 1]];
            CapDevice.OnPacketArrival += new PacketArrivalEventHandler(CapDevicePacketArrival);
            CapDevice.Open(DeviceMode.Promiscuous);
            CapDevice.Filter = CapFilter;
            ElmeVo.Share.WriteLine("Capture device '" + CapDevice.FriendlyName + "' opened.", false, true);
        }//OpenCaptureDevice

        /// <summary>
        /// Capture is stopped before the handler is removed and the device closed, so the callback
        /// is no longer running on a device being torn down.
        /// </summary>
        private void CloseCaptureDevice()
        {
            CapDevice.StopCapture();
            CapDevice.OnPacketArrival -= new PacketArrivalEventHandler(CapDevicePacketArrival);
            CapDevice.Close();
            ElmeVo.Share.WriteLine("Capture device closed.", false, true);
        }//CloseCaptureDevice

        /// <summary>
        /// Switches the button text, combo box, running flags and status label between the running
        /// and stopped looks; stopping also clears the heartbeat mark and IsGoDeviceStarted.
        /// </summary>
        private void FlipStartStop(bool start)
        {
            if (start)
            {
                StartStopButton.Text = "Stop";
                DevListCBox.Enabled = false;
                IsRunning = true;
                IsDoHeart = true;
                IsRunningLabel.Text = "RUNNING";
                IsRunningLabel.BackColor = Color.Red;
            }
            else
            {
                StartStopButton.Text = "Start";
                DevListCBox.Enabled = true;
                IsRunning = false;
                IsGoDeviceStarted = false;
                IsDoHeart = false;
                toolStripStatusLabel_Heart.Text = "";
                IsRunningLabel.Text = "STOPPED";
                IsRunningLabel.BackColor = SystemColors.ControlDarkDark;
            }
        }//FlipStartStop

        /// <summary>
        /// Resets the per-device frame state and the status grid for a new capture and returns the
        /// total number of captured points.
        /// </summary>
        private int InitializeGooseFrameBuf()
        {
            int NumCapPoints = 0;
            PrevGoFrame = new GooseFrame[GoDevices.Length];
            IsInitialFrame = new bool[GoDevices.Length];
            GoDevicesStatus = new int[GoDevices.Length];
            GoDevicesStatusCounter = 0;
            dataGridView_GoDeviceStatus.Rows.Clear();
            
            for (int i = 0; i < GoDevices.Length; i++)
            {
                // Every point of the previous frame starts as a fresh GooseFramePoint, so the
                // first real frame differs from it and all its captured Boolean and Bitstring
                // points are reported.
                PrevGoFrame[i] = new GooseFrame()
                {
                    Points = new GooseFramePoint[(int)GoDevices[i].NumPoints]
                };
                // Only points marked for capture count toward the total, which is also the length
                // of the per-point arrays.
                NumCapPoints += GoDevices[i].NumCapPoints;
                for (int j = 0; j < GoDevices[i].NumPoints; j++)
                {
                    PrevGoFrame[i].Points[j] = new GooseFramePoint();
                }
                IsInitialFrame[i] = true;
                GoDevicesStatus[i] = 0;
                // One grid row per device, such as "Device 1: <name>" with status "--";
                // UpdateDeviceStatus writes column 1 of these rows by device index.
                dataGridView_GoDeviceStatus.Rows.Add(String.Format("Device {0}: ", i + 1) + GoDevices[i].DeviceName, "--");
            }
            
            ElmeVo.Share.WriteLine("Frame buffer initlialized.", false, true);
            return NumCapPoints;
        }//InitializeGooseFrameBuf

        /// <summary>
        /// Order matters: frame buffers first, then the device is opened without capturing, the
        /// store file is opened with its header, the per-point arrays are made, and the capture is
        /// started last, so the callback never sees missing arrays.
        /// </summary>
        private void StartSelectedDevice()
        {
            try
            {
                TotalGoosePoints = InitializeGooseFrameBuf();
                OpenCaptureDevice();
                OpenStream();
                // The header line "G,<total>" is flushed at once, so CheckAndSwitch sees a
                // non-empty store and may hand it over with the header inside.
                GseWriter.WriteLine(String.Format("G,{0}", TotalGoosePoints));
                GseWriter.Flush();
                TimedGoosePoints = new CTimedGoosePoints[TotalGoosePoints];
                PerpetualPoints = new char[TotalGoosePoints];
                PerpetualPoints_i = new int[TotalGoosePoints];
                N_PerpetualPoints = 0;
                LastPerpetualCmd = -1;
                for (int i = 0; i < TotalGoosePoints; i++) {
                    TimedGoosePoints[i] = new CTimedGoosePoints();
                    PerpetualPoints[i] = '\0';
                    PerpetualPoints_i[i] = -1;
                }
                // Runs after the flush so a leftover store from an earlier run is handed over
                // before new events are appended.
                CheckAndSwitch();
                string InitGcmdPath = Path.Combine(ElmeVo.Share.BINDir, "Init.gcmd");
                // A pending Init.gcmd is deleted so the next command poll does not re-initialise a
                // capture that has just started.
                if (File.Exists(InitGcmdPath)) File.Delete(InitGcmdPath);
                CapDevice.StartCapture();
                FlipStartStop(true);
                SaveSelectedDevice();
                ElmeVo.Share.WriteLine("Capture started on selected device '" + CapDevice.FriendlyName + "'.", false, true);
                // Set last, so UpdateDeviceStatus only reads the device flags once capture is
                // fully set up.
                IsGoDeviceStarted = true;
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "StartSelectedDevice");
            }
        }//StartSelectedDevice

        /// <summary>
        /// Overwrites the default device file with three lines: combo index, point total and status
        /// interval. LoadDefaultCapDevice reads the first and third.
        /// </summary>
        private void SaveSelectedDevice()
        {
            using (StreamWriter sw = new StreamWriter(DefaultCapDeviceInfPath, false))
            {
                sw.WriteLine(DevListCBox.SelectedIndex);
                sw.WriteLine(String.Format("{0}", TotalGoosePoints));
                sw.WriteLine(String.Format("{0}", GoDevicesStatusCounter_Max));
            }
        }//SaveSelectedDevice

        /// <summary>
        /// Asks for confirmation unless a CLOS or INIT command is pending, then tears the capture
        /// down. It returns No only when the user declines and Yes otherwise, including after an
        /// exception, so closing can go on.
        /// </summary>
        private DialogResult StopSelectedDevice()
        {
            try
            {
                string msg = "This will stop the capture." + Environment.NewLine +
                              "Any GOOSE messages recieved thereafter will not be recorded.";
                string title = "Stop GOOSE capture?";
                DialogResult rslt;
                // CLOS and INIT are driven by command files or by closing, so no dialog is shown;
                // No is the default button of the dialog.
                if (GcmdName == ENUM_GCMD.CLOS || GcmdName == ENUM_GCMD.INIT)
                    rslt = DialogResult.Yes;
                else
                    rslt = MessageBox.Show(msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2);
                if (rslt == DialogResult.No)
                {
                    ElmeVo.Share.WriteLine("Capture stop cancelled, capture continuing...", false, false);
                    return DialogResult.No;
                }
                // The device is closed first so no further producer writes can happen while the
                // remaining entries are drained.
                CloseCaptureDevice();
                CloseStream();
                // Draining after the stream is closed still updates the histories and sends
                // command files for the last events; only the .gser writing happens on the capture
                // thread.
                ReadPcapThreadMsg();
                MsgFIFORead_i = 0;
                MsgFIFOWrite_i = 0;
                PerpetualDelayCounter = -10;
                PerpetualIdleCounter = 0;
                FlipStartStop(false);
                ElmeVo.Share.WriteLine("Capture stopped.", false, true);
                // Column 1 goes back to "--" for each device row, the same as right after start.
                for (int i = 0; i < dataGridView_GoDeviceStatus.Rows.Count; i++) dataGridView_GoDeviceStatus[1, i].Value = "--";
                return DialogResult.Yes;
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "StopSelectedDevice");
                return DialogResult.Yes;
            }
        }//StopSelectedDevice

        /// <summary>
        /// The single button toggles on IsRunning; AcceptButton also lets Enter trigger it.
        /// </summary>
        private void StartStopClick(object sender, EventArgs e)
        {
            if (IsRunning) StopSelectedDevice();
            else StartSelectedDevice();
        }//StartStopClick

        /// <summary>
        /// Runs on the capture thread for every filtered frame. It matches the frame to devices,
        /// writes each changed captured Boolean or Bitstring point to the .gser file, and pushes
        /// the change into the ring for the UI.
        /// </summary>
        private void CapDevicePacketArrival(object sender, CaptureEventArgs packet)
        {
            try
            {
                // A parse failure throws into the catch below, which reports it through the ring
                // as an 'm' message.
                GooseFrame CurFrame = GooseFrame.Parse(packet.Packet.Data);
                
                int GooseNum;
                char State = '.';
                char iState = '-';
                char iNormal = '-';
                for (int i = 0; i < GoDevices.Length; i++)
                {
                    // A device matches only when control block reference, dataset, GOOSE ID and
                    // point count all agree; a frame that matches several devices is handled for
                    // each of them.
                    if (GoDevices[i].CbRef == CurFrame.GooseCbRef
                        && GoDevices[i].DatSet == CurFrame.DataSet
                        && GoDevices[i].GoId == CurFrame.GooseId
                        && GoDevices[i].NumPoints == CurFrame.NumPoints)
                    {
                        // A frame with an unchanged StatusNum is a repeat and is skipped, except
                        // that StatusNum 0 is always compared point by point.
                        if (PrevGoFrame[i].StatusNum != CurFrame.StatusNum || CurFrame.StatusNum == 0) {
                            // j walks all points of the frame, and k counts only captured points,
                            // so k is the point's position among the device's captured points.
                            for (int j = 0, k = 0; j < GoDevices[i].NumPoints; j++) {
                                if (GoDevices[i].Points[j].IsCapture) {
                                    // Only points whose value differs from the previous frame
                                    // produce a record.
                                    if (!GooseFramePoint.Equals(PrevGoFrame[i].Points[j], CurFrame.Points[j])) {
                                        // Other point types are not recorded, though the
                                        // previous-frame copy below still updates for them.
                                        if (CurFrame.Points[j].Type == GooseFramePointType.Boolean||
                                            CurFrame.Points[j].Type == GooseFramePointType.Bitstring) {
                                            // The pair (state, normal letter) depends on the
                                            // point's IsNormalOpen setting. For an IsNormalOpen
                                            // point, Boolean true gives ('a','A') and false gives
                                            // ('O','N'). Bitstring 0 gives ('I','A'), 1 gives
                                            // ('O','N'), 2 gives ('a','A') and any other value
                                            // gives ('B','A').
                                            if (GoDevices[i].Points[j].IsNormalOpen) {
                                                if (CurFrame.Points[j].Type == GooseFramePointType.Boolean) {
                                                    if (CurFrame.Points[j].Boolean) { iState = 'a'; iNormal = 'A'; }
                                                    else { iState = 'O'; iNormal = 'N'; }
                                                }
                                                else {
                                                    switch (CurFrame.Points[j].Bitstring) {
                                                        case 0:
                                                            iState = 'I'; iNormal = 'A';
                                                            break;
                                                        case 1:
                                                            iState = 'O'; iNormal = 'N';
                                                            break;
                                                        case 2:
                                                            iState = 'a'; iNormal = 'A';
                                                            break;
                                                        default:
                                                            iState = 'B'; iNormal = 'A';
                                                            break;
                                                    }
                                                }
                                            }
                                            else {
                                                // For the other points, Boolean true gives ('X','N')
                                                // and false gives ('A','A'). Bitstring 0 gives
                                                // ('I','A'), 1 gives ('A','A'), 2 gives ('X','N')
                                                // and any other value gives ('B','A').
                                                if (CurFrame.Points[j].Type == GooseFramePointType.Boolean) {
                                                    if (CurFrame.Points[j].Boolean) { iState = 'X'; iNormal = 'N'; }
                                                    else { iState = 'A'; iNormal = 'A'; }
                                                }
                                                else {
                                                    switch (CurFrame.Points[j].Bitstring) {
                                                        case 0:
                                                            iState = 'I'; iNormal = 'A';
                                                            break;
                                                        case 1:
                                                            iState = 'A'; iNormal = 'A';
                                                            break;
                                                        case 2:
                                                            iState = 'X'; iNormal = 'N';
                                                            break;
                                                        default:
                                                            iState = 'B'; iNormal = 'A';
                                                            break;
                                                    }
                                                }
                                            }
                                            // The reader subtracts one to index TimedGoosePoints,
                                            // so these numbers are treated as one-based; a point
                                            // numbered 0 stops the reader with an error.
                                            GooseNum = k + GoDevices[i].StartCapPoints;
                                            // The read index is taken once before the test; if the
                                            // reader advances meanwhile, the ring only looks
                                            // fuller than it is, never emptier.
                                            int read_i = MsgFIFORead_i;
                                            int write_i = MsgFIFOWrite_i;
                                            // Wraps around: with write index 1999 the next slot is
                                            // 0, and if the read index is 0 the ring is full.
                                            int write_i_n = write_i + 1;
                                            if (write_i_n >= BUFFER_SIZE) write_i_n -= BUFFER_SIZE;
                                            // On a device's first frame, 'i' or 'I' follows the
                                            // Record Initial Frame option; later frames give 's'.
                                            // The .gser line is written whichever letter applies.
                                            if (IsInitialFrame[i] && !menuCheckbox_RecordInitialFrame.Checked)
                                                State = 'i';
                                            else if(IsInitialFrame[i] && menuCheckbox_RecordInitialFrame.Checked)
                                                State = 'I';
                                            else State = 's';
                                            //write to .gser file here
                                            GseWriter.WriteLine(String.Format("{0},{1},G{2},", State, CurFrame.Timestamp.ToString("yyyyMMddHHmmss.ffffff"), GooseNum) +
                                            String.Format("{0},{1},-,\"{2}\"", iState, iNormal, GoDevices[i].Points[j].Name));
                                            // When the ring is full the entry is dropped for the
                                            // UI only; the .gser line above has already been
                                            // written.
                                            if (write_i_n != read_i) {
                                                CapMainFIFO[write_i_n].Type = State;
                                                // Only initial entries carry the point name, whose
                                                // tag the reader parses; a null name becomes an
                                                // empty string, which the reader then rejects.
                                                if (IsInitialFrame[i]) CapMainFIFO[write_i_n].Msg = GoDevices[i].Points[j].Name is string ? GoDevices[i].Points[j].Name : "";
                                                CapMainFIFO[write_i_n].DateT = CurFrame.Timestamp;
                                                CapMainFIFO[write_i_n].GooseNumber = GooseNum;
                                                CapMainFIFO[write_i_n].State = iState;
                                                CapMainFIFO[write_i_n].Normal = iNormal;
                                                // Publishing the index last makes the filled slot
                                                // visible to the reader in one step.
                                                Interlocked.Exchange(ref MsgFIFOWrite_i, write_i_n);
                                            }
                                        }
                                    }
                                    // k advances for every captured point, changed or not, so
                                    // GOOSE numbers stay tied to point positions.
                                    k++;
                                }
                                // The previous-frame copy is updated for every point, captured or
                                // not, so the next frame is compared with this one.
                                PrevGoFrame[i].Points[j] = CurFrame.Points[j];
                            }
                            // Cleared after the first frame that passed the StatusNum test.
                            IsInitialFrame[i] = false;

                            PrevGoFrame[i].StatusNum = CurFrame.StatusNum;
                        }
                        // Set for any matching frame, even an unchanged repeat, so the status grid
                        // shows devices that only repeat as Running.
                        Interlocked.Exchange(ref GoDevicesStatus[i], 1);
                    }
                }
                
                // Flushed once per frame so the file holds each frame's lines before
                // CheckAndSwitch may rename it.
                GseWriter.Flush();
                CheckAndSwitch();
                
            }
            catch (Exception e) {
                // CompareExchange with -10 as both value and comparand never changes a real index
                // (0 to 1999) and works here as an atomic read.
                int read_i = Interlocked.CompareExchange(ref MsgFIFORead_i, -10, -10);
                int write_i = Interlocked.CompareExchange(ref MsgFIFOWrite_i, -10, -10);
                int write_i_n = write_i + 1;
                if (write_i_n >= BUFFER_SIZE) write_i_n -= BUFFER_SIZE;
                // When the ring is full the error message is dropped.
                if (write_i_n == read_i) return;
                CapMainFIFO[write_i_n].Type = 'm';
                CapMainFIFO[write_i_n].Msg = String.Format("Exception {0} ({1}): ({2}).{3}", e.TargetSite.Name, e.GetType(), e.Message, Environment.NewLine);
                Interlocked.Exchange(ref MsgFIFOWrite_i, write_i_n);
            }

        }//CapDevicePacketArrival

        /// <summary>
        /// Runs every 500 ms on the UI thread: DoGooseRun every tick, and a command poll every
        /// third tick once the counter passes 2 (the first on the fourth tick), so about every 1.5
        /// s.
        /// </summary>
        private void timer_500ms_Tick(object sender, EventArgs e)
        {
            try
            {
                DoGooseRun();
                // After a poll the counter is reset to 0 and then raised to 1 below, so the next
                // poll comes three ticks later.
                if (DoRecCmdCounter > DO_REC_CMD_COUNTER_MAX) {
                    DoRecCmdCounter = 0;
                    DoRecCmd();
                    // GcmdName can also be CLOS or INIT from MainFormClosing or the Reinitialize
                    // menu, and it is acted on here at the next poll.
                    if (GcmdName == ENUM_GCMD.CLOS)
                    {
                        Close();
                        return;
                    }
                    else if (GcmdName == ENUM_GCMD.INIT)
                    {
                        try
                        {
                            // Because GcmdName is INIT, StopSelectedDevice stops without asking.
                            if (IsRunning) StopSelectedDevice();
                        }
                        catch (Exception e1)
                        {
                            ElmeVo.Share.WriteExceptionMessage(e1, "", false, "timer_500ms_Tick");
                        }
                        ElmeVo.Share.WriteLine("Restarting, please wait...", false, true);
                        // Blocks the UI thread for 5 s before rebuilding; no ticks or redraws
                        // happen meanwhile.
                        System.Threading.Thread.Sleep(5000);
                        InitializeMainForm();
                        // Cleared after InitializeMainForm so that an auto-started capture could
                        // still be stopped without a dialog during the restart.
                        GcmdName = ENUM_GCMD.NONE;
                        return;
                    }
                }
                DoRecCmdCounter++;

            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "timer_500ms_Tick");
            }
            
        }//timer_500ms_Tick

        /// <summary>
        /// Reads and consumes the pending command files and acts on them by priority: CLOS, then
        /// INIT, then SHOW, whatever the file order. SHOW is carried out at once; CLOS and INIT
        /// only set GcmdName for the caller.
        /// </summary>
        private static void DoRecCmd()
        {
            try
            {
                string[] SHOWs = GetRecCmd();
                if (SHOWs.Length == 0) return;
                // SHOWs holds the upper-cased base file names, so "clos.gcmd" and "CLOS.gcmd" both
                // match "CLOS".
                if (Array.Exists(SHOWs, element => element == GCMD[0]))
                {
                    ElmeVo.Share.WriteLine("Read comand (" + GCMD[0] + ")", true, true);
                    GcmdName = ENUM_GCMD.CLOS;
                }
                else if (Array.Exists(SHOWs, element => element == GCMD[1]))
                {
                    ElmeVo.Share.WriteLine("Read comand (" + GCMD[1] + ")", true, true);
                    GcmdName = ENUM_GCMD.INIT;
                }
                else if (Array.Exists(SHOWs, element => element == GCMD[2]))
                {
                    // TopMost is set and then cleared so the window comes in front of other
                    // applications without staying on top.
                    OpenMainForm.TopMost = true;
                    OpenMainForm.Visible = true;
                    OpenMainForm.WindowState = FormWindowState.Normal;
                    OpenMainForm.BringToFront();
                    OpenMainForm.Activate();
                    OpenMainForm.TopMost = false;
                }
                else
                {
                    // Reached only when none of the names is a known command; only the first name
                    // is logged, and all the files are already deleted.
                    ElmeVo.Share.WriteLine("Bad comand (" + SHOWs[0] + ")", true, true);
                    return;
                }
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "DoRecCmd");
            }

        }//DoRecCmd

        /// <summary>
        /// Lists every *.gcmd file in the program folder, deletes them so each command is handled
        /// once, and returns their base names in upper case. An empty array means nothing is
        /// pending or the folder could not be read.
        /// </summary>
        private static string[] GetRecCmd()
        {
            string[] gcmdFilePaths;

            try
            {
                gcmdFilePaths = Directory.GetFiles(ElmeVo.Share.BINDir, "*.gcmd");
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "GetRecCmd");
                return new string[0];
            }

            try
            {
                // If one delete throws, the rest are not deleted and stay for the next poll, while
                // this call still returns every name found.
                foreach (string filePath in gcmdFilePaths)
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "GetRecCmd");
            }

            return gcmdFilePaths.Select(filePath => Path.GetFileNameWithoutExtension(filePath).ToUpper()).ToArray();
        }//GetRecCmd

        /// <summary>
        /// Per-tick work while capturing: drain the ring, count down to a delayed perpetual
        /// evaluation, and on every second tick (about once a second) blink the heartbeat, refresh
        /// device status and process one fault record.
        /// </summary>
        private void DoGooseRun() {
            if (!IsDoHeart || GcmdName == ENUM_GCMD.CLOS) return;
            ReadPcapThreadMsg();
            // Values -5 and below mean idle. Example: after being set to 10 in the drain just
            // above, the counter falls 10 to 0 over ten ticks and DoPerpetual runs on the
            // eleventh, about 5.5 s later.
            if (PerpetualDelayCounter > -5) {
                if (PerpetualDelayCounter > 0) PerpetualDelayCounter--;
                else {
                    PerpetualDelayCounter = -10;
                    DoPerpetual();
                }
            }
            // The heartbeat text alternates between "" and "*", and the once-a-second work runs on
            // the tick that shows "*".
            if (toolStripStatusLabel_Heart.Text != "")
            {
                toolStripStatusLabel_Heart.Text = "";
            }
            else
            {
                toolStripStatusLabel_Heart.Text = "*";
                UpdateDeviceStatus();
                ProcessFault();
            }
        }//DoGooseRun

        /// <summary>
        /// Refreshes the grid every GoDevicesStatusCounter_Max calls. With the default 3: the
        /// counter goes 0, 1, then 2 reaches Max-1, the flags are read and the counter resets, so
        /// about every 3 s. A Max of 1 refreshes on every call.
        /// </summary>
        private void UpdateDeviceStatus() {
            if (IsGoDeviceStarted) {
                if (GoDevicesStatusCounter >= (GoDevicesStatusCounter_Max - 1))
                {
                    GoDevicesStatusCounter = 0;
                    for (int i = 0; i < GoDevices.Length; i++)
                    {
                        // The read-and-clear is atomic, so a frame that arrives during the refresh
                        // counts toward the next period instead of being lost.
                        int status = Interlocked.Exchange(ref GoDevicesStatus[i], 0);
                        if(status == 0) dataGridView_GoDeviceStatus[1, i].Value = "Stopped";
                        else dataGridView_GoDeviceStatus[1, i].Value = "Running";
                    }
                }
                else
                {
                    GoDevicesStatusCounter++;
                }
            }
        }// UpdateDeviceStatus

        /// <summary>
        /// Consumes ring entries on the UI thread until the ring is empty or BUFFER_SIZE entries
        /// are read, updates point histories, and decides which command files to send. A malformed
        /// entry stops the loop and closes the application.
        /// </summary>
        private void ReadPcapThreadMsg()
        {
            // Re-armed on every drain, so at most one TRus.cmd is sent per drain, for the first
            // qualifying change.
            DoTrusCmdFlag = true;
            try
            {
                int read_i;
                int write_i;
                int IsGooseRecordError = 0;
                string RecMsg;
                int GooseNum;
                int read_i_n = 0;
                bool InitialFrameRead = false;
                bool DoDelayGend = false;
                bool PerpetualPtForward = false;
                bool PerpetualPtBackward = false;
                // The limit of BUFFER_SIZE entries keeps one call bounded even if the writer keeps
                // adding.
                for (int i = 0; i < BUFFER_SIZE; i++) {
                    read_i = MsgFIFORead_i;
                    write_i = MsgFIFOWrite_i;
                    if (read_i == write_i) {
                        break;
                    }
                    read_i_n = read_i + 1;
                    if (read_i_n >= BUFFER_SIZE) read_i_n -= BUFFER_SIZE;
                    // 's' entries are ordinary changes after a device's first frame.
                    if (CapMainFIFO[read_i_n].Type == 's') {
                        string TrusCmdStr = "";
                        // Entries numbered 0 give -1 here, which is treated as corrupt.
                        GooseNum = CapMainFIFO[read_i_n].GooseNumber - 1;
                        if (GooseNum >= 0) {
                            // Each change also enters the point's history, which ProcessFault
                            // later reads to build the digital channel.
                            TimedGoosePoints[GooseNum].Add(CapMainFIFO[read_i_n].DateT, CapMainFIFO[read_i_n].State, CapMainFIFO[read_i_n].Normal);
                            TrusCmdStr = CapMainFIFO[read_i_n].DateT.ToString("yyyyMMddHHmmss.ffffff") + "," +
                                               String.Format("G{0},{1},{2},-,", CapMainFIFO[read_i_n].GooseNumber, CapMainFIFO[read_i_n].State, CapMainFIFO[read_i_n].Normal) +
                                               "\"" + TimedGoosePoints[GooseNum].Description + "\"";
                            if (menuCheckbox_LogFrameInfo.Checked) ReceivedMsgBox.AppendText(String.Format("Event recorded: {0},{1}{2}",
                                                                                                            CapMainFIFO[read_i_n].Type, TrusCmdStr, Environment.NewLine));
                        }
                        else {
                            ElmeVo.Share.WriteLine("Error: goose_i < 0.", true, true);
                            IsGooseRecordError = 1;
                            break;
                        }
                        // Trigger rules: DfrStart Both fires on any state except 'I' and 'B'; Down
                        // fires on 'O' or 'A' (Boolean false or Bitstring 1); Up fires on 'X' or
                        // 'a' (Boolean true or Bitstring 2). The command line carries the
                        // timestamp, GOOSE number, letters and tag.
                        if (DoTrusCmdFlag) {
                            if ((TimedGoosePoints[GooseNum].DfrStart == PntEditFmGlobleVar.DfrStartType.Both &&
                                    (CapMainFIFO[read_i_n].State != 'I' && CapMainFIFO[read_i_n].State != 'B')) ||
                                (TimedGoosePoints[GooseNum].DfrStart == PntEditFmGlobleVar.DfrStartType.Down &&
                                    (CapMainFIFO[read_i_n].State == 'O' || CapMainFIFO[read_i_n].State == 'A')) ||
                                (TimedGoosePoints[GooseNum].DfrStart == PntEditFmGlobleVar.DfrStartType.Up &&
                                    (CapMainFIFO[read_i_n].State == 'X' || CapMainFIFO[read_i_n].State == 'a'))) {
                                ElmeVo.Share.SendCmdFile("TRus.cmd", TrusCmdStr);
                                DoTrusCmdFlag = false;
                            }
                        }
                        // An Alarm point only sets a flag, so at most one GSAL.cmd is sent per
                        // drain, after the loop.
                        if (TimedGoosePoints[GooseNum].SerRun == PntEditFmGlobleVar.SerRunType.Alarm)
                        {
                            DoDelayGend = true;
                        }
                        else if (TimedGoosePoints[GooseNum].SerRun == PntEditFmGlobleVar.SerRunType.Perpetual) {
                            PerpetualPtForward = true;
                            // The slot takes the normal letter of the history's newest entry,
                            // which can differ from this entry when frames arrived out of order.
                            // PerpetualPoints_i is valid here because SerRun only becomes
                            // Perpetual in the initial branch, which also assigns the slot.
                            PerpetualPoints[PerpetualPoints_i[GooseNum]] = TimedGoosePoints[GooseNum].GoosePoints[TimedGoosePoints[GooseNum].GoosePoints.Count - 1].Normal;
                            // A change into a non-'N' state asks DoPerpetual to send GSPS.cmd at
                            // once instead of reevaluating all perpetual points.
                            if(CapMainFIFO[read_i_n].Normal != 'N') PerpetualPtBackward = true;
                        }
                    }
                    else if (CapMainFIFO[read_i_n].Type == 'i' || CapMainFIFO[read_i_n].Type == 'I')
                    {
                        // Initial entries carry the point name, which must start with a
                        // four-character tag "<xy>", where x selects DfrStart and y selects
                        // SerRun. Any defect stops the loop with its own error code.
                        GooseNum = CapMainFIFO[read_i_n].GooseNumber - 1;
                        if (GooseNum >= 0) {
                            // The entry that fails is not consumed, because the loop breaks before
                            // the read index is advanced.
                            if (CapMainFIFO[read_i_n].Msg is null)
                            {
                                ElmeVo.Share.WriteLine("Error: (GooseTag + Description) == null.", true, true);
                                IsGooseRecordError = 2;
                                break;
                            }
                            TimedGoosePoints[GooseNum].Description = CapMainFIFO[read_i_n].Msg;
                            // The tag checks run in order: '<' at index 0, then length and '>' at
                            // index 3, so indices 1 and 2 exist when they are read below.
                            if (TimedGoosePoints[GooseNum].Description.Length == 0 || TimedGoosePoints[GooseNum].Description[0] != '<') {
                                ElmeVo.Share.WriteLine("Error: Goose Tag format missing '<' at index 0.", true, true);
                                IsGooseRecordError = 3;
                                break;
                            }
                            if (TimedGoosePoints[GooseNum].Description.Length < 4 || TimedGoosePoints[GooseNum].Description[3] != '>') {
                                ElmeVo.Share.WriteLine("Error: Goose Tag format missing '>' at index 3", true, true);
                                IsGooseRecordError = 4;
                                break;
                            }
                            
                            int t;
                            // A match at position t beyond the length of DfrStartTypeStr folds
                            // back by that length; e.g. with 4 names, a tag found at position 5
                            // gives value 1.
                            for (t = 0; t < PntEditFmGlobleVar.DfrStartTypeTag.Length; t++) {
                                if (TimedGoosePoints[GooseNum].Description[1] == PntEditFmGlobleVar.DfrStartTypeTag[t])
                                {
                                    if (t < PntEditFmGlobleVar.DfrStartTypeStr.Length)
                                        TimedGoosePoints[GooseNum].DfrStart = (PntEditFmGlobleVar.DfrStartType)t;
                                    else
                                        TimedGoosePoints[GooseNum].DfrStart = (PntEditFmGlobleVar.DfrStartType)(t - PntEditFmGlobleVar.DfrStartTypeStr.Length);
                                    break;
                                }
                            }
                            if (t >= PntEditFmGlobleVar.DfrStartTypeTag.Length) {
                                ElmeVo.Share.WriteLine("Error: Didn't find matching DfrStartType.", true, true);
                                IsGooseRecordError = 5;
                                break;
                            }
                            // Position t in SerRunTypeTag gives the SerRunType value t directly.
                            for (t = 0; t < PntEditFmGlobleVar.SerRunTypeTag.Length; t++) {
                                if (TimedGoosePoints[GooseNum].Description[2] == PntEditFmGlobleVar.SerRunTypeTag[t])
                                {
                                    TimedGoosePoints[GooseNum].SerRun = (PntEditFmGlobleVar.SerRunType)t;
                                    break;
                                }
                            }
                            if (t >= PntEditFmGlobleVar.SerRunTypeTag.Length) {
                                ElmeVo.Share.WriteLine("Error: Didn't find matching SerRunType.", true, true);
                                IsGooseRecordError = 6;
                                break;
                            }
                            // Perpetual points get PerpetualPoints slots in the order their
                            // initial entries arrive, starting from the initial normal letter.
                            if (TimedGoosePoints[GooseNum].SerRun == PntEditFmGlobleVar.SerRunType.Perpetual) {
                                PerpetualPoints_i[GooseNum] = N_PerpetualPoints;
                                PerpetualPoints[N_PerpetualPoints] = CapMainFIFO[read_i_n].Normal;
                                N_PerpetualPoints++;
                            }
                            // 'i' entries are not written as recorded events, but they still add
                            // to the history, so fault records can use the state at capture start.
                            TimedGoosePoints[GooseNum].Add(CapMainFIFO[read_i_n].DateT, CapMainFIFO[read_i_n].State, CapMainFIFO[read_i_n].Normal);
                            InitialFrameRead = true;
                            // The capture log always shows initial entries; the Log Frame Info
                            // option only controls 's' entries.
                            if (CapMainFIFO[read_i_n].Type == 'i') RecMsg = "Initial Frame not recorded: ";
                            else RecMsg = "Initial Frame recorded: ";
                            ReceivedMsgBox.AppendText(String.Format("{0}{1},{2},",
                                                                     RecMsg,
                                                                     CapMainFIFO[read_i_n].Type,
                                                                     CapMainFIFO[read_i_n].DateT.ToString("yyyyMMddHHmmss.ffffff")) +
                                                                     String.Format("G{0},{1},{2},-,", 
                                                                     CapMainFIFO[read_i_n].GooseNumber, 
                                                                     CapMainFIFO[read_i_n].State, 
                                                                     CapMainFIFO[read_i_n].Normal) +
                                                                     "\"" + TimedGoosePoints[GooseNum].Description + "\"" + Environment.NewLine);
                        }
                        else {
                            ElmeVo.Share.WriteLine("Error: goose_i < 0.", true, true);
                            IsGooseRecordError = 1;
                            break;
                        }
                    }
                    else if (CapMainFIFO[read_i_n].Type == 'm')
                        ElmeVo.Share.WriteLine(CapMainFIFO[read_i_n].Msg, true, true);
                    else ElmeVo.Share.WriteLine(CapMainFIFO[read_i_n].Msg, true, true);

                    // Advancing the read index frees the slot for the capture thread.
                    Interlocked.Exchange(ref MsgFIFORead_i, read_i_n);
                }
                // Any malformed entry closes the application through the CLOS path; Close is not
                // called twice when CLOS is already pending.
                if (IsGooseRecordError > 0) {
                    if(GcmdName != ENUM_GCMD.CLOS)
                    {
                        GcmdName = ENUM_GCMD.CLOS;
                        Close();
                    }
                    return;
                }
                // After initial frames the perpetual evaluation waits about ten ticks, so initial
                // frames from other devices can register first. Otherwise a perpetual change
                // evaluates at once and schedules five more delayed evaluations.
                if (InitialFrameRead) PerpetualDelayCounter = 10;
                else if (PerpetualPtForward) {
                    PerpetualIdleCounter = 5;
                    DoPerpetual(PerpetualPtBackward);
                }
                // Sent once per drain when at least one Alarm point changed.
                if (DoDelayGend) ElmeVo.Share.SendCmdFile("GSAL.cmd");
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "ReadPcapThreadMsg");

            }
        }//ReadPcapThreadMsg

        /// <summary>
        /// Keeps the outside perpetual state in line with the perpetual points by sending GSPS.cmd
        /// or GSPC.cmd only when the desired command differs from LastPerpetualCmd. It waits while
        /// the opposite command file is still pending.
        /// </summary>
        private void DoPerpetual(bool setPerpetual = false) {
            if (setPerpetual) {
                // The direct path, used when a point just left 'N', sends GSPS.cmd at once and
                // schedules a full evaluation four ticks later.
                if (LastPerpetualCmd != 1) {
                    // If a GSPC.cmd is still waiting, nothing is sent now; IsPerpetualCmdExist
                    // schedules a retry.
                    if (IsPerpetualCmdExist("GSPC.cmd")) return;
                    ElmeVo.Share.SendCmdFile("GSPS.cmd");
                    LastPerpetualCmd = 1;
                    PerpetualDelayCounter = 4;
                }
            }
            else {
                bool toNormal = false;
                // Any registered perpetual point whose letter is not 'N' makes toNormal true and
                // selects GSPS.cmd. With no perpetual points registered, GSPC.cmd is chosen.
                for (int i = 0; i < N_PerpetualPoints; i++) {
                    if (PerpetualPoints[i] != 'N') { toNormal = true; break; }
                }
                if (toNormal) {
                    if (LastPerpetualCmd != 1) {
                        if (IsPerpetualCmdExist("GSPC.cmd")) return;
                        ElmeVo.Share.SendCmdFile("GSPS.cmd");
                        LastPerpetualCmd = 1;
                    }
                }
                else {
                    // GSPC.cmd is sent only if a pending GSPS.cmd does not exist, and only once
                    // until the state changes.
                    if (LastPerpetualCmd != 0) {
                        if (IsPerpetualCmdExist("GSPS.cmd")) return;
                        ElmeVo.Share.SendCmdFile("GSPC.cmd");
                        LastPerpetualCmd = 0;
                    }
                }
                
                // Each delayed evaluation uses up one idle count and schedules the next. Starting
                // from 5 set by the drain, the call made there and five delayed ones run, about
                // ten ticks apart.
                if (PerpetualIdleCounter > 0) {
                    PerpetualIdleCounter--;
                    PerpetualDelayCounter = 10;
                }
            }
        }//DoPerpetual

        /// <summary>
        /// Returns true when the given command file is still pending according to
        /// ElmeVo.Share.CmdExists. It then records that command as the last one sent and schedules
        /// a new evaluation in about two ticks with five more after it, so the caller returns
        /// without sending.
        /// </summary>
        private bool IsPerpetualCmdExist(string cmd) {
            if (ElmeVo.Share.CmdExists(cmd)) {
                if (cmd == "GSPS.cmd") LastPerpetualCmd = 1;
                else LastPerpetualCmd = 0;
                PerpetualDelayCounter = 2;
                PerpetualIdleCounter = 5;
                return true;
            }
            return false;
        }//IsPerpetualCmdExist

        /// <summary>
        /// Exits the whole application instead of closing only this form.
        /// </summary>
        private void toolStripMenuItem_Close_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }//toolStripMenuItem_Close_Click

        /// <summary>
        /// Handles at most one fault record per call, the oldest R##F*.cfg in GdrvDir. Its dat and
        /// cfg are moved to backup, a copy named with 'G' is written back with one extra digital
        /// channel per qualifying GOOSE point, and the backups are deleted. Any failure leaves the
        /// work for a later call or logs it.
        /// </summary>
        private void ProcessFault()
        {
            string[] cfgNames;
            string firstCfgPath;
            TimeSpan ts;
            try
            {
                cfgNames = Directory.GetFiles(ElmeVo.Share.GdrvDir, FaultFileNameFormat);
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "", false, "ProcessFault");
                return;
            }
            if (cfgNames.Length == 0) return;
            // The oldest file by creation time goes first, so records are handled in the order
            // they were created.
            firstCfgPath = (from f in cfgNames orderby new FileInfo(f).CreationTime select f).First();
            ts = DateTime.Now - File.GetCreationTime(firstCfgPath);
            // A cfg younger than 2 s is left alone so its writer can finish the pair.
            if (ts.TotalSeconds < 2) return;
            try
            {
                string fFileName = Path.GetFileNameWithoutExtension(firstCfgPath);
                string fDatPath = Path.Combine(ElmeVo.Share.GdrvDir, fFileName + ".dat");
                string fDatBackupPath = Path.Combine(ElmeVo.Share.GdrvBackupDir, fFileName + ".dat");

                bool bakDatSuccess = false;
                try
                {
                    // The dat file is moved before the cfg file. While its move fails, the same
                    // record is retried on each pass and is given up only after 30 further
                    // failures; it is then moved out without GOOSE channels being added.
                    // A dat file already in backup from an earlier pass, whose cfg move failed,
                    // counts as moved.
                    if (File.Exists(fDatPath) || !File.Exists(fDatBackupPath))
                        ElmeVo.Share.MoveAndReplace(fDatPath, fDatBackupPath);
                    bakDatSuccess = true;
                }
                catch (Exception ex)
                {
                    // Both failure kinds follow the same retry count; they differ only in whether
                    // a short "not ready" line or the full exception is logged the first time.
                    if (ex is IOException)
                    {
                        if (fFileName != FailedDatFileName)
                        {
                            ElmeVo.Share.WriteLine(fFileName + ".dat is not ready yet.", false, true);
                            FailedDatFileName = fFileName;
                            NMoveDatFileFail = 0;
                            return;
                        }
                        else
                        {
                            NMoveDatFileFail++;
                            if (NMoveDatFileFail < 30) return;
                        }
                    }
                    else
                    {
                        if (fFileName != FailedDatFileName)
                        {
                            ElmeVo.Share.WriteExceptionMessage(ex, "moving " + fFileName + ".dat", false, "ProcessFault");
                            FailedDatFileName = fFileName;
                            NMoveDatFileFail = 0;
                            return;
                        }
                        else
                        {
                            NMoveDatFileFail++;
                            if (NMoveDatFileFail < 30) return;
                        }
                    }
                }
                

                // The cfg is moved even when the dat move was given up, so the record leaves
                // GdrvDir and is not picked again.
                string fCfgPath = firstCfgPath;
                string fCfgBackupPath = Path.Combine(ElmeVo.Share.GdrvBackupDir, fFileName + ".cfg");

                try
                {
                    ElmeVo.Share.MoveAndReplace(fCfgPath, fCfgBackupPath);
                }
                catch (Exception e1)
                {
                    if (e1 is IOException)
                    {
                        ElmeVo.Share.WriteLine(fFileName + ".cfg is not ready yet.", false, true);
                    }
                    else
                    {
                        ElmeVo.Share.WriteExceptionMessage(e1, "moving " + fFileName + ".cfg", false, "ProcessFault");
                }
                    return;
                }
                

                // Reached after 30 further dat failures: the counters reset and the record is
                // dropped, with its cfg left in backup.
                if (!bakDatSuccess) {
                    NMoveDatFileFail = 0;
                    FailedDatFileName = "";
                    ElmeVo.Share.WriteLine(fFileName + ".dat cannot be processed.", false, true);
                    return;
                }

                // Every 'F' in the name becomes 'G', e.g. "R03F0001" gives "R03G0001"; the result
                // is written back to GdrvDir, where it no longer matches the fault pattern.
                string gFileName = fFileName.Replace('F', 'G');
                string gDatPath = Path.Combine(ElmeVo.Share.GdrvDir, gFileName + ".dat");
                string gCfgPath = Path.Combine(ElmeVo.Share.GdrvDir, gFileName + ".cfg");

                // The backup copy is read so the original cfg path is not needed after the move.
                string[] fCfgLines = File.ReadAllLines(fCfgBackupPath);

                // The second line must have exactly three comma fields: total, analog and digital
                // counts; ExtractFirstPositiveInteger takes the first number in each, and a
                // negative result is treated as a parse failure.
                string[] ChannelStrs_1 = fCfgLines[1].Split(',');
                if (ChannelStrs_1.Length != 3) throw new Exception("Fault cfg file format error: 2nd line miss info (" + fCfgLines[1] + ").");
                int TotalChannels_1 = ElmeVo.Share.ExtractFirstPositiveInteger(ChannelStrs_1[0]);
                if (TotalChannels_1 < 0) throw new Exception("Fault cfg file format error: 2nd line invalid total channel number (" + ChannelStrs_1[0] + ")");
                int nA_1 = ElmeVo.Share.ExtractFirstPositiveInteger(ChannelStrs_1[1]);
                if (nA_1 < 0) throw new Exception("Fault cfg file format error: 2nd line invalid A number (" + ChannelStrs_1[1] + ")");
                int nD_1 = ElmeVo.Share.ExtractFirstPositiveInteger(ChannelStrs_1[2]);
                if (nD_1 < 0) throw new Exception("Fault cfg file format error: 2nd line invalid D number (" + ChannelStrs_1[2] + ")");
                int Rates = ElmeVo.Share.ExtractFirstPositiveInteger(fCfgLines[3 + TotalChannels_1]);
                if (Rates != 1) throw new Exception("Fault cfg file format error: nRates (" + fCfgLines[3 + TotalChannels_1] + ") != 1 ");

                string[] RateStrs_1 = fCfgLines[4 + TotalChannels_1].Split(',');
                if (RateStrs_1.Length < 2) throw new Exception("Fault cfg file format error: Sample Rate line miss info (" + fCfgLines[4 + TotalChannels_1] + ").");
                double fsmp = Double.Parse(RateStrs_1[0]);
                if (fsmp <= 0) throw new Exception("Fault cfg file format error: invalid sample rate (" + RateStrs_1[0] + ")");
                uint EndSample = UInt32.Parse(RateStrs_1[1]);
                if (EndSample < 0) throw new Exception("Fault cfg file format error: invalid end sample number (" + RateStrs_1[1] + ")");
                // The timestamps use day/month/year order with microseconds and the invariant
                // culture; a mismatch throws to the outer catch, leaving both files in backup.
                DateTime FirstSample = DateTime.ParseExact(fCfgLines[5 + TotalChannels_1], "dd/MM/yyyy,HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
                DateTime TriggerSample = DateTime.ParseExact(fCfgLines[6 + TotalChannels_1], "dd/MM/yyyy,HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
                if (fCfgLines[7 + TotalChannels_1] != "BINARY") throw new Exception("Fault cfg file format error: Data File Type is not BINARY (" + fCfgLines[7 + TotalChannels_1] + ")");

                int NValidCap = 0;
                int[] ValidCap = new int[TotalGoosePoints];
                ElmeVo.Share.WriteLine("Adding GOOSE Points to " + fFileName + "...", false, true);
                string SkippedNotInit = "";
                string SkippedNA = "";
                string SkippedEarly = "";
                // A point is used only when it has history, a DfrStart other than NA, and an
                // oldest entry earlier than FirstSample, so its state at every sample can be
                // looked up.
                for (int i = 0; i < TotalGoosePoints; i++) {
                    if (TimedGoosePoints[i].GoosePoints.Count <= 0) {
                        if (SkippedNotInit.Length == 0) SkippedNotInit = String.Format("G{0}", i + 1);
                        else SkippedNotInit += String.Format(", G{0}", i + 1);
                        continue;
                    }
                    if (TimedGoosePoints[i].DfrStart == PntEditFmGlobleVar.DfrStartType.NA) {
                        if (SkippedNA.Length == 0) SkippedNA = String.Format("G{0}", i + 1);
                        else SkippedNA += String.Format(",G{0}", i + 1);
                        continue;
                    }
                    // This check makes sure the history search below always finds an entry for
                    // every sample.
                    if (TimedGoosePoints[i].GoosePoints[0].DateT >= FirstSample) {
                        if (SkippedEarly.Length == 0) SkippedEarly = String.Format("G{0}", i + 1);
                        else SkippedEarly += String.Format(",G{0}", i + 1);
                        continue;
                    }
                    ValidCap[NValidCap] = i;
                    NValidCap++;
                }
                if (SkippedNotInit.Length > 0) ElmeVo.Share.WriteLine("Skip " + SkippedNotInit + ": not initialized.", false, true);
                if (SkippedNA.Length > 0) ElmeVo.Share.WriteLine("Skip " + SkippedNA + ": DFR Start = NA.", false, true);
                if (SkippedEarly.Length > 0) ElmeVo.Share.WriteLine("Skip " + SkippedEarly + ": Fault time earlier than GOOSE point buffer time.", false, true);
                // With nothing to add, the backups are moved to the G names unchanged, so a G pair
                // exists for every processed record.
                if (NValidCap <= 0) {
                    ElmeVo.Share.WriteLine("No GOOSE Point to add.", false, true);
                    try
                    {
                        File.Move(fDatBackupPath, gDatPath);
                    }
                    catch (Exception e1)
                    {
                        if (e1 is IOException)
                        {
                            ElmeVo.Share.WriteLine("Failed to move " + fFileName + ".dat back.", true, true);
                        }
                        else
                        {
                            ElmeVo.Share.WriteExceptionMessage(e1, "moving " + fFileName + ".dat:", false, "ProcessFault");
                    }
                        return;
                    }
                    try
                    {
                        File.Move(fCfgBackupPath, gCfgPath);
                    }
                    catch (Exception e1)
                    {
                        if (e1 is IOException)
                        {
                            ElmeVo.Share.WriteLine("Failed to move " + fFileName + ".cfg back.", true, true);
                        }
                        else
                        {
                            ElmeVo.Share.WriteExceptionMessage(e1, "moving " + fFileName + ".cfg", false, "ProcessFault");
                    }
                        return;
                    }
                    return;
                }


                // Channel counts grow by the number of valid points, all as digital channels.
                // Example: "10,6A,4D" with 2 valid points becomes "12,6A,6D".
                int TotalChannels = TotalChannels_1 + NValidCap;
                int nD = nD_1 + NValidCap;
                string[] fCfgLines_s = new string[fCfgLines.Length + NValidCap];
                uint fnext, tnext; // from and to next file line for recording to gcfg
                fnext = 0; tnext = 0;
                // fnext indexes the source lines and tnext the output lines; they differ by one
                // for each inserted line, and the output array is exactly NValidCap lines longer.
                fCfgLines_s[tnext] = fCfgLines[fnext];
                fnext++; tnext++;
                // The rewritten count line replaces the second line.
                fCfgLines_s[tnext] = String.Format("{0},{1}A,{2}D", TotalChannels, nA_1, nD);
                fnext++; tnext++;
                for (int i = 0; i < TotalChannels_1; i++, fnext++, tnext++)
                    fCfgLines_s[tnext] = fCfgLines[fnext];
                // New channel lines are inserted after all existing channel lines and numbered
                // after the old digital ones, e.g. 5 and 6 when there were 4 digital channels;
                // each names its point as G<n> with its tag.
                int NextDChannel_i = nD_1 + 1;
                for (int i = 0; i < NValidCap; i++, tnext++) {
                    fCfgLines_s[tnext] = String.Format("{0},G{1},?,{2},0", NextDChannel_i, ValidCap[i] + 1, TimedGoosePoints[ValidCap[i]].Description);
                    NextDChannel_i++;
                }
                // Everything after the channel lines, including the sample rate and timestamps, is
                // copied unchanged.
                for (; fnext < fCfgLines.Length; fnext++, tnext++) fCfgLines_s[tnext] = fCfgLines[fnext];

                // Digital data takes 2 bytes per 16 channels, rounded up: 4 old channels need 2
                // bytes, and 4 plus 2 new still need 2, while 16 plus 2 need 4.
                int fByesPerDigi = 2 * (int)Math.Ceiling((double)nD_1 / 16);
                int vByesPerDigi = 2 * (int)Math.Ceiling((double)nD / 16);
                // Each record starts with 8 bytes, then 2 bytes per analog channel; these are
                // copied byte for byte.
                int fbps = 8 + 2 * nA_1;
                int vbps = fbps + 2 * (int)Math.Ceiling((double)nD / 16);
                DateTime FSample = FirstSample.AddTicks((long)(EndSample * TimeSpan.TicksPerSecond / fsmp));
                // Half a sample period in ticks: at 1000 samples per second this is 5000 ticks, or
                // 0.5 ms, the tolerance for matching a change to a sample.
                long SampleTimeCache = (long)(1e7 / (fsmp * 2));
                using (FileStream fStrm = new FileStream(fDatBackupPath, FileMode.Open, FileAccess.Read))
                {
                    using (FileStream vStrm = new FileStream(gDatPath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        byte[] buffer = new byte[vByesPerDigi];
                        for (uint n = 0; n < EndSample; n++)
                        {
                            // The first byte is read on its own so that a dat file ending cleanly
                            // before EndSample records gets its own error message.
                            if (fStrm.Read(buffer, 0, 1) <= 0) throw new Exception(String.Format("Fault dat file error: Not enough sample ({0}) " +
                                                                                                "< ({1}).", n, EndSample));
                            vStrm.WriteByte(buffer[0]);

                            for (int i = 1; i < fbps; i++)
                                {
                                if (fStrm.Read(buffer, 0, 1) <= 0)
                                    throw new Exception(String.Format("Fault dat file error: sample number, " +
                                                                     "timestamp, or analog channels."));
                                vStrm.WriteByte(buffer[0]);
                            }
                            // The old digital bytes fill the start of a buffer sized for the new
                            // width; bytes beyond them keep earlier values and are then set bit by
                            // bit for the new channels.
                            if (fStrm.Read(buffer, 0, fByesPerDigi) < fByesPerDigi)
                                throw new Exception(String.Format("Fault dat file error: not enough bytes for digital " +
                                                                  "channels."));
                            // The sample time comes from FirstSample plus n divided by the rate;
                            // at 1000 samples per second, sample 250 is 0.25 s after the first.
                            DateTime cur_sample = FirstSample.AddTicks((long)(n * TimeSpan.TicksPerSecond / fsmp));
                            
                            for (int i = 0; i < NValidCap; i++)
                            {
                                int goosePt_i = ValidCap[i];

                                int cpt_j;
                                // Searching from the newest entry, the first one that happened
                                // earlier than half a period after the sample time gives the state
                                // in force at that sample.
                                for (cpt_j = TimedGoosePoints[goosePt_i].GoosePoints.Count - 1;
                                     cpt_j >= 0;
                                     cpt_j--)
                                {
                                    long DiffT = TimedGoosePoints[goosePt_i].GoosePoints[cpt_j].DateT.Ticks - cur_sample.Ticks;
                                    if (DiffT < SampleTimeCache) break;
                                }
                                // Only the normal letter decides the bit: 'N' clears it and any
                                // other letter sets it.
                                char state = TimedGoosePoints[goosePt_i].GoosePoints[cpt_j].Normal;
                                // New channel i sits after the old digital channels. With 16 old
                                // channels, i = 1 is bit 17: byte 2, bit 1 of that byte, set
                                // through the mask tables in ElmeVo.AppConst.
                                int digit_bit_i = i + nD_1;
                                int digit_bit_i_mod8 = digit_bit_i % 8;
                                int byte_i = digit_bit_i / 8;
                                if (state == 'N') buffer[byte_i] &= ElmeVo.AppConst.NotBMask[digit_bit_i_mod8];
                                else buffer[byte_i] |= ElmeVo.AppConst.BMask[digit_bit_i_mod8];
                            }
                            vStrm.Write(buffer, 0, vByesPerDigi);
                        }
                    }
                }
                // The cfg is written after the dat is complete, so a G cfg is only present with a
                // finished G dat.
                File.WriteAllLines(gCfgPath, fCfgLines_s);
                try
                {
                    // Backups are removed only after both G files exist; a failed delete leaves
                    // the backup and skips the success message.
                    File.Delete(fDatBackupPath);
                }
                catch (Exception e1)
                {
                    if (e1 is IOException)
                    {
                        ElmeVo.Share.WriteLine("Failed to delete " + fFileName + ".dat from backup.", true, true);
                    }
                    else
                    {
                        ElmeVo.Share.WriteExceptionMessage(e1, "deleting " + fFileName + ".dat from backup", false, "ProcessFault");
                }
                    return;
                }
                try
                {
                    File.Delete(fCfgBackupPath);
                }
                catch (Exception e1)
                {
                    if (e1 is IOException)
                    {
                    ElmeVo.Share.WriteLine("Failed to delete " + fFileName + ".cfg from backup.", true, true);
                }
                else
                    {
                        ElmeVo.Share.WriteExceptionMessage(e1, "deleting " + fFileName + ".cfg from backup", false, "ProcessFault");
                }
                    return;
                }
                ElmeVo.Share.WriteLine("File processed successfully.", false, true);
            }
            catch (Exception e1)
            {
                ElmeVo.Share.WriteExceptionMessage(e1, "ProcessFault", false, "ProcessFault");
            }
        }//ProcessFault

        /// <summary>
        /// Only sets the command; the timer carries out the restart at its next command check.
        /// </summary>
        private void toolStripMenuItem_Reinitialize_Click(object sender, EventArgs e)
        {
            GcmdName = ENUM_GCMD.INIT;
            
        }//toolStripMenuItem_Reinitialize_Click

        private void toolStripMenuItem_ClearCaptureLog_Click(object sender, EventArgs e)
        {
            ReceivedMsgBox.Text = "";
        }//toolStripMenuItem_ClearCaptureLog_Click

        private void toolStripMenuItem_ClearStatusLog_Click(object sender, EventArgs e)
        {
            CapMsgBox.Text = "";
        }//toolStripMenuItem_ClearStatusLog_Click

        /// <summary>
        /// Keeps the Options menu item and the context menu item in the same state. Setting the
        /// other item's Checked to the same value raises no further CheckedChanged, so the two
        /// handlers do not loop.
        /// </summary>
        private void menuCheckbox_LogFrameInfo_CheckedChanged(object sender, EventArgs e)
        {
            if (menuCheckbox_LogFrameInfo.Checked)
            {
                logFrameInfoToolStripMenuItem.Checked = true;
                ReceivedMsgBox.AppendText("Logging Frame Info." + Environment.NewLine);
            }
            else
            {
                logFrameInfoToolStripMenuItem.Checked = false;
                ReceivedMsgBox.AppendText("Not logging Frame Info." + Environment.NewLine);
            }
        }//menuCheckbox_LogFrameInfo_CheckedChanged

        /// <summary>
        /// The partner handler, which also writes the logging message through the Options item's
        /// handler.
        /// </summary>
        private void logFrameInfoToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            if (logFrameInfoToolStripMenuItem.Checked)
            {
                menuCheckbox_LogFrameInfo.Checked = true;
            }
            else
            {
                menuCheckbox_LogFrameInfo.Checked = false;
            }
        }//logFrameInfoToolStripMenuItem_CheckedChanged

        /// <summary>
        /// Both log text boxes share this context menu, so SourceControl tells which box was
        /// right-clicked; the copy and clear handlers below work the same way.
        /// </summary>
        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem &&
                menuItem.Owner is ContextMenuStrip contextMenu)
            {
                Control controlOwner = contextMenu.SourceControl;
                if (controlOwner is TextBox tb)
                {
                    tb.Focus();
                    tb.SelectAll();
                }
            }
        }//selectAllToolStripMenuItem_Click

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem &&
                menuItem.Owner is ContextMenuStrip contextMenu)
            {
                Control controlOwner = contextMenu.SourceControl;
                if (controlOwner is TextBox tb)
                {
                    tb.Copy();
                }
            }
        }//copyToolStripMenuItem_Click

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem &&
                menuItem.Owner is ContextMenuStrip contextMenu)
            {
                Control controlOwner = contextMenu.SourceControl;
                if (controlOwner is TextBox tb)
                {
                    tb.Clear();
                }
            }
        }//clearToolStripMenuItem_Click

        /// <summary>
        /// Shows the interval editor with the current value; panel1 stays visible until Save or
        /// Cancel.
        /// </summary>
        private void setCheckingIntervalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            numericUpDown1.Value = GoDevicesStatusCounter_Max;
            panel1.Visible = true;
        }

        private void button_saveStatusCounter_Max_Click(object sender, EventArgs e)
        {
            // The whole value is used; the designer limits the editor to 1 through 60, read-only,
            // so it changes by the arrows only.
            GoDevicesStatusCounter_Max = Convert.ToInt32(Math.Round(numericUpDown1.Value,0));
            panel1.Visible = false;
            // Persists the interval by rewriting the whole default device file, including the
            // current combo index and point total.
            SaveSelectedDevice();
        }

        private void button_cancelStatusCounter_Max_Click(object sender, EventArgs e)
        {
            panel1.Visible = false;
        }
        
    }//MainForm declaration
}
