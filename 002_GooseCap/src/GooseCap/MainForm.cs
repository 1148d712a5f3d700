/*
 * Captures GOOSE frames from a chosen pcap device, records changes of configured points into a
 * store file, sends external command files when those changes call for it, and merges the recorded
 * point states into fault records as extra digital channels. The capture thread runs
 * CapDevicePacketArrival. It matches each frame to a configured device, turns changed Boolean or
 * Bitstring points into state letters and queues them in the static ring buffer CapMainFIFO; it
 * only advances MsgFIFOWrite_i. The 500 ms UI timer calls DoGooseRun, whose ReadPcapThreadMsg only
 * advances MsgFIFORead_i, writes entries to the store file, keeps a time history per point in
 * TimedGoosePoints and sends TRus, GSAL, GSPS or GSPC command files; every second tick also
 * refreshes the device grid and runs ProcessFault. The same timer polls *.gcmd files for close,
 * reinitialize and show requests. Starting a capture must build the frame and per-point buffers
 * and open the store file before StartCapture lets frames arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using SolmeTo.Shared;
using SharpPcap;
using SharpPcap.LibPcap;
using QuaneBex;
using static ElmeVo.ListExtensions;
using AppConst = ElmeVo.AppConst;
using System.Threading;
using System.Drawing;


namespace GooseCap
{
    public partial class MainForm : Form
    {
        #region VARIABLE_H

        /// <summary>
        /// One reusable slot of the ring that carries entries from the capture thread to the timer.
        /// Type is 's' for a later change, 'i' or 'I' for an entry from a device's first frame, and
        /// 'm' for an exception message. Msg holds the point name for 'i'/'I' and the text for 'm',
        /// and the reader resets it to an empty string once the slot is read.
        /// </summary>
        public class Cap_MainForm_FIFO
        {
            public char Type;
            public string Msg;
            public DateTime DateT;
            /// <summary>
            /// GooseNumber is 1-based: the reader indexes TimedGoosePoints with GooseNumber - 1 and
            /// treats anything below 1 as an error.
            /// </summary>
            public int GooseNumber;
            /// <summary>
            /// State holds a letter chosen by the mapping in CapDevicePacketArrival; Normal is 'N'
            /// or 'A' from the same mapping, and 'N' is the only value the rest of the code treats
            /// as normal.
            /// </summary>
            public char State;
            public char Normal;

            public Cap_MainForm_FIFO()
            {
            }
        }

        /// <summary>
        /// Time history of one captured point plus the two rules parsed from its description tag.
        /// ReadPcapThreadMsg sets Description, DfrStart and SerRun from the point's first-frame
        /// entry and appends every entry. ProcessFault reads the history to decide which points
        /// join a fault record and what state each had at every sample.
        /// </summary>
        public class CTimedGoosePoints
        {
            public List<CGoosePoint> GoosePoints;
            public string Description;
            public PntEditFmGlobleVar.DfrStartType DfrStart;
            public PntEditFmGlobleVar.SerRunType SerRun;

            public CTimedGoosePoints()
            {
                GoosePoints = new List<CGoosePoint>(4);
                Description = "";
                // These NA defaults stay until a first-frame entry sets them; ProcessFault skips
                // points whose DfrStart is still NA.
                DfrStart = PntEditFmGlobleVar.DfrStartType.NA;
                SerRun = PntEditFmGlobleVar.SerRunType.NA;
            }

            /// <summary>
            /// Appends, then moves the new point backwards while it is earlier than its neighbour:
            /// one insertion-sort step, so the list stays in ascending time order if it was sorted
            /// before. Example: times 1, 3, 5 plus 4 give 1, 3, 5, 4; one swap gives 1, 3, 4, 5,
            /// and the loop stops at 3. Equal times are not swapped, so they keep arrival order.
            /// </summary>
            public void Add(DateTime dt, char stat, char norm)
            {
                GoosePoints.Add(new CGoosePoint(dt, stat, norm));
                for (int i = GoosePoints.Count - 1; i > 0; i--)
                {
                    if (GoosePoints[i].DateT < GoosePoints[i - 1].DateT) GoosePoints.Swap(i, i - 1);
                    else break;
                }
                ClearObsoleteGoosePoints();
            }

            /// <summary>
            /// Drops old history but keeps one entry older than the window, so the state at the
            /// window's start stays known. Scanning from Count - 3 down to 1, it takes the newest
            /// entry that lies more than AppConst.T_10min before the last one and removes every
            /// entry before it. Example: for t0..t4 where t4 - t2 is within the window but t4 - t1
            /// is not, only t0 goes. The two newest entries are never examined, so a list of three
            /// or more never drops below three.
            /// </summary>
            private void ClearObsoleteGoosePoints()
            {
                if (GoosePoints.Count <= 2) return;
                var last = GoosePoints.Last();
                for (int i = GoosePoints.Count - 3; i > 0; i--)
                {
                    if (last.DateT - GoosePoints[i].DateT > AppConst.T_10min)
                    {
                        // Removing from i - 1 downwards keeps the indices still to be removed
                        // valid.
                        for (int j = i - 1; j >= 0; j--)
                        {
                            GoosePoints.RemoveAt(j);
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// One recorded change: the frame timestamp, the state letter and the normal flag.
            /// </summary>
            public class CGoosePoint
            {
                public DateTime DateT;
                public char Status;
                public char Normal;

                public CGoosePoint(DateTime dt, char stat, char norm)
                {
                    DateT = dt;
                    Status = stat;
                    Normal = norm;
                }
            }
        }


        /// <summary>
        /// Base name of the trace log; a successful init appends the two-digit recorder number.
        /// </summary>
        const string GTRACE_NAME = "GTrace";

        /// <summary>
        /// Cleared by the FormClosed handler hooked in Instance, so the next access builds a new
        /// form.
        /// </summary>
        private static MainForm OpenMainForm = null;                                //singleton
        /// <summary>
        /// True from FlipStartStop(true) until FlipStartStop(false); it decides whether Start/Stop
        /// and closing must stop the capture.
        /// </summary>
        private static bool IsRunning = false;
        /// <summary>
        /// Set in MainFormClosing when the close was requested through Share.IsShareAskClosing, so
        /// a No answer from StopSelectedDevice does not cancel that close.
        /// </summary>
        private static bool IsClosing = false;
        /// <summary>
        /// Set only when every init step succeeds; AutoStart does nothing without it.
        /// </summary>
        private static bool LoadSuccessful = false;
        private static PntEditForm PointsForm = null;


        /// <summary>
        /// Snapshot of pcap devices; CboxDevNum maps combo entries into it.
        /// </summary>
        private SharpPcap.CaptureDeviceList CapDeviceList;
        private SharpPcap.ICaptureDevice CapDevice;
        /// <summary>
        /// Configured devices from the GOOSE point assignment record. The device index is also the
        /// index into PrevGoFrame, IsInitialFrame, GoDevicesStatus and the status grid rows.
        /// </summary>
        private GooseDevicesCollection GoDevices;
        /// <summary>
        /// Recorder number from the point editor; AssignGnames uses it to name the store, new and
        /// end files.
        /// </summary>
        private static int RecId;

        /// <summary>
        /// Matches one EtherType both untagged and inside a VLAN tag; OpenCaptureDevice applies it
        /// after Open.
        /// </summary>
        private static readonly string CapFilter = "ether proto 0x88b8 or (vlan and ether proto 0x88b8)";
        /// <summary>
        /// Ring capacity. One slot is always left unused so that equal read and write indices mean
        /// empty, which caps the queue at BUFFER_SIZE - 1 pending entries (3999).
        /// </summary>
        const int BUFFER_SIZE = 4000;
        /// <summary>
        /// Preallocated slots shared by two threads. The capture thread fills a slot and then
        /// advances MsgFIFOWrite_i; the timer reads the slot and then advances MsgFIFORead_i. Each
        /// index has a single writer, and Interlocked.Exchange publishes it only after the slot
        /// contents are in place.
        /// </summary>
        static Cap_MainForm_FIFO[] CapMainFIFO;
        /// <summary>
        /// Both indices name the last slot handled, not the next one: the next slot to fill or read
        /// is index + 1, wrapping at BUFFER_SIZE. Start, stop and init reset both to 0.
        /// </summary>
        static int   MsgFIFORead_i = 0;
        static int   MsgFIFOWrite_i = 0;
        /// <summary>
        /// Gate for DoGooseRun; FlipStartStop sets and clears it.
        /// </summary>
        static bool IsDoHeart = false;
        static int TotalGoosePoints = 0;                                              //total goose points for all goose Id

        /// <summary>
        /// Last accepted frame per device. Each point of a new frame is compared with it to find
        /// changes, and its StatusNum is the one last processed.
        /// </summary>
        static GooseFrame[] PrevGoFrame;
        /// <summary>
        /// True until a frame from the device has been queued without drops; entries from such a
        /// frame get type 'i' or 'I' and carry the point name.
        /// </summary>
        static bool[] IsInitialFrame;

        /// <summary>
        /// Indexed by GooseNumber - 1; reallocated on every start with TotalGoosePoints entries.
        /// </summary>
        static CTimedGoosePoints[] TimedGoosePoints = null;
        /// <summary>
        /// CboxDevNum[k] is the capture-list index of combo entry k + 1. Entry 0 is a placeholder,
        /// and devices without a friendly name are left out.
        /// </summary>
        static List<int> CboxDevNum = null;
        /// <summary>
        /// Saved combo index. A value of 0 (the placeholder), or a missing or unreadable file,
        /// leaves AutoStart idle.
        /// </summary>
        static int DefaultCapDeviceIndex = 0;
        /// <summary>
        /// A bare file name until CreateDataDir combines it with SetupPath.
        /// </summary>
        static string DefaultCapDeviceInfPath = "DefaultCapDevice.inf";

        /// <summary>
        /// Countdown in DoGooseRun calls, 500 ms each. Any value of -5 or less means idle, and -10
        /// is the idle value used. A positive n counts down once per call, and DoPerpetual(false)
        /// runs when it reaches 0, so 10 means about five seconds.
        /// </summary>
        static int PerpetualDelayCounter = -10;

        /// <summary>
        /// The first N_PerpetualPoints slots hold the latest normal flag of each point whose SerRun
        /// is Perpetual. PerpetualPoints_i maps a goose index to its slot and holds -1 for other
        /// points.
        /// </summary>
        static char[] PerpetualPoints = null;
        static int[] PerpetualPoints_i = null;
        /// <summary>
        /// Per-device liveness flag: the capture thread sets 1 on every matching frame, and
        /// UpdateDeviceStatus swaps it back to 0 when it reports.
        /// </summary>
        static int[] GoDevicesStatus = null;
        static int GoDevicesStatusCounter = 0;
        /// <summary>
        /// Number of UpdateDeviceStatus calls per grid refresh. Those calls come once per second,
        /// so 3 refreshes the grid every three seconds. It is loaded from and saved to the default
        /// device file and set through the interval panel (1 to 60).
        /// </summary>
        static int GoDevicesStatusCounter_Max = 3;
        /// <summary>
        /// True only after a start finishes without exception; UpdateDeviceStatus does nothing
        /// while it is false.
        /// </summary>
        static bool IsGoDeviceStarted = false;
        /// <summary>
        /// Last perpetual command sent: -1 for none since start, 1 for GSPS.cmd, 0 for GSPC.cmd.
        /// DoPerpetual sends a command only when it differs from this value.
        /// </summary>
        static int LastPerpetualCmd = -1;
        /// <summary>
        /// Number of extra DoPerpetual(false) re-evaluations scheduled after a perpetual point
        /// changes state.
        /// </summary>
        const int PERPETUAL_IDLE_COUNTER_MAX = 5;
        static int PerpetualIdleCounter = 0;
        static int N_PerpetualPoints = 0;
        /// <summary>
        /// Reset to true at the start of each ReadPcapThreadMsg call, so at most one TRus.cmd is
        /// sent per drain, for the first entry that qualifies.
        /// </summary>
        static bool DoTrusCmdFlag = true;

        /// <summary>
        /// Append stream on the store file; CheckAndSwitch may close and reopen both the stream and
        /// its writer.
        /// </summary>
        System.IO.Stream GseStream = null;
        System.IO.StreamWriter GseWriter = null;
        /// <summary>
        /// GdatPath is the store file, FNewPath the file it is renamed to when handed off, and
        /// FEndPath the marker file created after each handoff check.
        /// </summary>
        static string GdatPath;
        static string GstoreName;
        static string GnewName;
        static string GendName;
        static string FNewPath;
        static string FEndPath;
        //--------------------------------------

        static String FaultFileNameFormat = "";
        /// <summary>
        /// Count of consecutive failed moves of FailedDatFileName's dat file; after enough failures
        /// ProcessFault gives up on that dat.
        /// </summary>
        private int NMoveDatFileFail = 0;
        private string FailedDatFileName = "";
        //--------------------------------------

        //<DO RECORD COMMAND>
        static readonly string[] GCMD = { "CLOS", "INIT", "SHOW" };

        /// <summary>
        /// Only CLOS and INIT change control flow in the timer; SHOW is handled inside DoRecCmd and
        /// never stored.
        /// </summary>
        enum ENUM_GCMD
        {
            NONE = -1,      //未收到指令
            CLOS = 0,       //对应GCMD[0]
            INIT = 1,       //对应GCMD[1]
            SHOW = 2,       //对应GCMD[2]
        }
        /// <summary>
        /// Pending command. CLOS makes StopSelectedDevice skip its dialog and stops DoGooseRun.
        /// INIT also skips the dialog and makes the timer restart. The timer resets INIT to NONE
        /// after reinitializing, while nothing resets CLOS.
        /// </summary>
        static ENUM_GCMD GcmdName = ENUM_GCMD.NONE;

        /// <summary>
        /// Command files are polled when this exceeds DO_REC_CMD_COUNTER_MAX. Starting from 0, the
        /// first poll comes on the fourth tick. After a poll the counter is reset and then
        /// incremented in the same tick, so later polls come every third tick, about every 1.5 s.
        /// </summary>
        static int DoRecCmdCounter = 0;
        const int DO_REC_CMD_COUNTER_MAX = 2;
        //<DO RECORD COMMAND END>
        #endregion

        #region FUNCTION_H

        public static MainForm Instance
        {
            // Creates the form on first use and hooks FormClosed to clear the reference.
            get
            {
                if (OpenMainForm == null)
                {
                    OpenMainForm = new MainForm();
                    OpenMainForm.FormClosed += delegate { OpenMainForm = null; };
                }
                return OpenMainForm;
            }
        }

        /// <summary>
        /// Private, so the form is obtained only through Instance. The FIFO slots are created once
        /// here, so the capture thread only overwrites fields and never allocates; starts reset the
        /// indices but reuse these slots.
        /// </summary>
        private MainForm()
        {
            InitializeComponent();
            CapMsgBox.ContextMenu = ReceivedMsgBox.ContextMenu = null;      // Mono's own text box menu hides contextMenuStrip_MainForm
            CapMainFIFO = new Cap_MainForm_FIFO[BUFFER_SIZE];
            for (int i = 0; i < CapMainFIFO.Length; i++)
                CapMainFIFO[i] = new Cap_MainForm_FIFO();
            IsDoHeart = false;
        }

        /// <summary>
        /// Points Share at folders under the application folder and starts a trace there, then runs
        /// InitializeMainForm and starts the timer. InitializeMainForm may override the folders
        /// from Recorder.inf. The counters reset here are not reset again when INIT reinitializes.
        /// </summary>
        private void MainFormLoad(object sender, EventArgs e)
        {
            try
            {
                Share.SelfAppName = "GooseCap";
                Share.BINDir = Application.StartupPath;
                Share.LogTextBox = Instance.CapMsgBox;
                Share.DataPath = Path.Combine(Share.BINDir, "Data");
                Share.SetupPath = Path.Combine(Share.BINDir, "Setup");
                Share.SelfAppName = "GooseCap";
                Share.Trace = new CTrace(Share.BINDir, GTRACE_NAME, 50, 15, 90, "wri");
            }
            catch (Exception)
            {
                IsRunning = false;
                this.Close();
            }

            DoRecCmdCounter = 0;
            TotalGoosePoints = 0;
            // Default used unless LoadDefaultCapDevice reads a third line from the default device
            // file.
            GoDevicesStatusCounter_Max = 3;

            panel1.Visible = false;

            InitializeMainForm();

            timer_500ms.Enabled = true;
        }

        /// <summary>
        /// Only a running capture needs handling. A close requested through Share.IsShareAskClosing
        /// becomes CLOS, so StopSelectedDevice stops without asking. Otherwise the user is asked,
        /// and answering No cancels the close. Exceptions are swallowed, so they never block
        /// closing.
        /// </summary>
        private void MainFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (IsRunning)
                {
                    if (Share.IsShareAskClosing)
                    {
                        GcmdName = ENUM_GCMD.CLOS;
                        IsClosing = true;
                    }

                    if (StopSelectedDevice() == DialogResult.No) if (!IsClosing) e.Cancel = true;
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Runs at load and on INIT. The timer is off meanwhile so ticks do not drain the FIFO or
        /// process faults against half-built state, and the finally block turns it back on even
        /// after an exception. The &amp;&amp; chain stops at the first step that returns false;
        /// then LoadSuccessful stays false, nothing auto-starts and the else branch logs an init
        /// error. CreateDataDir throws instead of returning false, and the catch logs that.
        /// </summary>
        private void InitializeMainForm()
        {
            timer_500ms.Enabled = false;

            MsgFIFORead_i = 0;
            MsgFIFOWrite_i = 0;
            PerpetualDelayCounter = -10;
            PerpetualIdleCounter = 0;
            LoadSuccessful = false;
            try
            {
                // If the item was checked, unchecking raises CheckedChanged, which also unchecks
                // the context-menu copy and logs a line.
                menuCheckbox_LogFrameInfo.Checked = false;
                if (CreateDataDir() && ListDevices() && LoadGpar() && AssignGnames())         
                {
                    // The trace is recreated in SetupPath with the two-digit RecID appended, e.g.
                    // RecID 7 gives GTrace07; the else branch uses the bare name.
                    Share.Trace = new CTrace(Share.SetupPath, $"{GTRACE_NAME}{Share.RecID:D2}", 50, 15, 90, "wri");
                    Share.WriteLine(Share.SelfAppName + " V3.4.8", false, true);

                    LoadSuccessful = true;
                    AutoStart();
                }
                else
                {
                    Share.Trace = new CTrace(Share.SetupPath, GTRACE_NAME, 50, 15, 90, "wri");
                    Share.WriteLine("V3.4.8 Init Error.", true, true);
                }
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex, "", false);
            }
            finally
            {
                timer_500ms.Enabled = true;
            }
        }


        /// <summary>
        /// Opens the shared point editor window; LoadGpar uses the same PntEditForm instance.
        /// </summary>
        private void EditGoPntsClick(object sender, EventArgs e)
        {
            try
            {
                PointsForm = PntEditForm.Instance;
                PointsForm.Show();
                PointsForm.BringToFront();
                Share.WriteLine("Editing GOOSE point assignment record...", false, false);
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex, "", false);
            }
        }   

        /// <summary>
        /// A saved index of 0 is the placeholder and is not started. Setting SelectedIndex raises
        /// SelectedDeviceChanged, which enables the Start button before capture starts. An index
        /// past the end of the list throws, and InitializeMainForm's catch logs it.
        /// </summary>
        private void AutoStart()
        {
            if (LoadSuccessful)
            {
                if(LoadDefaultCapDevice() && DefaultCapDeviceIndex > 0)
                {
                    DevListCBox.SelectedIndex = DefaultCapDeviceIndex;
                    StartSelectedDevice();
                }                
            }
        }

        /// <summary>
        /// Reads Recorder.inf from the program folder as key=value lines: DataPath, SetupPath and
        /// RecID override the defaults set at load, and other keys are ignored. Only the text
        /// between the first and second '=' is used as a value, and a bad RecID makes int.Parse
        /// throw. The method then derives the data folders and file patterns and creates the
        /// folders; existing folders are left as they are. It returns true or throws, never false.
        /// </summary>
        private bool CreateDataDir()
        {
            //读取同一级文件夹下的recorder.inf文件获取信息
            string recinfPath = Path.Combine(Share.BINDir, "Recorder.inf");
            if (File.Exists(recinfPath))
            {
                using (StreamReader tr = new StreamReader(Share.OpenFileWithRetry(recinfPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string inf_data;
                    while ((inf_data = tr.ReadLine()) != null)
                    {
                        var splitdata = inf_data.Split('=');
                        if (splitdata[0] == "DataPath")
                            Share.DataPath = splitdata[1];
                        else if (splitdata[0] == "SetupPath")
                            Share.SetupPath = splitdata[1];
                        else if (splitdata[0] == "RecID")
                            Share.RecID = int.Parse(splitdata[1]);
                    }
                }
            }
            else
            {
                throw new Exception("INF file not found.");
            }
            
            Share.GdrvDir = Path.Combine(Share.DataPath, "DrvData");
            Share.GdatDir = Path.Combine(Share.GdrvDir, "SerData");
            Share.GdrvBackupDir = Path.Combine(Share.GdrvDir, "Backup_G");
            // Example: RecID 3 gives R03, and fault configs are then found with the pattern
            // R03F*.cfg.
            Share.RecorderName = "R" + Share.RecID.ToString("D2");
            FaultFileNameFormat = Share.RecorderName + "F*.cfg";
            DefaultCapDeviceInfPath = Path.Combine(Share.SetupPath, DefaultCapDeviceInfPath);

            Directory.CreateDirectory(Share.DataPath);
            Directory.CreateDirectory(Share.SetupPath);
            Directory.CreateDirectory(Share.GdrvDir);
            Directory.CreateDirectory(Share.GdrvBackupDir);
            Directory.CreateDirectory(Share.GdatDir);
            
            Share.WriteLine("Init directories successful.", false, true);
            return true;
        }

        /// <summary>
        /// Reads the three-line file written by SaveSelectedDevice: combo index, total point count
        /// (skipped here) and status counter max. Returns false when the file is missing or its
        /// first line is not an integer. The third line is optional, and a bad value keeps the
        /// current max.
        /// </summary>
        private bool LoadDefaultCapDevice()
        {
            if (File.Exists(DefaultCapDeviceInfPath))
            {
                using (StreamReader sr = new StreamReader(Share.OpenFileWithRetry(DefaultCapDeviceInfPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    if (int.TryParse(sr.ReadLine(), out DefaultCapDeviceIndex))
                    {
                        sr.ReadLine();
                        if (int.TryParse(sr.ReadLine(), out int iout)) GoDevicesStatusCounter_Max = iout;
                        return true;
                    }
                    else
                        return false;
                }                
            }
            else
                return false;
        }

        /// <summary>
        /// Succeeds only when the point editor reports a GPAR file; the device list and the
        /// recorder number both come from it.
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
                Share.WriteLine("GOOSE point assignment record does not exist." + Environment.NewLine +
                    "Please edit the GOOSE points or use 618Translator to create a new GOOSE point assignment record.", false, false);
                Share.Trace.Add("No GPAR.", true);
                return false;
            }
        }

        /// <summary>
        /// Example: RecId 5 gives R05Store.gser as the store file, R05New.gser as the handoff file
        /// and R05New.gend as its marker, all in GdatDir. Always returns true.
        /// </summary>
        private bool AssignGnames()
        {
            GstoreName = $"R{RecId:d2}Store.gser";
            GnewName = $"R{RecId:d2}New.gser";
            GendName = $"R{RecId:d2}New.gend";
            FNewPath = Path.Combine(Share.GdatDir, GnewName);
            FEndPath = Path.Combine(Share.GdatDir, GendName);
            Share.WriteLine($"Recorder number R{RecId:d2} assigned to GOOSE filenames successfully", false, false);
            Share.Trace.Add("AssignGnames Success.", false);
            return true;
        }

        /// <summary>
        /// Fills the combo with a placeholder followed by each device that has a friendly name.
        /// Example: devices A (no name), B and C give entries "Select a device", B, C and
        /// CboxDevNum 1, 2, so combo entry 2 opens capture device 2. With no devices the combo is
        /// disabled and init stops here.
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
                Share.WriteLine("No devices found." + Environment.NewLine +
                    "Please make sure you have WinPcap installed.", false, false);
                Share.Trace.Add("No devices found.", true);
                return false;
            }
            else
            {
                DevListCBox.Items.Add("Select a device");

                for (int i = 0; i < CapDeviceList.Count; i++)
                {
                    if (((LibPcapLiveDevice)CapDeviceList[i]).Interface.FriendlyName != null )
                    {
                        DevListCBox.Items.Add(((LibPcapLiveDevice)CapDeviceList[i]).Interface.FriendlyName);
                        CboxDevNum.Add(i);
                    }
                }
                DevListCBox.SelectedIndex = 0;
                Share.WriteLine("Capture devices load successful.", false, true);
                return true;
            }
        }

        /// <summary>
        /// Index 0 is the placeholder, so Start is enabled only for a real device.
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
        }

        /// <summary>
        /// Append mode keeps data already in the store file across restarts. It also puts Position
        /// at the file's end, which CheckAndSwitch uses to tell an empty file from one holding
        /// data.
        /// </summary>
        private void OpenStream()
      {
         GdatPath = Path.Combine(Share.GdatDir, GstoreName);
         this.GseStream = Share.OpenFileWithRetry(GdatPath, FileMode.Append, FileAccess.Write, FileShare.Read);
         this.GseWriter = new StreamWriter(this.GseStream);
         Share.WriteLine("GSER file stream '" + GstoreName + "' opened.", false, true);
      }

      /// <summary>
      /// Closes the underlying stream. ReadPcapThreadMsg flushes the writer after each batch it
      /// writes, and StopSelectedDevice drains the FIFO before calling this.
      /// </summary>
      private void CloseStream()
      {
         this.GseStream.Close();
         Share.WriteLine("GSER file stream closed.", false, true);
      }

      /// <summary>
      /// Hands the store file off by renaming. Nothing happens while the store file is empty or the
      /// end marker exists. Otherwise, if no handoff file is present, the store is closed, renamed
      /// to FNewPath and reopened empty; either way the end marker is then created. Nothing in this
      /// form deletes the marker, so until something else removes it, new data keeps accumulating
      /// in the store file.
      /// </summary>
      private void CheckAndSwitch()
      {
         if (this.GseStream.Position <= 0 || File.Exists(FEndPath)) return;
         if (!File.Exists(FNewPath))
         {
            this.GseStream.Close();
            Share.MoveFileWithRetry(GdatPath, FNewPath, retryCount: 1);
            this.GseStream = Share.OpenFileWithRetry(GdatPath, FileMode.Append, FileAccess.Write, FileShare.Read, 1);
            this.GseWriter = new StreamWriter(this.GseStream);
         }
         Share.OpenFileWithRetry(FEndPath, FileMode.Create, FileAccess.Write, FileShare.Read, 1).Close();
      }

      private void OpenCaptureDevice()
        {
            // The combo index minus one indexes CboxDevNum because entry 0 is the placeholder.
            CapDevice = CapDeviceList[CboxDevNum[DevListCBox.SelectedIndex - 1]];
            // Register our handler fuction to the
            // 'packet arrival' event
            CapDevice.OnPacketArrival +=
                new PacketArrivalEventHandler(CapDevicePacketArrival);
            // Open the CapDevice for capturing
            CapDevice.Open(DeviceModes.Promiscuous);

            // The filter is applied to the opened device, so it is set after Open.
            CapDevice.Filter = CapFilter;

            Share.WriteLine("Capture device '" + ((LibPcapLiveDevice)CapDevice).Interface.FriendlyName + "' opened.", false, true);
        }

        /// <summary>
        /// StopCapture comes first so no more packets arrive. Removing a new delegate for the same
        /// method detaches the handler added in OpenCaptureDevice, because delegates compare by
        /// target and method.
        /// </summary>
        private void CloseCaptureDevice()
        {
            CapDevice.StopCapture();

            CapDevice.OnPacketArrival -= new PacketArrivalEventHandler(CapDevicePacketArrival);
            CapDevice.Close();
            Share.WriteLine("Capture device closed.", false, true);
        }

        /// <summary>
        /// Starting also sets IsDoHeart, which lets DoGooseRun work. Stopping clears
        /// IsGoDeviceStarted, which halts status refreshes, and blanks the heartbeat label.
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
        }

        /// <summary>
        /// Builds per-device state for a new capture: an empty previous frame sized to the device's
        /// point count, an initial-frame flag, a cleared liveness flag and one grid row showing
        /// "--". Returns the sum of NumCapPoints, e.g. devices with 3 and 5 captured points give 8;
        /// that sum sizes every per-point array.
        /// </summary>
        private int InitializeGooseFrameBuf()
        {
            int goosepoints = 0;
            PrevGoFrame = new GooseFrame[GoDevices.Length];
            IsInitialFrame = new bool[GoDevices.Length];
            GoDevicesStatus = new int[GoDevices.Length];
            GoDevicesStatusCounter = 0;
            dataGridView_GoDeviceStatus.Rows.Clear();
            for (int i = 0; i < GoDevices.Length; i++)
            {
                PrevGoFrame[i] = new GooseFrame { Points = new GooseFramePoint[GoDevices[i].NumPoints] };

                goosepoints += GoDevices[i].NumCapPoints;
                for (int j = 0; j < GoDevices[i].NumPoints; j++)
                {
                    PrevGoFrame[i].Points[j] = new GooseFramePoint();
                }
                IsInitialFrame[i] = true;
                GoDevicesStatus[i] = 0;

                dataGridView_GoDeviceStatus.Rows.Add($"Device {i + 1}: " + GoDevices[i].DeviceName, "--");
            }
            Share.WriteLine("Frame buffer initlialized.", false, true);
            return goosepoints;
        }

        /// <summary>
        /// Order matters. The frame buffers exist before the device opens with its handler
        /// attached. Then the store file gets its header, the per-point arrays are built and a
        /// pending handoff is checked. Only then does StartCapture let frames arrive. An exception
        /// before FlipStartStop is logged and leaves the form stopped.
        /// </summary>
        private void StartSelectedDevice()
        {
            try
            {
                TotalGoosePoints = InitializeGooseFrameBuf();

                OpenCaptureDevice();

                OpenStream();
                // Header line "G," plus the captured point count, e.g. G,8, flushed at once so it
                // reaches the file before any event.
                this.GseWriter.WriteLine($"G,{TotalGoosePoints}");
                this.GseWriter.Flush();

                // Indices 0 to TotalGoosePoints - 1 correspond to GooseNumber 1 to
                // TotalGoosePoints.
                TimedGoosePoints = new CTimedGoosePoints[TotalGoosePoints];
                PerpetualPoints = new char[TotalGoosePoints];
                PerpetualPoints_i = new int[TotalGoosePoints];
                N_PerpetualPoints = 0;
                LastPerpetualCmd = -1;
                for (int i = 0; i < TotalGoosePoints; i++)
                {
                    TimedGoosePoints[i] = new CTimedGoosePoints();
                    PerpetualPoints[i] = '\0';
                    PerpetualPoints_i[i] = -1;
                }
                CheckAndSwitch();

                string cmdpath = Path.Combine(Share.BINDir, "Init.gcmd");
                // An Init.gcmd present now is removed, so the next command poll does not restart
                // the capture just started.
                Share.DeleteFileWithRetry(cmdpath);

                CapDevice.StartCapture();

                FlipStartStop(true);
                // Saving here makes this device the one AutoStart picks on the next init.
                SaveSelectedDevice();

                Share.WriteLine("Capture started on selected device '" + ((LibPcapLiveDevice)CapDevice).Interface.FriendlyName + "'.", false, true);
                IsGoDeviceStarted = true;
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc, "", false);
            }
        }

        /// <summary>
        /// Three lines read back by LoadDefaultCapDevice; FileMode.Create replaces any earlier
        /// content.
        /// </summary>
        private void SaveSelectedDevice()
        {
            using (StreamWriter sw = new StreamWriter(Share.OpenFileWithRetry(DefaultCapDeviceInfPath, FileMode.Create, FileAccess.Write, FileShare.Read)))
            {
                sw.WriteLine(DevListCBox.SelectedIndex);
                sw.WriteLine($"{TotalGoosePoints}");
                sw.WriteLine($"{GoDevicesStatusCounter_Max}");
            }
        }

        /// <summary>
        /// Returns No only when the user declines; an exception during the stop is logged and the
        /// method still returns Yes.
        /// </summary>
        private DialogResult StopSelectedDevice()
        {
            try
            {
                string msg = "This will stop the capture." + Environment.NewLine +
                        "Any GOOSE messages recieved thereafter will not be recorded.";
                string title = "Stop GOOSE capture?";
                DialogResult dialogResult;
                // A pending CLOS or INIT stops without asking; otherwise the dialog defaults to
                // No.
                if (GcmdName == ENUM_GCMD.CLOS || GcmdName == ENUM_GCMD.INIT)
                    dialogResult = DialogResult.Yes;
                else
                    dialogResult = MessageBox.Show(msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2);
                if (dialogResult == DialogResult.No)
                {
                    Share.WriteLine("Capture stop cancelled, capture continuing...", false, false);
                    return DialogResult.No;
                }

                // The device is closed before the FIFO is drained, so the capture thread adds
                // nothing after the last read. The final drain writes what was already queued
                // before the store file closes.
                CloseCaptureDevice();

                ReadPcapThreadMsg();
                CloseStream();
                MsgFIFORead_i = 0;
                MsgFIFOWrite_i = 0;
                PerpetualDelayCounter = -10;
                PerpetualIdleCounter = 0;

                FlipStartStop(false);

                Share.WriteLine("Capture stopped.", false, true);

                // Grid rows go back to "--", as after a fresh start.
                for (int i = 0; i < dataGridView_GoDeviceStatus.Rows.Count; i++) dataGridView_GoDeviceStatus[1, i].Value = "--";
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc, "", false);
            }
            return DialogResult.Yes;
        }

        private void StartStopClick(object sender, EventArgs e)
        {
            if (IsRunning) StopSelectedDevice();
            else StartSelectedDevice();
        }


        /// <summary>
        /// Runs on the capture thread for every frame passing the filter. A frame belongs to a
        /// device only when control block reference, data set, ID and point count all match; each
        /// matching device is handled, and frames matching none are ignored. The frame is processed
        /// only when its StatusNum differs from the last processed one or is 0. A repeat with the
        /// same nonzero StatusNum only marks the device alive.
        /// </summary>
        private void CapDevicePacketArrival(Object sender, PacketCapture packet)
        {
            try
            {
                // A parse failure lands in the catch below and is queued as an 'm' message.
                GooseFrame currFrame = GooseFrame.Parse(packet.GetPacket().Data);
                char goDataType = '.';
                char goBitstring = '-';
                char goNormal = '-';

                //依次匹配每个设备
                for (int deviceId = 0; deviceId < GoDevices.Length; deviceId++)
                {
                    if (GoDevices[deviceId].CbRef == currFrame.GooseCbRef && GoDevices[deviceId].DatSet == currFrame.DataSet
                        && GoDevices[deviceId].GoId == currFrame.GooseId && GoDevices[deviceId].NumPoints == currFrame.NumPoints)
                    {
                        if (PrevGoFrame[deviceId].StatusNum != currFrame.StatusNum || currFrame.StatusNum == 0)
                        {
                            bool ddd = false;
                            // goosePointCounter counts only points marked IsCapture, so capture
                            // numbering skips points that are not captured.
                            for (int i = 0, goosePointCounter = 0; i < GoDevices[deviceId].NumPoints; i++)
                            {
                                bool pointDropped = false;
                                if (GoDevices[deviceId].Points[i].IsCapture)
                                {
                                    if (!GooseFramePoint.Equals(PrevGoFrame[deviceId].Points[i], currFrame.Points[i]))  //若写入的数据与上一帧不同则
                                    {
                                        // Only Boolean and Bitstring points produce entries; a
                                        // changed point of another type just updates PrevGoFrame.
                                        if ( (currFrame.Points[i].Type == GooseFramePointType.Boolean) || (currFrame.Points[i].Type == GooseFramePointType.Bitstring) )
                                        {
                                            // Normal-open points map Boolean true to 'a'/'A' and
                                            // false to 'O'/'N'. Bitstring 0 gives 'I'/'A', 1 gives
                                            // 'O'/'N', 2 gives 'a'/'A', and anything else gives
                                            // 'B'/'A'.
                                            if (GoDevices[deviceId].Points[i].IsNormalOpen)
                                            {
                                                if (currFrame.Points[i].Type == GooseFramePointType.Boolean)
                                                {
                                                    if (currFrame.Points[i].Boolean)
                                                    {
                                                        goBitstring = 'a';
                                                        goNormal = 'A';
                                                    }
                                                    else
                                                    {
                                                        goBitstring = 'O';
                                                        goNormal = 'N';
                                                    }
                                                }
                                                else
                                                {
                                                    switch (currFrame.Points[i].Bitstring)
                                                    {
                                                        case 0:
                                                            goBitstring = 'I';
                                                            goNormal = 'A';
                                                            break;
                                                        case 1:
                                                            goBitstring = 'O';
                                                            goNormal = 'N';
                                                            break;
                                                        case 2:
                                                            goBitstring = 'a';
                                                            goNormal = 'A';
                                                            break;
                                                        default:
                                                            goBitstring = 'B';
                                                            goNormal = 'A';
                                                            break;
                                                    }
                                                }
                                            }
                                            else                                            //reverse polarity
                                            {
                                                // Reverse-polarity points map Boolean true to
                                                // 'X'/'N' and false to 'A'/'A'. Bitstring 0 gives
                                                // 'I'/'A', 1 gives 'A'/'A', 2 gives 'X'/'N', and
                                                // anything else gives 'B'/'A'. In both tables only
                                                // one value yields 'N'.
                                                if (currFrame.Points[i].Type == GooseFramePointType.Boolean)
                                                {
                                                    if (currFrame.Points[i].Boolean)
                                                    {
                                                        goBitstring = 'X';
                                                        goNormal = 'N';
                                                    }
                                                    else                                    //normal state is close
                                                    {
                                                        goBitstring = 'A';
                                                        goNormal = 'A';
                                                    }
                                                }
                                                else
                                                {
                                                    switch (currFrame.Points[i].Bitstring)
                                                    {
                                                        case 0:
                                                            goBitstring = 'I';          //000 intermediate
                                                            goNormal = 'A';
                                                            break;
                                                        case 1:
                                                            goBitstring = 'A';
                                                            goNormal = 'A';
                                                            break;
                                                        case 2:
                                                            goBitstring = 'X';
                                                            goNormal = 'N';
                                                            break;
                                                        default://011 100
                                                            goBitstring = 'B';
                                                            goNormal = 'A';
                                                            break;
                                                    }
                                                }
                                            }

                                            // Example: in a device with StartCapPoints 4, a change
                                            // on its third captured point gives 2 + 4 = 6, which
                                            // the reader stores at TimedGoosePoints[5].
                                            int gooseNumber = goosePointCounter + GoDevices[deviceId].StartCapPoints;         //StartCapPoints是该装置在gpar中的第一个测点编号 当前测点编号=变位测点编号+启始测点编号
                                            // Ring push: the slot after the write index is the
                                            // candidate, and if it equals the read index the ring
                                            // is full. Example: with the write index at 3999 the
                                            // candidate wraps to 0, and if the reader is still at
                                            // 0 the entry is dropped.
                                            int last_i_ = MsgFIFOWrite_i; int next_i_ = last_i_ + 1;
                                            if (next_i_ >= BUFFER_SIZE) next_i_ -= BUFFER_SIZE;
                                            if (next_i_ != MsgFIFORead_i)
                                            {
                                                // The type records whether first frames are to be
                                                // recorded. ReadPcapThreadMsg writes both 'i' and
                                                // 'I' entries to the store file, with the letter as
                                                // the line's first field.
                                                if (IsInitialFrame[deviceId] && !menuCheckbox_RecordInitialFrame.Checked)
                                                {
                                                    goDataType = 'i';// Initial frame that isn't included in the GSER file
                                                }
                                                else if (IsInitialFrame[deviceId] && menuCheckbox_RecordInitialFrame.Checked)
                                                {
                                                    goDataType = 'I';// Initial frame
                                                }
                                                else goDataType = 's';

                                                CapMainFIFO[next_i_].Type = goDataType;
                                                // Only first-frame entries carry the name, which the
                                                // reader parses into the point's description and
                                                // rules. Other entries leave Msg as the empty string
                                                // the reader left there.
                                                if (IsInitialFrame[deviceId])
                                                    CapMainFIFO[next_i_].Msg = (GoDevices[deviceId].Points[i].Name ?? "");

                                                CapMainFIFO[next_i_].DateT = currFrame.Timestamp;
                                                CapMainFIFO[next_i_].GooseNumber = gooseNumber;
                                                CapMainFIFO[next_i_].State = goBitstring;
                                                CapMainFIFO[next_i_].Normal = goNormal;
                                                // Publishing the index last, with a full fence,
                                                // keeps the reader from seeing a slot before its
                                                // fields are written.
                                                Interlocked.Exchange(ref MsgFIFOWrite_i, next_i_);
                                            }
                                            else
                                            {
                                                ddd = true;
                                                pointDropped = true;
                                            }
                                        }
                                    }
                                    goosePointCounter++;
                                }
                                // A point whose entry was dropped keeps its previous value, so it
                                // still differs next time and is queued again. Points queued
                                // before the drop were already updated and are not repeated.
                                if (!pointDropped)
                                    PrevGoFrame[deviceId].Points[i] = currFrame.Points[i];
                            }
                            // A dropped point keeps the previous status number, so the retransmitted frame
                            // is processed again.
                            if (!ddd)
                            {
                                IsInitialFrame[deviceId] = false;
                                PrevGoFrame[deviceId].StatusNum = currFrame.StatusNum;
                            }
                        }
                        // Set for every matching frame, including the repeats skipped above, so
                        // the grid shows a device as running while it sends anything.
                        Interlocked.Exchange(ref GoDevicesStatus[deviceId], 1);
                    }
                }
            }
            catch (Exception except)
            {
                // The exception goes through the same ring as a type 'm' entry and is logged by
                // the timer; when the ring is full the message is dropped.
                int last_i = MsgFIFOWrite_i; int next_i = last_i + 1;
                if (next_i >= BUFFER_SIZE) next_i -= BUFFER_SIZE;
                if (next_i == MsgFIFORead_i) return;
                CapMainFIFO[next_i].Type = 'm';

                CapMainFIFO[next_i].Msg = "Exception " + except.TargetSite.Name + " (" + except.GetType() +
                   "): (" + except.Message + ")." + Environment.NewLine;

                Interlocked.Exchange(ref MsgFIFOWrite_i, next_i);
            }
        }

        /// <summary>
        /// Every tick drains the FIFO, and command files are checked periodically. CLOS closes the
        /// form, whose closing handler stops the capture without a dialog. INIT stops the capture
        /// without a dialog and waits five seconds. It then reruns InitializeMainForm, which may
        /// auto-start again, and only then clears INIT.
        /// </summary>
        private void timer_500ms_Tick(object sender, EventArgs e)
        {
            try
            {
                DoGooseRun();
                if (DoRecCmdCounter > DO_REC_CMD_COUNTER_MAX)
                {
                    DoRecCmdCounter = 0;
                    DoRecCmd();
                    if (GcmdName == ENUM_GCMD.CLOS)
                    {
                        Close();
                        return;
                    }

                    if (GcmdName == ENUM_GCMD.INIT)
                    {
                        try
                        {
                            if (IsRunning) StopSelectedDevice();
                        }
                        catch (Exception ex)
                        {
                            Share.WriteExceptionMessage(ex, "", false);
                        }
                        Share.WriteLine("Restarting, please wait...", false, true);
                        // Thread.Sleep on the UI thread freezes the window for these five seconds.
                        System.Threading.Thread.Sleep(5 * 1000);
                        InitializeMainForm();
                        GcmdName = ENUM_GCMD.NONE;
                        return;
                    }
                }

                DoRecCmdCounter++;
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex, "", false);
            }
        }

        /// <summary>
        /// Acts on the names from GetRecCmd in priority order CLOS, INIT, SHOW, so a close request
        /// wins over anything else found in the same poll. SHOW restores and raises the window,
        /// toggling TopMost to bring it on top once without keeping it there. Unknown names are
        /// logged only when none of the three is present, and only the first name is logged.
        /// </summary>
        private static void DoRecCmd()
        {
            try
            {
                var fileNames = GetRecCmd();
                if (fileNames.Length == 0) return;

                if (Array.Exists(fileNames, element => element == GCMD[0]))
                {
                    Share.WriteLine($"Read comand ({GCMD[0]})", true, true);

                    GcmdName = ENUM_GCMD.CLOS;
                    return;
                }

                if (Array.Exists(fileNames, element => element == GCMD[1]))
                {
                    Share.WriteLine($"Read comand ({GCMD[1]})", true, true);

                    GcmdName = ENUM_GCMD.INIT;
                    return;
                }

                if (Array.Exists(fileNames, element => element == GCMD[2]))
                {
                    OpenMainForm.TopMost = true;
                    OpenMainForm.Visible = true;
                    OpenMainForm.WindowState = FormWindowState.Normal;
                    OpenMainForm.BringToFront();
                    OpenMainForm.Activate();
                    OpenMainForm.TopMost = false;
                }
                else
                {
                    Share.WriteLine($"Bad comand ({fileNames[0]})", true, true);
                    return;
                }
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex, "", false);
            }
        }

        static string[] GetRecCmd()             //returns the names of all *.gcmd files and deletes them
        {
            string[] filePaths;
            try
            {
                filePaths = Directory.GetFiles(Share.BINDir, "*.gcmd");
            }
            catch(Exception ex)    //directory not found or unable to access
            {
                Share.WriteExceptionMessage(ex, "", false);
                return new string[0];
            }

            // Deletion failures are logged, but the names are still returned. A command is then
            // acted on even though its file remains, and it is read again on the next poll.
            try
            {
                foreach (var filePath in filePaths)
                {
                    Share.DeleteFileWithRetry(filePath);
                }
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex, "", false);
            }

            // Extension removed and uppercased, e.g. Init.gcmd becomes INIT, which matches
            // GCMD[1].
            return filePaths.Select(filePath => Path.GetFileNameWithoutExtension(filePath).ToUpper()).ToArray();
        }

        /// <summary>
        /// Skipped when not running or when a close is pending. The heartbeat label alternates
        /// between "" and "*" each tick. Status refresh and fault processing run only on ticks that
        /// set "*", which is once per second.
        /// </summary>
        private void DoGooseRun()
        {
            if (!IsDoHeart || GcmdName == ENUM_GCMD.CLOS) return;

            ReadPcapThreadMsg();

            // Values of -5 and below mean idle. Positive values count down, and reaching 0 runs
            // the delayed perpetual evaluation and returns the counter to idle.
            if (PerpetualDelayCounter > -5)
            {
                if (PerpetualDelayCounter > 0) PerpetualDelayCounter--;
                else
                {
                    PerpetualDelayCounter = -10;
                    DoPerpetual(false);
                }
            }

            if (toolStripStatusLabel_Heart.Text  != "")
            {
                toolStripStatusLabel_Heart.Text = "";
            }
            else
            {
                toolStripStatusLabel_Heart.Text = "*";

                UpdateDeviceStatus();
                ProcessFault();
            }
        }

        /// <summary>
        /// Refreshes all rows together once every GoDevicesStatusCounter_Max calls; a device shows
        /// Running if any matching frame arrived since the last refresh. Interlocked.Exchange reads
        /// and clears in one step, so a frame arriving between read and reset is not lost. Rows
        /// match devices by index because InitializeGooseFrameBuf adds them in device order.
        /// Example: Max 1 refreshes on every call, Max 3 on every third call.
        /// </summary>
        private void UpdateDeviceStatus()
        {
            if (IsGoDeviceStarted)
            {
                if (GoDevicesStatusCounter >= GoDevicesStatusCounter_Max - 1)
                {
                    GoDevicesStatusCounter = 0;
                    for (int i = 0; i < GoDevices.Length; i++)
                    {
                        int st = Interlocked.Exchange(ref GoDevicesStatus[i], 0);
                        if (st == 0)
                            dataGridView_GoDeviceStatus[1, i].Value = "Stopped";
                        else
                            dataGridView_GoDeviceStatus[1, i].Value = "Running";
                    }
                }
                else
                {
                    GoDevicesStatusCounter++;
                }
            }            
        }

        /// <summary>
        /// Drains the FIFO on the UI thread. Each entry is written to the store file, added to its
        /// point's history and checked for DFR and SerRun triggers. The indices are reread on every
        /// pass, so entries added during the drain are picked up, up to BUFFER_SIZE per call. Any
        /// consistency error stops the loop without consuming the bad entry, flushes what was
        /// written and closes the form.
        /// </summary>
        private void ReadPcapThreadMsg()
        {
            DoTrusCmdFlag = true;
            try
            {
                int read_i = MsgFIFORead_i;
                int write_i = MsgFIFOWrite_i;
                if (read_i == write_i) return;

                int goose_i;

                int errorCount = 0;         //set error exit flag
                int next_i = 0;

                bool has_set_perpetual = false;
                bool has_set_serrun_alarm = false;
                bool has_chang_state = false;
                bool is_to_write = false;
                bool is_first_line = false;

                for (int i = 0; i < BUFFER_SIZE; i++)
                {
                    read_i = MsgFIFORead_i;
                    write_i = MsgFIFOWrite_i;
                    if (read_i == write_i)
                    {
                        break;
                    }

                    next_i = read_i + 1;
                    if (next_i >= BUFFER_SIZE) next_i -= BUFFER_SIZE;

                    if (CapMainFIFO[next_i].Type == 's')
                    {
                        string tick = "";
                        // A GooseNumber below 1 cannot index TimedGoosePoints and counts as error
                        // 1.
                        goose_i = CapMainFIFO[next_i].GooseNumber - 1;
                        if (goose_i >= 0)
                        {
                            // A change entry needs the description set by that point's first-frame
                            // entry; without it the drain stops with error 2.
                            if (string.IsNullOrEmpty(TimedGoosePoints[goose_i].Description))
                            {
                                Share.WriteLine($"Error: Goose description is empty.", true, true);
                                errorCount = 2;
                                break;
                            }
                            TimedGoosePoints[goose_i].Add(CapMainFIFO[next_i].DateT,
                                    CapMainFIFO[next_i].State, CapMainFIFO[next_i].Normal);
                            // Line layout: time as yyyyMMddHHmmss.ffffff, G plus the goose number,
                            // state letter, normal flag, a dash and the quoted description, all
                            // prefixed with the type letter, e.g.
                            // s,<time>,G6,O,N,-,"<description>". The same text without the type is
                            // the content sent in TRus.cmd.
                            tick = CapMainFIFO[next_i].DateT.ToString("yyyyMMddHHmmss.ffffff") + "," +
                                $"G{CapMainFIFO[next_i].GooseNumber},{CapMainFIFO[next_i].State},{CapMainFIFO[next_i].Normal},-," +
                                 $"\"{TimedGoosePoints[goose_i].Description}\"";
                            GseWriter.WriteLine($"{CapMainFIFO[next_i].Type},{tick}");
                            is_to_write = true;

                            if (menuCheckbox_LogFrameInfo.Checked)
                                ReceivedMsgBox.AppendText($"Event recorded: {CapMainFIFO[next_i].Type},{tick}{Environment.NewLine}");
                        }
                        else
                        {
                            Share.WriteLine("Error: goose_i < 0.", true, true);
                            errorCount = 1;
                            break;
                        }
                        
                        // DFR TRIGGER:
                        if (DoTrusCmdFlag && (
                            (TimedGoosePoints[goose_i].DfrStart == PntEditFmGlobleVar.DfrStartType.Both &&
                                        (CapMainFIFO[next_i].State != 'I' && CapMainFIFO[next_i].State != 'B')) ||
                                        (TimedGoosePoints[goose_i].DfrStart == PntEditFmGlobleVar.DfrStartType.Down &&
                                        (CapMainFIFO[next_i].State == 'O' || CapMainFIFO[next_i].State == 'A')) ||
                            (TimedGoosePoints[goose_i].DfrStart == PntEditFmGlobleVar.DfrStartType.Up &&
                                        (CapMainFIFO[next_i].State == 'X' || CapMainFIFO[next_i].State == 'a'))))
                        {                            
                            // Fires when DfrStart is Both and the state is neither 'I' nor 'B',
                            // when it is Down and the state is 'O' or 'A', or when it is Up and
                            // the state is 'X' or 'a'. Only the first match in a drain sends,
                            // because DoTrusCmdFlag then stays false.
                            Share.SendCmdFile("TRus.cmd", tick);
                            DoTrusCmdFlag = false;
                        }

                        // SerRun TRIGGER:
                        if (TimedGoosePoints[goose_i].SerRun == PntEditFmGlobleVar.SerRunType.Alarm)
                        {
                            // Alarm points only set a flag; one GSAL.cmd is sent after the loop,
                            // however many alarm entries were read.
                            has_set_serrun_alarm = true;
                        }
                        else if (TimedGoosePoints[goose_i].SerRun == PntEditFmGlobleVar.SerRunType.Perpetual)
                        {
                            has_chang_state = true;
                            // The slot gets the normal flag of the newest history entry. That is
                            // this entry unless one with a later timestamp arrived earlier. Any
                            // non-'N' flag in this batch makes DoPerpetual send GSPS at once.
                            PerpetualPoints[PerpetualPoints_i[goose_i]] = TimedGoosePoints[goose_i].GoosePoints[TimedGoosePoints[goose_i].GoosePoints.Count - 1].Normal;

                            if (CapMainFIFO[next_i].Normal != 'N')
                                has_set_perpetual = true;
                        }
                    }
                    else if (CapMainFIFO[next_i].Type == 'i' || CapMainFIFO[next_i].Type == 'I')
                    {
                        goose_i = CapMainFIFO[next_i].GooseNumber - 1;
                        if (goose_i >= 0)
                        {
                            if (CapMainFIFO[next_i].Msg == null)
                            {
                                Share.WriteLine($"Error: (GooseTag + Description) == null.", true, true);
                                errorCount = 2;
                                break;
                            }

                            // The point name becomes the description. It must start with a
                            // four-character tag: '<', a DfrStart letter, a SerRun letter, '>'. A
                            // name that fails these checks stops the drain with errors 2 to 4.
                            TimedGoosePoints[goose_i].Description = CapMainFIFO[next_i].Msg;
                            if (string.IsNullOrEmpty(TimedGoosePoints[goose_i].Description) ||
                                TimedGoosePoints[goose_i].Description.Length < 4)
                            {
                                Share.WriteLine($"Error: (GooseTag + Description) is too short.", true, true);
                                errorCount = 2;
                                break;
                            }

                            /* Goose.Description中识别后续DFR与REC的自动化规则 */
                            if (TimedGoosePoints[goose_i].Description[0] != '<')
                            {
                                Share.WriteLine($"Error: Goose Tag format missing '<' at index 0.", true, true);
                                errorCount = 3;
                                break;
                            }
                            if (TimedGoosePoints[goose_i].Description[3] != '>')
                            {
                                Share.WriteLine($"Error: Goose Tag format missing '>' at index 3", true, true);
                                errorCount = 4;
                                break;
                            }

                            int tag_i;
                            // The letter at index 1 is looked up in DfrStartTypeTag. Tags past the
                            // length of DfrStartTypeStr map back onto the same enum values, so
                            // with a string table of length L, tag index L + 1 gives value 1. No
                            // match is error 5.
                            for (tag_i = 0; tag_i < PntEditFmGlobleVar.DfrStartTypeTag.Length; tag_i++)
                            {
                                if (TimedGoosePoints[goose_i].Description[1] == PntEditFmGlobleVar.DfrStartTypeTag[tag_i])
                                {
                                    if (tag_i < PntEditFmGlobleVar.DfrStartTypeStr.Length)
                                        TimedGoosePoints[goose_i].DfrStart = (PntEditFmGlobleVar.DfrStartType)tag_i;
                                    else
                                        TimedGoosePoints[goose_i].DfrStart = 
                                            (PntEditFmGlobleVar.DfrStartType)(tag_i - PntEditFmGlobleVar.DfrStartTypeStr.Length);
                                    break;
                                }
                            }
                            if (tag_i >= PntEditFmGlobleVar.DfrStartTypeTag.Length)
                            {
                                Share.WriteLine("Error: Didn't find matching DfrStartType.", true, true);
                                errorCount = 5;
                                break;
                            }

                            // The letter at index 2 is looked up in SerRunTypeTag, and its index
                            // is the SerRun value; no match is error 6.
                            for (tag_i = 0; tag_i < PntEditFmGlobleVar.SerRunTypeTag.Length; tag_i++)
                            {
                                if (TimedGoosePoints[goose_i].Description[2] == PntEditFmGlobleVar.SerRunTypeTag[tag_i])
                                {
                                    TimedGoosePoints[goose_i].SerRun = (PntEditFmGlobleVar.SerRunType)tag_i;
                                    break;
                                }
                            }
                            if (tag_i >= PntEditFmGlobleVar.SerRunTypeTag.Length)
                            {
                                Share.WriteLine("Error: Didn't find matching SerRunType.", true, true);
                                errorCount = 6;
                                break;
                            }
                            


                            string tick = CapMainFIFO[next_i].DateT.ToString("yyyyMMddHHmmss.ffffff") + "," +
                                $"G{CapMainFIFO[next_i].GooseNumber},{CapMainFIFO[next_i].State}," +
                                 $"{CapMainFIFO[next_i].Normal},-,\"{TimedGoosePoints[goose_i].Description}\"";
                            // 'i' and 'I' entries are written like change entries, with their own
                            // type letter first.
                            GseWriter.WriteLine($"{CapMainFIFO[next_i].Type},{tick}");
                            is_to_write = true;

                            // A perpetual point gets the next free slot, seeded with its first
                            // normal flag.
                            if (TimedGoosePoints[goose_i].SerRun == PntEditFmGlobleVar.SerRunType.Perpetual)
                            {
                                PerpetualPoints_i[goose_i] = N_PerpetualPoints;
                                PerpetualPoints[N_PerpetualPoints] = CapMainFIFO[next_i].Normal;
                                N_PerpetualPoints++;
                            }

                            TimedGoosePoints[goose_i].Add(CapMainFIFO[next_i].DateT, CapMainFIFO[next_i].State, CapMainFIFO[next_i].Normal);
                            // is_first_line makes the tail postpone the perpetual evaluation by
                            // ten counts instead of acting on this batch.
                            is_first_line = true;

                            string wrts;
                            if (CapMainFIFO[next_i].Type == 'i') wrts = "Initial Frame not recorded: ";
                            else wrts = "Initial Frame recorded: ";
                            // First-frame entries are always logged to the capture log; change
                            // entries are logged only with Log Frame Info checked.
                            ReceivedMsgBox.AppendText($"{wrts}{CapMainFIFO[next_i].Type},{tick}{Environment.NewLine}");
                        }
                        else
                        {
                            Share.WriteLine("Error: goose_i < 0.", true, true);
                            errorCount = 1;
                            break;
                        }
                    }
                    else if (CapMainFIFO[next_i].Type == 'm')
                    {
                        Share.WriteLine(CapMainFIFO[next_i].Msg, true, true);
                    }
                    else
                    {
                        Share.WriteLine(CapMainFIFO[next_i].Msg, true, true);
                    }

                    // Clearing Msg before publishing the read index hands the slot back empty.
                    CapMainFIFO[next_i].Msg = "";
                    Interlocked.Exchange(ref MsgFIFORead_i, next_i);
                }

                // One flush per batch, then a possible handoff of the store file.
                if (is_to_write)
                {
                    GseWriter.Flush();
                    CheckAndSwitch();
                }
                
                // An error closes the form once; a CLOS already pending means closing is under
                // way, so it is not started again.
                if (errorCount > 0)
                {
                    if (GcmdName != ENUM_GCMD.CLOS)
                    {
                        GcmdName = ENUM_GCMD.CLOS;
                        Close();
                    }
                    return;
                }

                // A batch holding first-frame entries only schedules the evaluation ten counts
                // ahead. Otherwise a perpetual change refills the idle counter and evaluates at
                // once, sending GSPS immediately when an abnormal flag was seen.
                if (is_first_line) PerpetualDelayCounter = 10;
                else if (has_chang_state)
                {
                    PerpetualIdleCounter = PERPETUAL_IDLE_COUNTER_MAX;
                    DoPerpetual(has_set_perpetual);
                }
                if (has_set_serrun_alarm)           //when serrun==Alarm, send the alarm command
                    Share.SendCmdFile("GSAL.cmd");
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex, "", false);
                return;
            }
        }

        /// <summary>
        /// Sends GSPS.cmd while any perpetual point is abnormal and GSPC.cmd when all are normal,
        /// and only when the wanted command differs from LastPerpetualCmd. Before sending, it
        /// checks that the opposite command file is gone, waiting through IsPerpetualCmdExist if
        /// not. With setPerpetual it sends GSPS without scanning and schedules a re-evaluation four
        /// counts later.
        /// </summary>
        private void DoPerpetual(bool setPerpetual = false)
        {
            if (setPerpetual)
            {
                if (LastPerpetualCmd != 1)
                {
                    if (IsPerpetualCmdExist("GSPC.cmd")) return;
                    Share.SendCmdFile("GSPS.cmd");
                    LastPerpetualCmd = 1;
                    PerpetualDelayCounter = 4;
                }
            }
            else
            {
                // The scan covers only the first N_PerpetualPoints slots. With no perpetual points
                // nothing is abnormal, so the first evaluation after a start, when
                // LastPerpetualCmd is -1, sends GSPC.cmd.
                bool has_abnormal = false;
                for (int i = 0; i < N_PerpetualPoints; i++)
                {
                    if (PerpetualPoints[i] != 'N')
                    {
                        has_abnormal = true;
                        break;
                    }
                }

                if (has_abnormal)    //there is abnormal gooose point
                {
                    if (LastPerpetualCmd != 1)
                    {
                        if (IsPerpetualCmdExist("GSPC.cmd")) return;
                        Share.SendCmdFile("GSPS.cmd");
                        LastPerpetualCmd = 1;
                    }
                }
                else
                {
                    if (LastPerpetualCmd != 0)
                    {
                        if (IsPerpetualCmdExist("GSPS.cmd")) return;
                        Share.SendCmdFile("GSPC.cmd");
                        LastPerpetualCmd = 0;
                    }
                }

                // While the idle counter is positive, each evaluation schedules another one ten
                // counts ahead. A change is thus followed by up to PERPETUAL_IDLE_COUNTER_MAX
                // re-checks about five seconds apart.
                if (PerpetualIdleCounter > 0)
                {
                    PerpetualIdleCounter--;
                    PerpetualDelayCounter = 10;
                }
            }
        }

        /// <summary>
        /// Called with the command opposite to the one about to be sent. If that file is still
        /// pending, LastPerpetualCmd is set to the pending command, a retry is scheduled two counts
        /// ahead, the idle counter is refilled and the caller skips sending. Example: GSPS is
        /// wanted while GSPC.cmd exists, so LastPerpetualCmd becomes 0; once the file is gone, a
        /// later evaluation sends GSPS.
        /// </summary>
        private bool IsPerpetualCmdExist(string cmd)
        {
            if (Share.CmdExists(cmd))
            {
                if (cmd == "GSPS.cmd")
                    LastPerpetualCmd = 1;
                else
                    LastPerpetualCmd = 0;
                PerpetualDelayCounter = 2;
                PerpetualIdleCounter = PERPETUAL_IDLE_COUNTER_MAX;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Merges recorded GOOSE point states into one fault record per call, oldest first. The
        /// record's cfg and dat are moved to the backup folder. A new G-named cfg with extra
        /// digital channels and a new dat with their bits are written into GdrvDir, and the backup
        /// copies are then deleted.
        /// </summary>
        private void ProcessFault()
        {
            //wait for .cfg file to be copied first before processing .dat file
            string[] faultcfgFilesPaths;
            try
            {
                faultcfgFilesPaths = Directory.GetFiles(Share.GdrvDir, FaultFileNameFormat);
            }
            catch (Exception ex) //directory not found or unable to access
            {
                Share.WriteExceptionMessage(ex, "", false);
                return;
            }

            if (faultcfgFilesPaths.Length == 0) return;

            string firstFaultCfgPath = faultcfgFilesPaths.OrderBy(f => new FileInfo(f).CreationTime).First();
            var timeSpan = DateTime.Now - File.GetCreationTime(firstFaultCfgPath);
            // A cfg created less than two seconds ago is left for a later call.
            if (timeSpan.TotalSeconds < 2) return;

            try
            {
                string faultName = Path.GetFileNameWithoutExtension(firstFaultCfgPath);

                string datPath = Path.Combine(Share.GdrvDir, faultName + ".dat");
                string datBackupPath = Path.Combine(Share.GdrvBackupDir, faultName + ".dat");
                bool succeededToMoveDat = false;
                try
                {
                    // A dat file already in backup from an earlier pass, whose cfg move failed,
                    // counts as moved.
                    if (File.Exists(datPath) || !File.Exists(datBackupPath))
                        Share.MoveAndReplace(datPath, datBackupPath);
                    succeededToMoveDat = true;
                }
                catch (Exception ex)
                {
                    // An IOException is taken as the dat not being ready. The first failure for a
                    // fault name logs once and restarts the count. Later failures return until the
                    // count reaches 30, so the 31st consecutive failure goes on without the dat.
                    // Other exceptions follow the same count but log the exception.
                    if (ex is IOException)
                    {
                        if (faultName != FailedDatFileName)
                        {
                            Share.WriteLine($"{faultName}.dat is not ready yet.", false, true);
                            FailedDatFileName = faultName;
                            this.NMoveDatFileFail = 0;
                            return;
                        }
                        this.NMoveDatFileFail++;
                        if (this.NMoveDatFileFail < 30) return;
                    }
                    else
                    {
                        if (faultName != FailedDatFileName)
                        {
                            Share.WriteExceptionMessage(ex, $"moving {faultName}.dat", false);
                            FailedDatFileName = faultName;
                            this.NMoveDatFileFail = 0;
                            return;
                        }
                        this.NMoveDatFileFail++;
                        if (this.NMoveDatFileFail < 30) return;
                    }
                }

                // The cfg is moved even when the dat was given up, so the record leaves GdrvDir
                // and is not picked again.
                string cfgPath = firstFaultCfgPath;
                string cfgBackupPath = Path.Combine(Share.GdrvBackupDir, faultName + ".cfg");
                try
                {
                    Share.MoveAndReplace(cfgPath, cfgBackupPath);
                }
                catch (Exception ex)
                {
                    if (ex is IOException)
                    {
                        Share.WriteLine($"{faultName}.cfg is not ready yet.", false, true);
                        return;
                    }

                    Share.WriteExceptionMessage(ex, $"moving {faultName}.cfg", false);
                    return;
                }

                // Without a dat the record is dropped here with both failure trackers reset; its
                // cfg stays in the backup folder.
                if (!succeededToMoveDat)
                {
                    NMoveDatFileFail = 0;
                    FailedDatFileName = "";
                    Share.WriteLine($"{faultName}.dat cannot be processed.", false, true);
                    return;
                }

                // Every 'F' in the name is replaced, not only the first, e.g. R07F0012 becomes
                // R07G0012.
                string gname = faultName.Replace('F', 'G');
                string gPath = Path.Combine(Share.GdrvDir, gname + ".dat");
                string gcfgPath = Path.Combine(Share.GdrvDir, gname + ".cfg");

                var lines = Share.ReadAllLinesWithRetry(cfgBackupPath);
                var splitdata = lines[1].Split(',');
                if (splitdata.Length != 3)
                    throw new Exception("Fault cfg file format error: 2nd line miss info (" + lines[1] + ").");
                int nAnalogOld = Share.ExtractFirstPositiveInteger(splitdata[0]);
                if (nAnalogOld < 0)
                    throw new Exception("Fault cfg file format error: 2nd line invalid total channel number (" + splitdata[0] + ")");
                int nAnalog = Share.ExtractFirstPositiveInteger(splitdata[1]);
                if (nAnalog < 0)
                    throw new Exception("Fault cfg file format error: 2nd line invalid A number (" + splitdata[1] + ")");
                int nDigitalOld = Share.ExtractFirstPositiveInteger(splitdata[2]);
                if (nDigitalOld < 0)
                    throw new Exception("Fault cfg file format error: 2nd line invalid D number (" + splitdata[2] + ")");
                int nRates = Share.ExtractFirstPositiveInteger(lines[3 + nAnalogOld]);
                if (nRates != 1)
                    throw new Exception("Fault cfg file format error: nRates (" + lines[3 + nAnalogOld] + ") != 1 ");
                splitdata = lines[4 + nAnalogOld].Split(',');
                if (splitdata.Length < 2)
                    throw new Exception("Fault cfg file format error: Sample Rate line miss info (" + lines[4 + nAnalogOld] + ").");
                double rate = double.Parse(splitdata[0]);
                if (rate <= 0)
                    throw new Exception("Fault cfg file format error: invalid sample rate (" + splitdata[0] + ")");
                uint endSample = uint.Parse(splitdata[1]);
                if (endSample < 0)
                    throw new Exception("Fault cfg file format error: invalid end sample number (" + splitdata[1] + ")");
                // recTrigTime is used as the time of sample 0 when sample times are computed
                // below.
                DateTime recTrigTime = DateTime.ParseExact(lines[5 + nAnalogOld], "dd/MM/yyyy,HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture);
                DateTime recEndTime = DateTime.ParseExact(lines[6 + nAnalogOld], "dd/MM/yyyy,HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture);
                if (lines[7 + nAnalogOld] != "BINARY")
                    throw new Exception("Fault cfg file format error: Data File Type is not BINARY (" + lines[7 + nAnalogOld] + ")");
                int nMyDigital = 0;
                int[] myPoints = new int[TotalGoosePoints];

                Share.WriteLine("Adding GOOSE Points to " + faultName + "...", false, true);

                string msg0 = "";
                string msg1 = "";
                string msg2 = "";
                // A point joins only if it has history, a DfrStart rule and an oldest entry
                // earlier than recTrigTime, so its state is known from the first sample on. The
                // others are listed in the three skip messages.
                for (int i = 0; i < TotalGoosePoints; i++)
                {
                    if (TimedGoosePoints[i].GoosePoints.Count <= 0)
                    {
                        if (msg0.Length == 0) msg0 = $"G{i + 1}";
                        else msg0 = msg0 + $", G{i + 1}";
                    }
                    else if (TimedGoosePoints[i].DfrStart == PntEditFmGlobleVar.DfrStartType.NA)
                    {
                        if (msg1.Length == 0) msg1 = $"G{i + 1}";
                        else msg1 = msg1 + $",G{i + 1}";
                    }
                    else if (TimedGoosePoints[i].GoosePoints[0].DateT >= recTrigTime)
                    {
                        if (msg2.Length == 0) msg2 = $"G{i + 1}";
                        else msg2 = msg2 + $",G{i + 1}";
                    }
                    else
                    {
                        myPoints[nMyDigital] = i;
                        nMyDigital++;
                    }
                }
                if (msg0.Length > 0) Share.WriteLine($"Skip {msg0}: not initialized.", false, true);
                if (msg1.Length > 0) Share.WriteLine($"Skip {msg1}: DFR Start = NA.", false, true);
                if (msg2.Length > 0) Share.WriteLine($"Skip {msg2}: Fault time earlier than GOOSE point buffer time.", false, true);

                // With no point to add, the original dat and cfg go back to GdrvDir under the G
                // name, unchanged.
                if (nMyDigital <= 0)
                {
                    Share.WriteLine("No GOOSE Point to add.", false, true);
                    try
                    {
                        Share.MoveFileWithRetry(datBackupPath, gPath);
                    }
                    catch (Exception ex)
                    {
                        if (ex is IOException)
                        {
                            Share.WriteLine($"Failed to move {faultName}.dat back.", true, true);
                            return;
                        }
                        Share.WriteExceptionMessage(ex, $"moving {faultName}.dat:", false);
                        return;
                    }
                    try
                    {
                        Share.MoveFileWithRetry(cfgBackupPath, gcfgPath);
                    }
                    catch (Exception ex)
                    {
                        if (ex is IOException)
                        {
                            Share.WriteLine($"Failed to move {faultName}.cfg back.", true, true);
                            return;
                        }
                        Share.WriteExceptionMessage(ex, $"moving {faultName}.cfg", false);
                        return;
                    }
                    return;
                }

                // Example: 12,8A,4D plus 3 points gives 15,8A,7D.
                int nAnalogNew = nAnalogOld + nMyDigital;
                int nDigitalNew = nDigitalOld + nMyDigital;

                string[] writelines = new string[lines.Length + nMyDigital];
                uint writer = 0, readr = 0;
                writelines[writer] = lines[readr];
                writer++;
                readr++;

                writelines[writer] = nAnalogNew.ToString() + "," + nAnalog.ToString() + "A," + nDigitalNew.ToString() + "D";      // xxxD,yyyD
                writer++;
                readr++;
                int j;
                for (j = 0; j < nAnalogOld; j++, writer++, readr++)
                {
                    writelines[writer] = lines[readr];
                }
                // After the old channel lines, the new digital channel lines are inserted,
                // numbered from nDigitalOld + 1, e.g. 5,G6,?,<description>,0. The remaining lines
                // follow unchanged.
                int myDigitalCounter = nDigitalOld + 1;
                for (j = 0; j < nMyDigital; j++, writer++, myDigitalCounter++)
                {
                    writelines[writer] = $"{myDigitalCounter},G{myPoints[j] + 1},?,{TimedGoosePoints[myPoints[j]].Description},0";
                }
                for (; readr < lines.Length; writer++, readr++)
                {
                    writelines[writer] = lines[readr];
                }


                //++++++++++++ copy fault dat

                int nBytePreDigital = (int)Math.Ceiling((double)nDigitalOld / 16) * 2;
                // Digital channels are packed 16 to a 2-byte word: 4 channels need 2 bytes, and 20
                // channels need 4.
                int nByteNewDigital = (int)Math.Ceiling((double)nDigitalNew / 16) * 2;
                // Each record starts with 8 bytes for sample number and time, then 2 bytes per
                // analog channel, all copied unchanged.
                int nByteSampNo = 8;
                int nBytePreData = nByteSampNo + 2 * nAnalog;

                // Half a sample period in 100 ns ticks, e.g. rate 1000 gives 10,000,000 / 2000 =
                // 5000 ticks (0.5 ms).
                long msDelta = (long)(10000000 / (rate * 2));

                using (var datStream = Share.OpenFileWithRetry(datBackupPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var newDatStream = Share.OpenFileWithRetry(gPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    // The buffer is sized for the new digital bytes and reused across samples.
                    // Only the old digital bytes are read into it, and every added bit is set or
                    // cleared for each sample.
                    byte[] record = new byte[nByteNewDigital];
                    for (uint writecnt = 0; writecnt < endSample; writecnt++)
                    {
                        // sample number
                        if (datStream.Read(record, 0, 1) <= 0)
                            throw new Exception($"Fault dat file error: Not enough sample ({writecnt}) < ({endSample}).");
                        newDatStream.WriteByte(record[0]);

                        for (int b = 1; b < nBytePreData; b++)
                        {
                            if (datStream.Read(record, 0, 1) <= 0)
                                throw new Exception("Fault dat file error: sample number, timestamp, or analog channels.");
                            newDatStream.WriteByte(record[0]);
                        }
                        if (datStream.Read(record, 0, nBytePreDigital) < nBytePreDigital)
                            throw new Exception("Fault dat file error: not enough bytes for digital channels.");

                        // Sample n is placed n / rate seconds after recTrigTime, e.g. sample 250
                        // at rate 1000 is 0.25 s later.
                        DateTime tempTime1 = recTrigTime.AddTicks((long)(writecnt * 10000000L / rate));  // AddTicks: current time + n 100 * nanosecond(N/rate)
                        int myDigitalPoint;
                        for (myDigitalPoint = 0; myDigitalPoint < nMyDigital; myDigitalPoint++)
                        {
                            int cc = myPoints[myDigitalPoint];
                            int currg;
                            // Walks the history from newest to oldest and takes the first entry
                            // earlier than the sample time plus half a period, i.e. the state in
                            // force at the nearest sample. The selection above ensures the oldest
                            // entry is earlier than recTrigTime, so the walk always stops on an
                            // entry.
                            for (currg = TimedGoosePoints[cc].GoosePoints.Count - 1; currg >= 0; currg--)
                            {
                                long msTemp = TimedGoosePoints[cc].GoosePoints[currg].DateT.Ticks - tempTime1.Ticks;
                                if (msTemp < msDelta)
                                {
                                    break;
                                }
                            }

                            char bb = TimedGoosePoints[cc].GoosePoints[currg].Normal;

                            // Added channel k occupies bit nDigitalOld + k, e.g. with 4 old
                            // channels the first added point is byte 0, bit 4. A flag of 'N'
                            // clears the bit through NotBMask, and anything else sets it through
                            // BMask.
                            int tempValue1 = myDigitalPoint + nDigitalOld;
                            int tempValue2 = tempValue1 % 8;
                            int tempValue3 = tempValue1 / 8;

                            if (bb == 'N') record[tempValue3] &= AppConst.NotBMask[tempValue2];
                            else record[tempValue3] |= AppConst.BMask[tempValue2];
                        }
                        newDatStream.Write(record, 0, nByteNewDigital);
                    }
                }
                // The new cfg is written after the new dat is complete and closed.
                Share.WriteAllLinesWithRetry(gcfgPath, writelines);
                try
                {
                    // Backups are removed only after both new files exist; a failure here leaves
                    // the backup copy in place and ends the call.
                    Share.DeleteFileWithRetry(datBackupPath);
                }
                catch(Exception ex)
                {
                    if (ex is IOException)
                    {
                        Share.WriteLine($"Failed to delete {faultName}.dat from backup.", true, true);
                        return;
                    }
                    Share.WriteExceptionMessage(ex, $"deleting {faultName}.dat from backup", false);
                    return;
                }
                try
                {
                    Share.DeleteFileWithRetry(cfgBackupPath);
                }
                catch (Exception ex)
                {
                    if (ex is IOException)
                    {
                        Share.WriteLine($"Failed to delete {faultName}.cfg from backup.", true, true);
                        return;
                    }
                    Share.WriteExceptionMessage(ex, $"deleting {faultName}.cfg from backup", false);
                    return;
                }
                Share.WriteLine("File processed successfully.", false, true);
            }
            catch (Exception ex)
            {
                // A parsing or copying failure leaves both files in the backup folder. Their cfg
                // no longer matches the scan, so the record is not retried.
                Share.WriteExceptionMessage(ex, "ProcessFault", false);
            }
        }

        private void toolStripMenuItem_Close_Click(object sender, EventArgs e)
        {
            // Application.Exit raises FormClosing, so a running capture is still stopped, and the
            // user is still asked to confirm.
            Application.Exit();
        }

        private void toolStripMenuItem_Reinitialize_Click(object sender, EventArgs e)
        {
            // Takes effect at the next command poll and restarts through the same path as an
            // Init.gcmd file.
            GcmdName = ENUM_GCMD.INIT;
        }

        private void toolStripMenuItem_ClearCaptureLog_Click(object sender, EventArgs e)
        {
            ReceivedMsgBox.Text = "";
        }

        private void toolStripMenuItem_ClearStatusLog_Click(object sender, EventArgs e)
        {
            CapMsgBox.Text = "";
        }

        /// <summary>
        /// Keeps the context-menu copy in step. Checked raises CheckedChanged only when the value
        /// changes, so the two handlers stop after one round.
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
        }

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
        }

        /// <summary>
        /// The context menu is shared by both text boxes, so each handler acts on the box that
        /// opened it through SourceControl.
        /// </summary>
        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem && menuItem.Owner is ContextMenuStrip menuStrip)
            {
                if (menuStrip.SourceControl is TextBox textBox)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem && menuItem.Owner is ContextMenuStrip menuStrip)
            {
                if (menuStrip.SourceControl is TextBox textBox)
                {
                    textBox.Copy();
                }
            }
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem && menuItem.Owner is ContextMenuStrip menuStrip)
            {
                if (menuStrip.SourceControl is TextBox textBox)
                {
                    textBox.Clear();
                }
            }
        }

        private void setCheckingIntervalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shows the current count; the spinner allows only 1 to 60.
            numericUpDown1.Value = GoDevicesStatusCounter_Max;
            panel1.Visible = true;
        }

        private void button_saveStatusCounter_Max_Click(object sender, EventArgs e)
        {
            // The saved value counts status checks, which run once per second. Saving rewrites the
            // default device file, including the current combo selection as the auto-start device.
            GoDevicesStatusCounter_Max = Convert.ToInt32(Math.Round(numericUpDown1.Value, 0));
            panel1.Visible = false;
            SaveSelectedDevice();
        }

        private void button_cancelStatusCounter_Max_Click(object sender, EventArgs e)
        {
            panel1.Visible = false;
        }

        #endregion
    }
}
