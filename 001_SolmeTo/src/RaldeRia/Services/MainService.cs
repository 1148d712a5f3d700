/*
 * Post-processes data from a power-quality recorder. Initialize reads Recorder.inf and the PAR
 * setup, then builds shared state: paths, file patterns, retention counts, RVC thresholds, flag
 * readers, harmonic channel tables and PQDIF channel maps. It also starts the SFTP service and
 * prepares the download-trigger request. The other public methods use that state and assume the
 * Init steps ran in Initialize's order. ProcessHarmonic_Daily and ProcessHarmonic_Weekly turn
 * harmonic COMTRADE files into percentile files and HTML reports, and PostProcessFaults edits RVC
 * bits in fault records and logs the RVC events. ConvertPqdif packs the period's files into PQDIF,
 * and the Delete methods prune old files by count.
 */
using SolmeTo.PowerQuality;
using SolmeTo.PowerQuality.Comtrade;
using SolmeTo.PowerQuality.Conversion;
using SolmeTo.PowerQuality.Flags;
using static SolmeTo.PowerQuality.Limits;
using SolmeTo.PowerQuality.Reporting.Html;
using SolmeTo.Recorder;
using SolmeTo.Recorder.Comm.SFTP;
using SolmeTo.Shared;
using GSF.PQDIF.Logical;
using QuaneBex;
using ElmeVo;
using ElvoVo;
using AppDSP_PC;
using STrigRec = ValviTor.STrigRec;
using CDspProc = ValviTor.CDspProc;
using Share = SolmeTo.Shared.Share;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RaldeRia.Services
{
    sealed class MainService
    {
        /// <summary>
        /// Set from the DoMemTrace key of Recorder.inf in InitRecorderInfo. Only a value that trims
        /// to exactly "1" turns it on; any other text, including an empty value, leaves it false.
        /// </summary>
        public bool IsDoMemoryTrace = false;


        /// <summary>
        /// Memory trace log created by InitRecorderInfo in a MemoryTrace subfolder of SetupPath, or
        /// in BINDir when that trace reports an error. SnapShotMemoryUsage writes to whatever
        /// CTrace it is given, so this is the instance a caller would pass.
        /// </summary>
        public CTrace MemoryTrace;
        private const string const_TraceFileName = "HTrace";
        public const string const_MemTraceFileName = "MemoryTrace";


        /// <summary>
        /// Parsed Recorder.inf from Share.BINDir. InitRecorderInfo loads it and reads it first, and
        /// InitCwWsSettings and GetRecorderInfValueOrDefault read through it, so it must load
        /// before anything that needs a setting.
        /// </summary>
        public InfFile RecorderInf;
        /// <summary>
        /// PAR setup record loaded by InitPar. Almost every later method indexes its Rec.h header,
        /// Rec.t trigger channels, Rec.a analog channels or Rec.pql PQ lines, so those calls depend
        /// on InitPar having succeeded.
        /// </summary>
        public PARecord Par;
        /// <summary>
        /// Recorder ID normalised with the "D2" format, so RecID 5 becomes "05". It is part of
        /// every file name, pattern and report title built here, so all of them must use this form
        /// to match files on disk.
        /// </summary>
        public string RecIdStr = "";
        public string RecorderBinDir = "";
        /// <summary>
        /// True only when the EnCW-WS key trims to "1". It gates both the SFTP server in
        /// InitSftpService and the download-trigger request in InitCwWsApi.
        /// </summary>
        public bool IsWorkWithCwWs = false;
        public string SftpUsername = "DalvoBex";
        public string SftpPassword = "<sftp-password>";
        public int SftpPort = 22;
        public string SftpIp = "";
        public string SftpAllowedIp = "";
        /// <summary>
        /// One service object for the whole lifetime of this class. Initialize and Shutdown stop
        /// it, and InitSftpService starts it again with options built on demand.
        /// </summary>
        public readonly SftpService SftpService = new SftpService();
        private const string DefaultCwWsAddr = "0.0.0.0";
        private const int DefaultCwWsPort = 9010;
        private const string CwWsTokenCompanySecret = "<company-secret>";
        /// <summary>
        /// PBKDF2 settings for CreateCwWsAuthToken. 32 output bytes become a 64-character hex
        /// token, and changing either value changes every token this code produces.
        /// </summary>
        private const int CwWsTokenIterations = 100000;
        private const int CwWsTokenBytes = 32;
        /// <summary>
        /// Becomes true only at the very end of a fully successful InitCwWsApi, after URL, header
        /// and body are all set. ClearCwWsApiRequest resets it, and TriggerClearViewWsDownload
        /// returns at once while it is false.
        /// </summary>
        private bool IsCwWsApiEnabled = false;
        private string CwWsApiUrl = "";
        private string CwWsApiAuthHeader = "";
        private byte[] CwWsApiRequestBytes = null;
        private string CwWsAddr = DefaultCwWsAddr;
        private int CwWsPort = DefaultCwWsPort;
        /// <summary>
        /// Lowercased CwWsApiPtc value. Only "http" or "https" enables the API; "disabled", an
        /// empty value or anything else leaves it off.
        /// </summary>
        private string CwWsApiProtocol = "disabled";
        public TimeZoneInfo PCTimeZone;


        /// <summary>
        /// Multi-line listing of the harmonic limits chosen for each channel, rebuilt from empty on
        /// each InitHar run. It also gets an error line when InitHar throws, so it shows how far
        /// that run got.
        /// </summary>
        public string DetailedHarmonicLimits = "";

        /// <summary>
        /// Folder paths derived in InitRecorderInfo from DataPath, all created by InitDirectories.
        /// Backup_H under DrvData is where PostProcessFaults parks a fault record while it is being
        /// edited.
        /// </summary>
        public string FDirDrvData = "", FDirHelperDatBackup = "";
        public string FDirPqData = "", FDirPqVShortHarData = "", FDirPqShortHarData = "", FDirPqHarData = "", FDirPqdifData = "";
        public string FDirPqReport = "",
                      FDirPqDailyReport = "",
                      FDirPqWeeklyReport = "",
                      FDirPqComplianceReport = "",
                      FDirPqDailyComplianceReport = "",
                      FDirPqWeeklyComplianceReport = "";
        public string FDirPqFlg = "", FDirPqRawFlg = "", FDirPqDailyFlg = "", FDirPqWeeklySum = "", FDirPqCustomeFlg = "";

        /// <summary>
        /// Name prefixes for data files. The eight ? match the yyyyMMdd date stem that CPqDateTime
        /// builds for yesterday or the last Sunday, and the * in the harmonic prefix lets one
        /// pattern match the IHR, RIHR and DIHR names set in InitHar.
        /// </summary>
        public const string FPrefixPqTr = "????????TrR";
        public const string FPrefixPqHar = "????????*IHR";
        public const string FPrefixPqFkr = "????????FkrR";

        /// <summary>
        /// Search patterns built from the prefixes and RecIdStr in InitRecorderInfo. The Delete
        /// methods use them to find old files, and PostProcessFaults uses FPatternFaultCfg to find
        /// new fault configurations.
        /// </summary>
        public string FPatternPq3s = "", FPatternPq10m = "", FPatternPq2h = "", FPatternVSTH = "", FPatternSTH = "", FPatternPqPst = "", FPatternPqPlt = "", FPatternPqdif = "", FPatternFaultCfg = "";
        public string FPatternPqRawFlg = "", FPatternPqDailyFlg = "", FPatternPqWeeklyFlg = "", FPatternRvcFlag = "";
        public string FPathCompatibility = "";

        /// <summary>
        /// Number of files each Delete method keeps, computed in InitDataRetention from the PAR
        /// retention days. Each count is the retention period plus one file; the weekly counts
        /// round days up to whole weeks first.
        /// </summary>
        public int NFilesPQTr3s = 0, NFilesPQTr10m = 0, NFilesPQTr2h = 0, NFilesPQPst = 0, NFilesPQPlt = 0, NFilesPQFlg = 0, NFilesPQWeeklyFlg = 0,
            NFilesPQIHVShort = 0, NFilesPQIHShort = 0, NFilesPqdif = 0;

        /// <summary>
        /// Parallel arrays built by InitRVC with one entry per usable RVC trigger: trigger index,
        /// analog index, squared swell and dip thresholds, and that analog's byte offset inside a
        /// fault .dat sample. _nRVC is their common length, and PostProcessFaults sizes all its
        /// per-trigger arrays by it.
        /// </summary>
        public int _nRVC;
        public int[] _RvcTi;
        public int[] _RvcAi;
        public float[] _RvcSwell_p2;
        public float[] _RvcDip_p2;
        public int[] _RvcAnOffset;

        /// <summary>
        /// Indexed by 0-based analog channel and filled by InitPqLineGroup. X is the 1-based PQ
        /// line number, where values of 0 or below mean no line. Y is the phase index that InitHar
        /// uses to build the group label.
        /// </summary>
        public List<C2int> PqLineAnCh = new List<C2int>();

        /// <summary>
        /// Flag readers built in InitPqFlag. ProcessHarmonic_Daily takes its points to block from
        /// MainPqFlag and ProcessHarmonic_Weekly from MainWeeklyPqFlag. Both are looked up by
        /// 1-based analog number.
        /// </summary>
        public PqFlag MainPqFlag, MainWeeklyPqFlag, CustomePqFlag;
        /// <summary>
        /// Parallel per-slot arrays of length NHarTrCh filled by InitHar. A null or empty
        /// IdvHarNames entry marks a slot that the processing loops skip. The first letter of a
        /// name (I, R or D) later identifies the harmonic type.
        /// </summary>
        public string[] IdvHarNames = null, IdvHarTnStr = null, IdvHarAnStr = null;
        public int[] IdvHarTi = null, IdvHarAi = null;


        /// <summary>
        /// Limit object for each harmonic slot, chosen in InitHar by trigger type and channel kind.
        /// The compliance reports read both its limits and its Standard.
        /// </summary>
        public HarmonicLimits[] HarLimitArray = null;


        /// <summary>
        /// Filter strings for the compliance reports, set only when the slot's channel belongs to a
        /// PQ line (HarLGroup is not empty) and null otherwise. They are passed to the report
        /// unchanged.
        /// </summary>
        public string[] HarLgViewDailyFilter = null;

        public string[] HarLgViewWeeklyFilter = null;
        /// <summary>
        /// PQ-line label for each slot: line number followed by a phase name, plus the line's name.
        /// Both stay null for channels that are not on a PQ line.
        /// </summary>
        public string[] HarLGroup = null, HarLName = null;

        /// <summary>
        /// Number of harmonic trigger slots. It is 0 when harmonic PQ is off, and it sizes all the
        /// per-slot harmonic arrays and every harmonic loop.
        /// </summary>
        public int NHarTrCh = 0;

        /// <summary>
        /// Report switches read by the daily and weekly harmonic processing. The application
        /// reports and the compliance reports can be turned off separately; Initialize sets both
        /// back to true.
        /// </summary>
        public bool IsGenerateAppReport = true;
        public bool IsGenerateComplianceReport = true;

        /// <summary>
        /// Retry state for PostProcessFaults: the cfg base name whose .dat last failed to move, and
        /// how many later calls have failed on that same file.
        /// </summary>
        private int NMoveDatFileFail = 0;
        private string FailedDatFileName = "";


        public CPqDateTime PqDateTime;

        public string DataSourceName;
        /// <summary>
        /// PQDIF channel maps built by InitPqdif and passed to the converter in ConvertPqdif. The
        /// Tr arrays are indexed by position among PQ trigger channels and the Fkr arrays by
        /// position among flicker channels. The _All arrays are indexed by the 50 columns of a
        /// harmonic file, and the other Har arrays by harmonic slot.
        /// </summary>
        private int[] CmtrPqdTrChannelMap;
        private Phase[] CmtrPqdTrPhase;
        private QuantityMeasured[] CmtrPqdTrQuantityMeasured;
        private QuantityUnits[] CmtrPqdTrQuantityUnits;
        private Guid[] CmtrPqdTrQuantityCharacteristicID;
        private bool[] CmtrPqdTrNeedMultipleForPercent;
        private int[] CmtrPqdFkrChannelMap;
        private Phase[] CmtrPqdFkrPhase;
        private int[] CmtrPqdHarChannelMap_All;
        private Guid[] CmtrPqdHarQuantityCharacteristicID_All;
        private Phase[] CmtrPqdHarPhase;
        private QuantityMeasured[] CmtrPqdHarQuantityMeasured;
        private Guid[] CmtrPqdHarQuantityCharacteristicID;

        /// <summary>
        /// Runs the whole setup and returns 0 on success or 1 if any step failed. Initialize can be
        /// called again; it first stops the SFTP service and clears the API request so that old
        /// settings cannot stay active while new ones load.
        /// </summary>
        public int Initialize()
        {
            ReportConstants.Init();
            AppConst.Init();

            IsGenerateAppReport = true;
            IsGenerateComplianceReport = true;

            InitTimeZone();

            SftpService.Stop();
            ClearCwWsApiRequest();


            bool isFail = false;
            // The || chain stops at the first failing step, so later steps keep their previous or
            // default state. The order matters: directories need the paths from InitRecorderInfo,
            // retention and RVC need Par, InitHar needs PqLineAnCh, and InitPqdif (run only after
            // all of them succeed) needs NHarTrCh and IdvHarNames.
            if (InitRecorderInfo() != 0 || InitDirectories() != 0 || InitPar() != 0 || InitDataRetention() != 0 || InitRVC() != 0 || InitPqFlag() != 0 || InitPqLineGroup() != 0 || InitHar() != 0)
                isFail = true;
            else if (InitPqdif() != 0)
                isFail = true;
            // SFTP and API setup run even after a failure. InitSftpService checks only
            // IsWorkWithCwWs, while InitCwWsApi also checks that Par and its header exist.
            InitSftpService();
            InitCwWsApi();
            if (isFail) return 1;

            return 0;
        }
        public void Shutdown()
        {
            SftpService.Stop();
        }

        /// <summary>
        /// If reading the local zone throws, PCTimeZone keeps its previous value and only a message
        /// is logged.
        /// </summary>
        public void InitTimeZone()
        {
            try
            {
                PCTimeZone = TimeZoneInfo.Local;
            }
#pragma warning disable CS0168
            catch (Exception ex)
#pragma warning restore CS0168
            {
                Share.WriteLine("Time zone information not available.");
            }
        }
        /// <summary>
        /// Loads Recorder.inf and derives the recorder ID, file patterns, trace logs, data paths
        /// and CW-WS settings. Returns 0 on success. A missing file or unreadable status gives -1
        /// to -3, an empty RecID or SetupPath gives -4, DataPath -5, BINDir -6, an unknown status
        /// 1, and any exception 5.
        /// </summary>
        public int InitRecorderInfo()
        {
            try
            {
                RecorderInf = new InfFile(Share.BINDir, "Recorder.inf");
                switch (RecorderInf.Status)
                {
                    case InfFileStatus.Initialized:
                        break;
                    case InfFileStatus.NotInitialized:
                        Share.WriteLine("Error: Cannot read 'Recorder.inf'.");
                        return -1;
                    case InfFileStatus.FileNotFound:
                        Share.WriteLine("Error: Cannot find '" + RecorderInf.InfPath + "'.");
                        return -2;
                    case InfFileStatus.FileTooLarge:
                        Share.WriteLine("Error: 'Recorder.inf' is too large.");
                        return -3;
                    default:
                        Share.WriteLine("Error: Couldn't read 'Recorder.inf'.");
                        return 1;
                }


                RecIdStr = RecorderInf.GetValue("RecID");
                if (RecIdStr == "")
                {
                    Share.WriteLine("Error: 'RecID' is empty in 'Recorder.inf'.");
                    return -4;
                }
                // int.Parse throws on non-numeric text, which the catch turns into return 5.
                // Re-formatting with "D2" then makes "5" and "005" both become "05", so file names
                // match whatever the INF contains.
                Share.RecID = int.Parse(RecIdStr);
                RecIdStr = Share.RecID.ToString("D2");
                Share.RecIdStr = RecIdStr;


                // Example with RecID 05: the daily 3-second trend pattern is "????????TrR05_3sec"
                // and the 10-minute one "????????TrR05". Note that the 10-minute pattern has no
                // suffix after the ID.
                FPatternPq3s = FPrefixPqTr + RecIdStr + "_3sec";
                FPatternPq10m = FPrefixPqTr + RecIdStr;
                FPatternPq2h = FPrefixPqTr + RecIdStr + "_Weekly";
                // The T*A* part lets one pattern cover every channel's T#A# label, and the
                // time-base suffix keeps the very-short daily and short weekly harmonic files
                // apart.
                FPatternVSTH = FPrefixPqHar + RecIdStr + "T*A*_VShort_3sec_Daily";
                FPatternSTH = FPrefixPqHar + RecIdStr + "T*A*_Short_10min_Weekly";
                FPatternPqPst = FPrefixPqFkr + RecIdStr;
                FPatternPqPlt = FPrefixPqFkr + RecIdStr + "_Weekly";
                FPatternPqdif = "????????R" + RecIdStr;
                // Fault configurations start with "PR", then the ID, then an F somewhere later.
                // PostProcessFaults drops the first character of such a name for the processed
                // copy, so processed files no longer match this pattern.
                FPatternFaultCfg = "PR" + RecIdStr + "F*.cfg";
                FPatternPqRawFlg = "????????R" + RecIdStr + "RawFlag.csv";
                FPatternPqDailyFlg = "????????R" + RecIdStr + "DailyFlag.csv";
                FPatternPqWeeklyFlg = "????????R" + RecIdStr + "WeeklySummary.csv";
                FPatternRvcFlag = "????????R" + RecIdStr + "RvcFlag.csv";


                Share.SetupPath = RecorderInf.GetValue("SetupPath");
                if (Share.SetupPath == "")
                {
                    Share.WriteLine("Error: 'SetupPath' is empty in 'Recorder.inf'.");
                    return -4;
                }
                else
                {
                    // The main trace is tried in SetupPath first. If it reports an error, a trace
                    // in BINDir replaces it and the error text of the trace now in use is written,
                    // so logging keeps working with a bad SetupPath.
                    Share.Trace = new CTrace(Share.SetupPath, const_TraceFileName + RecIdStr, 20, 15, 90, "wri");
                    if (Share.Trace.Err != "")
                    {
                        Share.Trace = new CTrace(Share.BINDir, const_TraceFileName, 20, 15, 90, "wri");
                        Share.WriteLine(Share.Trace.Err, false, false);
                    }
                    // The memory trace gets its own subfolder and a different first numeric
                    // setting from the main trace. Its BINDir fallback takes the main trace's
                    // numeric settings.
                    MemoryTrace = new CTrace(Path.Combine(Share.SetupPath, const_MemTraceFileName), const_MemTraceFileName + RecIdStr, 90, 15, 90, "wri");
                    if (MemoryTrace.Err != "")
                    {
                        MemoryTrace = new CTrace(Share.BINDir, const_MemTraceFileName, 20, 15, 90, "wri");
                        Share.WriteLine(MemoryTrace.Err, false, false);
                    }
                }


                Share.DataPath = RecorderInf.GetValue("DataPath");
                if (Share.DataPath == "")
                {
                    Share.WriteLine("Error: 'DataPath' is empty in 'Recorder.inf'.");
                    return -5;
                }

                RecorderBinDir = RecorderInf.GetValue("BINDir");
                if (RecorderBinDir == "")
                {
                    Share.WriteLine("Error: 'BINDir' is empty in 'Recorder.inf'.");
                    return -6;
                }

                IsDoMemoryTrace = RecorderInf.GetValue("DoMemTrace").Trim() == "1";
                // CW-WS and SFTP keys are parsed here, while RecorderInf is known to be loaded.
                // InitSftpService and InitCwWsApi later rely on these values.
                InitCwWsSettings();


                // Every data folder is under DataPath. DrvData holds fault records and their
                // Backup_H folder. PQData holds the harmonic, flag, report and PQDIF subfolders,
                // and the report tree has separate Daily, Weekly and Compliance branches.
                FDirDrvData = Path.Combine(Share.DataPath, "DrvData");
                FDirPqData = Path.Combine(Share.DataPath, "PQData");
                FDirPqHarData = Path.Combine(FDirPqData, "PQHar");
                FDirPqVShortHarData = Path.Combine(FDirPqHarData, "HarVeryShort");
                FDirPqShortHarData = Path.Combine(FDirPqHarData, "HarShort");
                FDirPqFlg = Path.Combine(FDirPqData, "PQFlag");
                FDirPqRawFlg = Path.Combine(FDirPqFlg, "RawFlag");
                FDirPqDailyFlg = Path.Combine(FDirPqFlg, "DailyFlag");
                FDirPqWeeklySum = Path.Combine(FDirPqFlg, "WeeklySummary");
            FDirPqCustomeFlg = Path.Combine(FDirPqFlg, "CustomRange");
            FDirPqReport = Path.Combine(FDirPqData, "PQReport");
                FDirPqDailyReport = Path.Combine(FDirPqReport, "Daily");
                FDirPqWeeklyReport = Path.Combine(FDirPqReport, "Weekly");
            FDirPqComplianceReport = Path.Combine(FDirPqReport, "Compliance Report");
                FDirPqDailyComplianceReport = Path.Combine(FDirPqComplianceReport, "Daily");
                FDirPqWeeklyComplianceReport = Path.Combine(FDirPqComplianceReport, "Weekly");
                FDirPqdifData = Path.Combine(FDirPqData, "PQDIFData");

                FDirHelperDatBackup = Path.Combine(FDirDrvData, "Backup_H");

                // Only whether this file exists in BINDir matters; IsCompatibilityMode tests for
                // it.
                FPathCompatibility = Path.Combine(Share.BINDir, "Compatibility");
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc);
                return 5;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 without starting anything when CW-WS is off. Otherwise it returns the status
        /// from SftpService.Initialize, which receives the CreateSftpServerOptions method itself
        /// rather than a built options object. An exception gives 1.
        /// </summary>
        int InitSftpService()
        {
            try
            {
                if (!IsWorkWithCwWs)
                {
                    Share.WriteLine("SFTP service disabled.");
                    return 0;
                }

                return SftpService.Initialize(CreateSftpServerOptions);
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc, "MainService.InitSftpService");
                return 1;
            }
        }

        /// <summary>
        /// Builds SFTP options from the current Par and the CW-WS settings. Chassis IPs are
        /// collected for up to NChassis entries but never past the end of the chassis array, and a
        /// chassis with a null entry contributes a null address. SftpIp and SftpAllowedIp are comma
        /// lists, so "a, ,b," contributes two items.
        /// </summary>
        AppSftpServerOptions CreateSftpServerOptions()
        {
            List<string> chassisIpAddresses = new List<string>();
            if (Par?.Rec?.c != null)
            {
                for (int i = 0; i < Par.Rec.h.NChassis && i < Par.Rec.c.Length; i++)
                    chassisIpAddresses.Add(Par.Rec.c[i]?.IPAddr);
            }

            AppSftpBindingPlan sftpBindingPlan = AppSftpNetworkBinding.GetBindingPlan(chassisIpAddresses, SplitCommaText(SftpIp));
            List<IPAddress> allowedClientAddresses = AppSftpNetworkBinding.ParseIpAddresses(SplitCommaText(SftpAllowedIp), "SFTP allowed client");

            return new AppSftpServerOptions
            {
                UserName = SftpUsername,
                Password = SftpPassword,
                Port = SftpPort,
                LocalDataPath = Share.DataPath,
                LocalSetupPath = Share.SetupPath,
                LocalRecorderPath = RecorderBinDir,
                BindAddresses = sftpBindingPlan.AllowedAddresses,
                ChassisNetworkAddresses = sftpBindingPlan.ChassisNetworkAddresses,
                AllowedClientAddresses = allowedClientAddresses
            };
        }

        /// <summary>
        /// Reads the CW-WS and SFTP keys. A blank username or password falls back to the built-in
        /// default. Each port must parse to a value from 1 to 65535; "70000" or "abc" keeps the
        /// default (22 for SFTP, 9010 for the API) and logs an error, while an empty key keeps the
        /// default silently.
        /// </summary>
        void InitCwWsSettings()
        {
            IsWorkWithCwWs = RecorderInf.GetValue("EnCW-WS").Trim() == "1";

            SftpUsername = GetRecorderInfValueOrDefault("SftpUsername", "DalvoBex");
            SftpPassword = GetRecorderInfValueOrDefault("SftpPassword", "<sftp-password>");
            SftpIp = RecorderInf.GetValue("SftpIp").Trim();
            SftpAllowedIp = RecorderInf.GetValue("SftpAllowedIp").Trim();
            SftpPort = 22;
            string sftpPortStr = RecorderInf.GetValue("SftpPort").Trim();
            if (sftpPortStr != "")
            {
                int sftpPort;
                if (int.TryParse(sftpPortStr, out sftpPort) && sftpPort > 0 && sftpPort <= 65535) SftpPort = sftpPort;
                else Share.WriteLine($"Error: 'SftpPort' is invalid in 'Recorder.inf'. Use default port {SftpPort}.", true);
            }

            CwWsApiProtocol = RecorderInf.GetValue("CwWsApiPtc").Trim().ToLowerInvariant();
            CwWsAddr = GetRecorderInfValueOrDefault("CwWsApiAddr", DefaultCwWsAddr).Trim();
            CwWsPort = DefaultCwWsPort;
            string cwWsApiPortStr = RecorderInf.GetValue("CwWsApiPort").Trim();
            if (cwWsApiPortStr != "")
            {
                int cwWsApiPort;
                if (int.TryParse(cwWsApiPortStr, out cwWsApiPort) && cwWsApiPort > 0 && cwWsApiPort <= 65535) CwWsPort = cwWsApiPort;
                else Share.WriteLine($"Error: 'CwWsApiPort' is invalid in 'Recorder.inf'. Use default port {CwWsPort}.", true);
            }
        }

        /// <summary>
        /// Splits on commas, trims each piece and drops empty ones, so null gives an empty list and
        /// " x , ,y" gives ["x", "y"].
        /// </summary>
        static List<string> SplitCommaText(string text)
        {
            List<string> values = new List<string>();
            foreach (string value in (text ?? "").Split(','))
            {
                string trimmedValue = value.Trim();
                if (trimmedValue != "") values.Add(trimmedValue);
            }
            return values;
        }

        /// <summary>
        /// Prepares the request that TriggerClearViewWsDownload sends. The first line clears all
        /// request state, so every early return or exception leaves the API disabled. It becomes
        /// enabled only when CW-WS is on, the protocol is http or https, the address differs from
        /// the default, and Par has a header.
        /// </summary>
        void InitCwWsApi()
        {
            try
            {
                ClearCwWsApiRequest();

                if (!IsWorkWithCwWs)
                {
                    return;
                }

                if (CwWsApiProtocol != "http" && CwWsApiProtocol != "https")
                {
                    Share.WriteLine("ClearView-WS API disabled.", true);
                    return;
                }

                if (CwWsAddr == DefaultCwWsAddr)
                {
                    Share.WriteLine("ClearView-WS API disabled: Invalid ClearView-WS address (0.0.0.0).", true);
                    return;
                }

                if (!(Par != null && Par.Rec != null) || Par.Rec.h == null)
                {
                    Share.WriteLine("ClearView-WS API disabled: recorder is not initialized.", true);
                    return;
                }

                // serialNo is the plain RecID text ("5", not "05"). It is used both in the token
                // salt and in the JSON body {"serialNo":"5"}, so the two stay consistent.
                string serialNo = Share.RecID.ToString();
                string cwWsAuthToken = CreateCwWsAuthToken(SftpUsername, SftpPassword, serialNo);
                string requestJson = new System.Web.Script.Serialization.JavaScriptSerializer()
                    .Serialize(new { serialNo = serialNo });

                // The URL is built from protocol, address and port at setup time; changing
                // Recorder.inf has no effect until Initialize runs again.
                CwWsApiUrl = $"{CwWsApiProtocol}://{CwWsAddr}:{CwWsPort}/api/v1/devices/download";
                CwWsApiAuthHeader = "Bearer " + cwWsAuthToken;
                CwWsApiRequestBytes = Encoding.UTF8.GetBytes(requestJson);
                IsCwWsApiEnabled = true;
            }
            catch (Exception ex)
            {
                ClearCwWsApiRequest();
                Share.WriteExceptionMessage(ex, "InitCwWsApi");
            }
        }

        /// <summary>
        /// Puts the request back in its disabled state. Every path that does not finish InitCwWsApi
        /// ends here, so a half-built request is never sent.
        /// </summary>
        void ClearCwWsApiRequest()
        {
            CwWsApiUrl = "";
            CwWsApiAuthHeader = "";
            CwWsApiRequestBytes = null;
            IsCwWsApiEnabled = false;
        }

        /// <summary>
        /// Fire-and-forget. URL, header and body are copied to locals before Task.Run, so the
        /// background task works on one consistent set even if InitCwWsApi later clears or replaces
        /// the fields. Nothing is awaited, so the caller returns at once.
        /// </summary>
        public void TriggerClearViewWsDownload()
        {
            try
            {
                if (!IsCwWsApiEnabled) return;

                string url = CwWsApiUrl;
                string authHeader = CwWsApiAuthHeader;
                byte[] requestBytes = CwWsApiRequestBytes;
                // A set enable flag with missing parts is logged and not sent. The locals are
                // checked rather than the fields, because the locals are what the task will use.
                if ((string.IsNullOrEmpty(url) || string.IsNullOrEmpty(authHeader)) || requestBytes == null)
                {
                    Share.WriteLine("ClearView-WS API (Retrive Data) failed: API request is not initialized.", true);
                    return;
                }

                Task.Run(() => RunCwWsDownloadTriggerSafeAsync(url, authHeader, requestBytes));
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc, "ClearView-WS API (Retrive Data)");
            }
        }

        /// <summary>
        /// Outer guard for the Task.Run body, so no exception escapes the task; even a failure
        /// while logging is swallowed.
        /// </summary>
        async Task RunCwWsDownloadTriggerSafeAsync(string url, string authHeader, byte[] requestBytes)
        {
            try
            {
                await TriggerClearViewWsDownloadAsync(url, authHeader, requestBytes);
            }
            catch (Exception ex)
            {
                try { Share.WriteExceptionMessage(ex, "ClearView-WS API (Retrive Data) thread"); }
                catch { }
            }
        }

        /// <summary>
        /// POSTs the JSON body with the bearer header and logs the response text. HTTP error
        /// statuses come out of GetResponseAsync as WebException and go to LogCwWsWebException; any
        /// other failure is logged as a plain exception.
        /// </summary>
        async Task TriggerClearViewWsDownloadAsync(string url, string authHeader, byte[] requestBytes)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers[HttpRequestHeader.Authorization] = authHeader;
                // ContentLength must equal the number of bytes written to the request stream
                // below; the same requestBytes array supplies both.
                request.ContentLength = requestBytes.Length;
                // Timeout and ReadWriteTimeout are both 10,000 ms.
                request.Timeout = 10000;
                request.ReadWriteTimeout = 10000;

                using (Stream requestStream = await request.GetRequestStreamAsync())
                {
                    await requestStream.WriteAsync(requestBytes, 0, requestBytes.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string responseText = await reader.ReadToEndAsync();
                    Share.WriteLine("ClearView-WS API (Retrive Data): " + responseText);
                }
            }
            catch (WebException wex)
            {
                try { LogCwWsWebException(wex); }
                catch (Exception logEx) { Share.WriteExceptionMessage(logEx); }
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex);
            }
        }

        /// <summary>
        /// If the exception carries an HTTP response, logs the numeric and named status plus the
        /// response body, e.g. "HTTP 401 Unauthorized: …". A body that cannot be read is left
        /// empty. Without a response, such as a refused connection, only the exception message is
        /// logged.
        /// </summary>
        void LogCwWsWebException(WebException ex)
        {
            string responseText = "";
            HttpWebResponse httpResponse = ex.Response as HttpWebResponse;
            if (httpResponse != null)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        responseText = reader.ReadToEnd();
                    }
                }
                catch { }
                Share.WriteLine($"ClearView-WS API (Retrive Data) failed. HTTP {(int)httpResponse.StatusCode} {httpResponse.StatusCode}: {responseText}", true);
            }
            else Share.WriteLine("ClearView-WS API (Retrive Data) failed: " + ex.Message, true);
        }

        /// <summary>
        /// Derives the API token with PBKDF2 over HMAC-SHA256. The passphrase is the password
        /// followed by the username, and the salt is the fixed constant followed by the RecID text.
        /// The same credentials therefore give a different token on each recorder, and any change
        /// to either credential changes the token.
        /// </summary>
        static string CreateCwWsAuthToken(string sftpUsername, string sftpPassword, string recId)
        {
            string passphrase = sftpPassword + sftpUsername;
            string saltText = CwWsTokenCompanySecret + recId;
            byte[] salt = Encoding.UTF8.GetBytes(saltText);
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(passphrase, salt, CwWsTokenIterations, System.Security.Cryptography.HashAlgorithmName.SHA256))
            {
                return ToLowerHex(pbkdf2.GetBytes(CwWsTokenBytes));
            }
        }

        /// <summary>
        /// Two lowercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0aff". The capacity is
        /// preset to the exact output length.
        /// </summary>
        static string ToLowerHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte value in bytes) sb.Append(value.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// Empty and whitespace-only values both count as missing and return the default; any other
        /// value is returned as read, untrimmed.
        /// </summary>
        string GetRecorderInfValueOrDefault(string key, string defaultValue)
        {
            string value = RecorderInf.GetValue(key);
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }
        /// <summary>
        /// CreateDirectory does nothing for folders that already exist and creates missing parents,
        /// so this can run on every start. The first failure returns 4, and the folders after it
        /// are not created.
        /// </summary>
        public int InitDirectories()
        {
            try
            {
                Directory.CreateDirectory(FDirDrvData);
                Directory.CreateDirectory(FDirPqData);
                Directory.CreateDirectory(FDirPqHarData);
                Directory.CreateDirectory(FDirPqVShortHarData);
                Directory.CreateDirectory(FDirPqShortHarData);
                Directory.CreateDirectory(FDirPqFlg);
                Directory.CreateDirectory(FDirPqRawFlg);
                Directory.CreateDirectory(FDirPqDailyFlg);
                Directory.CreateDirectory(FDirPqWeeklySum);
                Directory.CreateDirectory(FDirPqCustomeFlg);
                Directory.CreateDirectory(FDirPqReport);
                Directory.CreateDirectory(FDirPqDailyReport);
                Directory.CreateDirectory(FDirPqWeeklyReport);
            Directory.CreateDirectory(FDirPqComplianceReport);
                Directory.CreateDirectory(FDirPqDailyComplianceReport);
                Directory.CreateDirectory(FDirPqWeeklyComplianceReport);
                Directory.CreateDirectory(FDirPqdifData);
                Directory.CreateDirectory(FDirHelperDatBackup);
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc);
                return 4;
            }
            return 0;
        }
        public int InitPar()
        {
            try
            {
                // Loads the PAR record for this recorder from SetupPath. Any failure here or below
                // returns 6 and leaves Par as far as it got.
                Par = new PARecord(Share.SetupPath, Share.RecID);
                Par.ReadRec("");
                Par.SanitizeChassisDoPqFlag();

                // Quotes are trimmed from the station name because it appears in every report
                // title and in DataSourceName.
                Par.Rec.h.station = Share.TrimQuotes(Par.Rec.h.station);

                #region Check retention days
                // Each of these eight retention settings is raised to at least 2. With the +1 in
                // InitDataRetention, that keeps at least 3 daily files and, after weekly rounding,
                // at least 2 weekly files.
                if (Par.Rec.h.Daily3sPQDays < 2) Par.Rec.h.Daily3sPQDays = 2;
                if (Par.Rec.h.Daily10mPQDays < 2) Par.Rec.h.Daily10mPQDays = 2;
                if (Par.Rec.h.Weekly2hPQDays < 2) Par.Rec.h.Weekly2hPQDays = 2;
                if (Par.Rec.h.DailyPstPQDays < 2) Par.Rec.h.DailyPstPQDays = 2;
                if (Par.Rec.h.WeeklyPltPQDays < 2) Par.Rec.h.WeeklyPltPQDays = 2;
                if (Par.Rec.h.PQFlagDays < 2) Par.Rec.h.PQFlagDays = 2;
                if (Par.Rec.h.HarVShortPQDays < 2) Par.Rec.h.HarVShortPQDays = 2;
                if (Par.Rec.h.HarShortPQDays < 2) Par.Rec.h.HarShortPQDays = 2;
                #endregion
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc);
                return 6;
            }
            return 0;
        }
        /// <summary>
        /// Turns retention days into file counts for the Delete methods. Returns 1 if Par is not
        /// usable.
        /// </summary>
        public int InitDataRetention()
        {
            try
            {
                #region Init data retention
                // Daily file sets: one per day plus one, e.g. 30 days keeps 31.
                NFilesPQTr3s = Par.Rec.h.Daily3sPQDays + 1;
                NFilesPQTr10m = Par.Rec.h.Daily10mPQDays + 1;
                // Weekly file sets: days are rounded up to whole weeks, then one is added. E.g. 10
                // days gives (10 + 6) / 7 = 2 weeks and keeps 3 files, and 14 days also gives 3.
                NFilesPQTr2h = (Par.Rec.h.Weekly2hPQDays + 7 - 1) / 7 + 1;
                NFilesPQPst = Par.Rec.h.DailyPstPQDays + 1;
                NFilesPQPlt = (Par.Rec.h.WeeklyPltPQDays + 7 - 1) / 7 + 1;
                NFilesPQFlg = Par.Rec.h.PQFlagDays + 1;
                NFilesPQWeeklyFlg = (Par.Rec.h.PQWeeklyFlagDays + 7 - 1) / 7 + 1;

                // Harmonic files exist per channel, so the harmonic counts below scale with the
                // total number of harmonic trigger channels.
                int numHarPqCh = Par.GetTotalNPqHarTrCh();

                // E.g. 3 harmonic channels and 7 very-short days keep 3 × 8 = 24 daily harmonic
                // files; the weekly count uses the same week rounding as above.
                NFilesPQIHVShort = numHarPqCh * (Par.Rec.h.HarVShortPQDays + 1);
                NFilesPQIHShort = numHarPqCh * ((Par.Rec.h.HarShortPQDays + 7 - 1) / 7 + 1);
                NFilesPqdif = Par.Rec.h.PqdifDays + 1;
                #endregion
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc);
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Collects RVC triggers (trigger type 23) whose first analog index lies within nAnCh, and
        /// precomputes what PostProcessFaults needs per trigger. Without a trigger table it returns
        /// before touching the arrays. It always returns 0.
        /// </summary>
        public int InitRVC()
        {
            if (Par.Rec.t == null || Par.Rec.t.Length == 0) return 0;
            List<int> rvcTi = new List<int>(Par.Rec.t.Length);
            List<int> rvcAi = new List<int>(Par.Rec.t.Length);
            List<float> rvcSwell_p2 = new List<float>(Par.Rec.t.Length);
            List<float> rvcDip_p2 = new List<float>(Par.Rec.t.Length);
            List<int> rvcAnOffset = new List<int>(Par.Rec.t.Length);
            _nRVC = 0;

            for (int i = 0; i < Par.Rec.t.Length; i++)
            {
                if (Par.Rec.t[i].trigType != 23) continue;
                int ai = Par.Rec.t[i].ach_i[0];
                if (ai < 0 || ai >= Par.Rec.h.nAnCh) continue;

                // The dip and swell settings are scaled by pqVDin and squared, so
                // PostProcessFaults can compare a mean of squared samples directly, without a
                // square root. E.g. pqVDin 120 with swell 1.1 and dip 0.9 gives 132² = 17424 and
                // 108² = 11664.
                float DinV = Par.Rec.a[ai].pqVDin;
                float vS = Par.Rec.a[ai].pqVSwell * DinV;
                float vD = Par.Rec.a[ai].pqVDip * DinV;

                rvcTi.Add(i);
                rvcAi.Add(ai);
                rvcSwell_p2.Add(vS * vS);
                rvcDip_p2.Add(vD * vD);
                // A COMTRADE binary sample starts with a 4-byte sample number and a 4-byte time
                // stamp, followed by 2 bytes per analog. Analog 3 (0-based) therefore starts at
                // byte 14.
                rvcAnOffset.Add(8 + 2 * ai);
                _nRVC++;
            }

            _RvcTi = rvcTi.ToArray();
            _RvcAi = rvcAi.ToArray();
            _RvcSwell_p2 = rvcSwell_p2.ToArray();
            _RvcDip_p2 = rvcDip_p2.ToArray();
            _RvcAnOffset = rvcAnOffset.ToArray();
            return 0;
        }
        public int InitPqFlag()
        {
            try
            {
                // The three flag objects share the raw and daily flag folders; only
                // MainWeeklyPqFlag also gets the weekly summary folder. Returns 1 on any
                // exception.
                MainPqFlag = new PqFlag(Par, RecIdStr, FDirPqDailyFlg, FDirPqRawFlg, "");
                MainWeeklyPqFlag = new PqFlag(Par, RecIdStr, FDirPqDailyFlg, FDirPqRawFlg, FDirPqWeeklySum);
                CustomePqFlag = new PqFlag(Par, RecIdStr, FDirPqDailyFlg, FDirPqRawFlg, "");
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc);
                return 1;
            }
            return 0;
        }
        public int InitPqLineGroup()
        {
            try
            {
                // Fills PqLineAnCh, which InitHar indexes by analog channel, so this must run
                // before InitHar. Returns 1 on exception.
                Par.GetPqLineAnCh(ref PqLineAnCh);
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Fills one slot per harmonic trigger channel with names, T/A labels, limits and PQ-line
        /// grouping. It writes a summary to the console and a longer listing to
        /// DetailedHarmonicLimits. A slot whose channel is neither AC voltage nor AC current, or
        /// whose trigger type matches none of the cases, keeps an empty name so later loops skip
        /// it. On exception it prints what it has, records an error line and returns 1.
        /// </summary>
        public int InitHar()
        {
            DetailedHarmonicLimits = "";
            StringBuilder sb = new StringBuilder();
            StringBuilder sbDetailed = new StringBuilder();
            try
            {
                #region Init Harmonic FileName
                // With harmonic PQ off, NHarTrCh becomes 0 and the per-slot arrays are not
                // rebuilt, so all harmonic loops do nothing.
                if (!Par.Rec.h.IsDoPqHar)
                {
                    NHarTrCh = 0;
                    return 0;
                }

                // GetNPqHarTrCh also fills exclude with one entry per trigger channel. Triggers
                // with a negative entry are not counted, and slots go in trigger order to the
                // rest.
                NHarTrCh = Par.GetNPqHarTrCh(false, out int[] exclude);

                IdvHarNames = new string[NHarTrCh];
                IdvHarTi = new int[NHarTrCh];
                IdvHarTnStr = new string[NHarTrCh];
                IdvHarAi = new int[NHarTrCh];
                IdvHarAnStr = new string[NHarTrCh];
                HarLimitArray = new HarmonicLimits[NHarTrCh];

                HarLgViewDailyFilter = new string[NHarTrCh];
                HarLgViewWeeklyFilter = new string[NHarTrCh];
                HarLGroup = new string[NHarTrCh];
                HarLName = new string[NHarTrCh];

                if (NHarTrCh > 0)
                {
                    sb.AppendLine("");
                    sb.AppendLine("Individual Harmonic PQ recording channels:");
                }
                else
                {
                    Share.WriteLine("No Individual Harmonic PQ recording channels.");
                    return 0;
                }

                // faIndex selects the row of AppConst.PhaseName used for labels: row 1 when the
                // header's IsCBA flag is set, row 0 otherwise.
                int faIndex = Par.Rec.h.IsCBA ? 1 : 0;
                bool hasPqLine = Par.Rec.h.nPqLines > 0;
                // iHarTrCh advances for each accepted trigger, including the ones blanked for
                // errors. A trigger skipped for an out-of-range analog index takes no slot, so
                // unused slots at the end stay null, which the IsNullOrEmpty checks also skip.
                for (int tri = 0, iHarTrCh = 0; tri < Par.Rec.h.nTrCh; tri++)
                {
                    if (exclude[tri] < 0) continue;
                    int ai = Par.Rec.t[tri].ach_i[0];
                    if (ai < 0 || ai >= Par.Rec.h.nAnCh) continue;

                    #region Init
                    IdvHarTi[iHarTrCh] = tri;
                    IdvHarTnStr[iHarTrCh] = string.Format("T{0}", tri + 1);
                    IdvHarAi[iHarTrCh] = ai;
                    IdvHarAnStr[iHarTrCh] = string.Format("A{0}", IdvHarAi[iHarTrCh] + 1);

                    int busVoltRms;
                    // As the checks below read the result, it is the bus voltage in volts, -1 for
                    // a current channel and lower values for other channel types. Rounding comes
                    // first, so -1.4 counts as current and -1.6 as neither.
                    double aiMinRms = Par.GetAcBusVolt(IdvHarAi[iHarTrCh], out busVoltRms);
                    aiMinRms = Math.Round(aiMinRms, 0, MidpointRounding.AwayFromZero);
                    if (aiMinRms < -1.5)
                    {
                        sb.AppendLine("  " + IdvHarTnStr[iHarTrCh] + IdvHarAnStr[iHarTrCh] + " is not v(Vac) or c(Aac). No post processing.");
                        sbDetailed.Append(">>" + IdvHarTnStr[iHarTrCh] + IdvHarAnStr[iHarTrCh] + " is not v(Vac) or c(Aac). No post processing.");
                        IdvHarNames[iHarTrCh] = "";
                        IdvHarTnStr[iHarTrCh] = "";
                        IdvHarAnStr[iHarTrCh] = "";
                        iHarTrCh++;
                        continue;
                    }
                    if (aiMinRms < 0) // c(Aac)
                    {
                        // A current channel has no bus voltage of its own, so the trigger's MinRms
                        // is used, read as kV and scaled to volts. E.g. 13.8 becomes 13800 and
                        // prints as "13.800 kV".
                        aiMinRms = Par.Rec.t[tri].MinRms * 1000d;
                        sb.Append(string.Format("  {0}{1} c(Aac) bus voltage is {2:F3} kV:", IdvHarTnStr[iHarTrCh], IdvHarAnStr[iHarTrCh], aiMinRms / 1000d));
                        sbDetailed.Append(string.Format(">>{0}{1} c(Aac) bus voltage is {2:F3} kV:", IdvHarTnStr[iHarTrCh], IdvHarAnStr[iHarTrCh], aiMinRms / 1000d));
                    }
                    else
                    {
                        sb.Append(string.Format("  {0}{1} bus voltage is {2:F3} kV:", IdvHarTnStr[iHarTrCh], IdvHarAnStr[iHarTrCh], aiMinRms / 1000d));
                        sbDetailed.Append(string.Format(">>{0}{1} bus voltage is {2:F3} kV:", IdvHarTnStr[iHarTrCh], IdvHarAnStr[iHarTrCh], aiMinRms / 1000d));
                    }
                    if (Par.Rec.pql != null)
                    {
                        int x = PqLineAnCh[ai].X;
                        if (x > 0)
                        {
                            int y = PqLineAnCh[ai].Y;
                            if (y < 3 && Par.Rec.pql[x - 1].IsLL) y += 9;
                            HarLGroup[iHarTrCh] = string.Format("{0}{1}", x, AppConst.PhaseName[faIndex, y]);
                            HarLName[iHarTrCh] = Par.Rec.pql[x - 1].LineName;
                        }
                    }
                    #endregion

                    #region Init filename - R12T3A4
                    // These trigger types get harmonic post-processing: 6 and 7 are THD, 24 is TRD
                    // and 25 is TDD. Each gets its own name prefix (IHR, RIHR, DIHR), whose first
                    // letter later decides the harmonic type and the PQDIF characteristic.
                    const short PROC_HARMONIC_THD_1 = 6;
                    const short PROC_HARMONIC_THD_2 = 7;
                    const short PROC_HARMONIC_TRD = 24;
                    const short PROC_HARMONIC_TDD = 25;
                    switch (Par.Rec.t[tri].trigType)
                    {
                        // THD, IEEE519
                        case PROC_HARMONIC_THD_1:
                        case PROC_HARMONIC_THD_2:
                            #region Init filename - T3A4
                            IdvHarNames[iHarTrCh] = "IHR" + RecIdStr + IdvHarTnStr[iHarTrCh] + IdvHarAnStr[iHarTrCh];
                            // Only AC voltage channels get IEEE 519 THD limits, built from the bus
                            // voltage. An AC current THD channel gets a NoStandard limit object,
                            // and its "Unsupported standard type." error is expected, so it is
                            // reported as "no applicable standard" rather than as an error.
                            if (Par.Rec.a[IdvHarAi[iHarTrCh]].vcflag == 'v')
                            {
                                HarLimitArray[iHarTrCh] = new HarmonicLimits(true, StandardType.IEEE519, aiMinRms);
                                if (HarLimitArray[iHarTrCh].Err != "")
                                {
                                    sb.AppendLine(" Error: " + HarLimitArray[iHarTrCh].Err);
                                    sbDetailed.AppendLine(" Error: " + HarLimitArray[iHarTrCh].Err);
                                }
                                else
                                {
                                    sb.AppendLine(" Use IEEE519 THD limits for voltage channel.");
                                    sbDetailed.AppendLine(" Use IEEE519 THD limits for voltage channel.");
                                    sbDetailed.AppendLine("    Daily 99%:");
                                    // Limits are stored as fractions and printed as percent.
                                    // IndividualHarmonic[0] is the limit at index 0 (order 2), and
                                    // this listing shows it as the one value for h02 to h50.
                                    sbDetailed.AppendLine(string.Format("      THD: {0:F1}%", HarLimitArray[iHarTrCh].Ieee519P99Daily.Distortion * 100));
                                    sbDetailed.AppendLine(string.Format("      h02 - h50: {0:0.0}%", HarLimitArray[iHarTrCh].Ieee519P99Daily.IndividualHarmonic[0] * 100));
                                    sbDetailed.AppendLine("    Weekly 95%:");
                                    sbDetailed.AppendLine(string.Format("      THD: {0:F1}%", HarLimitArray[iHarTrCh].Ieee519P95Weekly.Distortion * 100));
                                    sbDetailed.AppendLine(string.Format("      h02 - h50: {0:0.0}%", HarLimitArray[iHarTrCh].Ieee519P95Weekly.IndividualHarmonic[0] * 100));
                                }
                                if (!string.IsNullOrEmpty(HarLGroup[iHarTrCh]))
                                {
                                    HarLgViewDailyFilter[iHarTrCh] = "-9,-1,1,1,1,-1,5";
                                    HarLgViewWeeklyFilter[iHarTrCh] = "-9,-1,1,1,1,-1,5,-1,7,7,7,-1,11";
                                }
                            }
                            else if (Par.Rec.a[IdvHarAi[iHarTrCh]].vcflag == 'c')
                            {
                                HarLimitArray[iHarTrCh] = new HarmonicLimits(false, StandardType.NoStandard, 0);
                                if (HarLimitArray[iHarTrCh].Err != "" && !HarLimitArray[iHarTrCh].Err.Contains("Unsupported standard type."))
                                {
                                    sb.AppendLine(" Error: " + HarLimitArray[iHarTrCh].Err);
                                    sbDetailed.AppendLine(" Error: " + HarLimitArray[iHarTrCh].Err);
                                }
                                else
                                {
                                    sb.AppendLine(" No applicable standard for THD on AC current channels.");
                                    sbDetailed.AppendLine(" No applicable standard for THD on AC current channels.");
                                }
                            }
                            else
                            {
                                sb.AppendLine(" Error: " + IdvHarTnStr[iHarTrCh] + IdvHarAnStr[iHarTrCh] + "is not v(Vac) or c(Aac). No post processing. Please contact Contoso Support.");
                                sbDetailed.AppendLine(" Error: " + IdvHarTnStr[iHarTrCh] + IdvHarAnStr[iHarTrCh] + "is not v(Vac) or c(Aac). No post processing. Please contact Contoso Support.");
                                IdvHarNames[iHarTrCh] = "";
                                IdvHarTnStr[iHarTrCh] = "";
                                IdvHarAnStr[iHarTrCh] = "";
                                iHarTrCh++;
                                continue;
                            }
                            #endregion
                            break;

                        // TRD, IEEE2800
                        case PROC_HARMONIC_TRD:
                            IdvHarNames[iHarTrCh] = "RIHR" + RecIdStr + IdvHarTnStr[iHarTrCh] + IdvHarAnStr[iHarTrCh];
                            // TRD limits take the bus voltage only, and the first argument is
                            // false here as it is for current channels.
                            HarLimitArray[iHarTrCh] = new HarmonicLimits(false, StandardType.IEEE2800, aiMinRms);
                            if (HarLimitArray[iHarTrCh].Err != "")
                            {
                                sb.AppendLine(" Error: " + HarLimitArray[iHarTrCh].Err);
                                sbDetailed.AppendLine(" Error: " + HarLimitArray[iHarTrCh].Err);
                            }
                            else
                            {
                                sb.AppendLine(" Use IEEE2800 TRD limits.");
                                sbDetailed.AppendLine(" Use IEEE2800 TRD limits.");
                                sbDetailed.AppendLine(string.Format("    TRD: {0:F1}%", HarLimitArray[iHarTrCh].Ieee2800Limits.Distortion * 100));
                                // Index i holds order i + 2, so indices 0-8 print h02-h10 one by
                                // one, and indices 9 and 15 stand for the h11-h16 and h17-h50
                                // bands.
                                for (int i = 0; i < 9; i++)
                                    sbDetailed.AppendLine(string.Format("    h{0:D2}: {1:F2}%", i + 2, HarLimitArray[iHarTrCh].Ieee2800Limits.IndividualHarmonic[i] * 100));
                                sbDetailed.AppendLine(string.Format("    h11 - h16: {0:F2}%", HarLimitArray[iHarTrCh].Ieee2800Limits.IndividualHarmonic[9] * 100));
                                sbDetailed.AppendLine(string.Format("    h17 - h50: {0:F2}%", HarLimitArray[iHarTrCh].Ieee2800Limits.IndividualHarmonic[15] * 100));
                            }
                            if (!string.IsNullOrEmpty(HarLGroup[iHarTrCh]))
                            {
                                HarLgViewDailyFilter[iHarTrCh] = "-9,-1,1,1,1,1";
                                HarLgViewWeeklyFilter[iHarTrCh] = "-9,-1,1,1,1,1,-1,6,6,6";
                            }
                            break;

                        // TDD, IEEE519
                        case PROC_HARMONIC_TDD:
                            {
                                IdvHarNames[iHarTrCh] = "DIHR" + RecIdStr + IdvHarTnStr[iHarTrCh] + IdvHarAnStr[iHarTrCh];
                                string limitRange = "";
                                // busVoltRms here is the PQ-line index that GetAcBusVolt gave
                                // back. When it names a generation line, the generator TDD limits
                                // apply. Otherwise the channel's I_SC / I_L ratio selects the
                                // limit range, e.g. 500 / 25 prints "20".
                                if (busVoltRms >= 0 && Par.Rec.pql[busVoltRms].IsGen)
                                {
                                    limitRange = " Use IEEE519 TDD limits for power generation facilities.";
                                    HarLimitArray[iHarTrCh] = new HarmonicLimits(false, StandardType.IEEE519, aiMinRms);
                                }
                                else
                                {
                                    float aiIsc = Par.Rec.a[IdvHarAi[iHarTrCh]].I_SC;
                                    float aiIl = Par.Rec.a[IdvHarAi[iHarTrCh]].I_Load;
                                    limitRange = string.Format(" Use IEEE519 TDD limits for none power generation facilities: I_SC/I_L={0:F0}", aiIsc / aiIl);
                                    HarLimitArray[iHarTrCh] = new HarmonicLimits(false, StandardType.IEEE519, aiMinRms, aiIsc, aiIl);
                                }
                                if (HarLimitArray[iHarTrCh].Err != "")
                                {
                                    sb.AppendLine(" Error: " + HarLimitArray[iHarTrCh].Err);
                                    sbDetailed.AppendLine(" Error: " + HarLimitArray[iHarTrCh].Err);
                                }
                                else
                                {
                                    sb.AppendLine(limitRange);
                                    sbDetailed.AppendLine(limitRange);
                                    sbDetailed.AppendLine("    Daily 99%:");
                                    sbDetailed.AppendLine(string.Format("      TDD: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Daily.Distortion * 100));
                                    for (int i = 0; i < 9; i++)
                                        sbDetailed.AppendLine(string.Format("      h{0:D2}: {1:F2}%", i + 2, HarLimitArray[iHarTrCh].Ieee519P99Daily.IndividualHarmonic[i] * 100));
                                    sbDetailed.AppendLine(string.Format("      h11 - h16: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Daily.IndividualHarmonic[9] * 100));
                                    // Indices 15, 21 and 33 are the first orders (17, 23, 35) of
                                    // the h17-h22, h23-h34 and h35-h50 bands, since order equals
                                    // index + 2.
                                    sbDetailed.AppendLine(string.Format("      h17 - h22: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Daily.IndividualHarmonic[15] * 100));
                                    sbDetailed.AppendLine(string.Format("      h23 - h34: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Daily.IndividualHarmonic[21] * 100));
                                    sbDetailed.AppendLine(string.Format("      h35 - h50: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Daily.IndividualHarmonic[33] * 100));
                                    sbDetailed.AppendLine("    Weekly 99%:");
                                    sbDetailed.AppendLine(string.Format("      TDD: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Weekly.Distortion * 100));
                                    for (int i = 0; i < 9; i++)
                                        sbDetailed.AppendLine(string.Format("      h{0:D2}: {1:F2}%", i + 2, HarLimitArray[iHarTrCh].Ieee519P99Weekly.IndividualHarmonic[i] * 100));
                                    sbDetailed.AppendLine(string.Format("      h11 - h16: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Weekly.IndividualHarmonic[9] * 100));
                                    sbDetailed.AppendLine(string.Format("      h17 - h22: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Weekly.IndividualHarmonic[15] * 100));
                                    sbDetailed.AppendLine(string.Format("      h23 - h34: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Weekly.IndividualHarmonic[21] * 100));
                                    sbDetailed.AppendLine(string.Format("      h35 - h50: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P99Weekly.IndividualHarmonic[33] * 100));
                                    sbDetailed.AppendLine("    Weekly 95%:");
                                    sbDetailed.AppendLine(string.Format("      TDD: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P95Weekly.Distortion * 100));
                                    for (int i = 0; i < 9; i++)
                                        sbDetailed.AppendLine(string.Format("      h{0:D2}: {1:F2}%", i + 2, HarLimitArray[iHarTrCh].Ieee519P95Weekly.IndividualHarmonic[i] * 100));
                                    sbDetailed.AppendLine(string.Format("      h11 - h16: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P95Weekly.IndividualHarmonic[9] * 100));
                                    sbDetailed.AppendLine(string.Format("      h17 - h22: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P95Weekly.IndividualHarmonic[15] * 100));
                                    sbDetailed.AppendLine(string.Format("      h23 - h34: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P95Weekly.IndividualHarmonic[21] * 100));
                                    sbDetailed.AppendLine(string.Format("      h35 - h50: {0:F2}%", HarLimitArray[iHarTrCh].Ieee519P95Weekly.IndividualHarmonic[33] * 100));
                                }
                                if (!string.IsNullOrEmpty(HarLGroup[iHarTrCh]))
                                {
                                    HarLgViewDailyFilter[iHarTrCh] = "-9,-1,1,1,1,-1,5";
                                    HarLgViewWeeklyFilter[iHarTrCh] = "-9,-1,1,1,1,-1,5,5,5,-1,9,-1,11,11,11,-1,15";
                                }
                            }
                            break;

                        // A trigger counted as harmonic but of none of the four types gets no
                        // limits and an empty name, so no files or reports are produced for it.
                        default:
                            // No limit
                            sb.AppendLine(" Error: PAR harmonic trigger mismatch for " + IdvHarTnStr[iHarTrCh] + IdvHarAnStr[iHarTrCh] + ". Please contact Contoso Support.");
                            sbDetailed.AppendLine(" Error: PAR harmonic trigger mismatch for " + IdvHarTnStr[iHarTrCh] + IdvHarAnStr[iHarTrCh] + ". Please contact Contoso Support.");
                            IdvHarNames[iHarTrCh] = "";
                            IdvHarTnStr[iHarTrCh] = "";
                            IdvHarAnStr[iHarTrCh] = "";
                            iHarTrCh++;
                            continue;
                    }
                    #endregion
                    iHarTrCh++;
                }
                #endregion

                // Strip any trailing CRLF so the console never gets a stray blank line after the table.
                if (sb.Length >= Environment.NewLine.Length)
                {
                    sb.Length -= Environment.NewLine.Length;
                }
                // The console gets the short table, while the detailed listing, with every band
                // limit, stays in DetailedHarmonicLimits for other readers.
                Share.WriteLine(sb.ToString());

                DetailedHarmonicLimits = sbDetailed.ToString();
            }
            catch (Exception exc)
            {
                // On failure the partial table is still printed and the detailed text gets an
                // error line, so the output shows how far processing got before returning 1.
                if (sb.Length >= Environment.NewLine.Length)
                {
                    sb.Length -= Environment.NewLine.Length;
                }
                Share.WriteLine(sb.ToString());
                sbDetailed.AppendLine("Error: Process ended with Exception!");

                DetailedHarmonicLimits = sbDetailed.ToString();
                Share.WriteExceptionMessage(exc);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// With AutoPQDIF off, every map is cleared and DataSourceName emptied. With it on,
        /// DataSourceName is set, and the trigger, flicker and harmonic maps are built only when
        /// continuous PQ data is enabled. Returns 1 on exception.
        /// </summary>
        public int InitPqdif()
        {
            try
            {
                #region init Pqdif
                if (!Par.Rec.h.AutoPQDIF)
                {
                    DataSourceName = "";
                    CmtrPqdTrChannelMap = null;
                    CmtrPqdTrPhase = null;
                    CmtrPqdTrQuantityMeasured = null;
                    CmtrPqdTrQuantityUnits = null;
                    CmtrPqdTrQuantityCharacteristicID = null;
                    CmtrPqdTrNeedMultipleForPercent = null;
                    CmtrPqdFkrChannelMap = null;
                    CmtrPqdFkrPhase = null;
                    CmtrPqdHarChannelMap_All = null;
                    CmtrPqdHarQuantityCharacteristicID_All = null;
                    CmtrPqdHarPhase = null;
                    CmtrPqdHarQuantityMeasured = null;
                    CmtrPqdHarQuantityCharacteristicID = null;
                }
                else
                {
                    DataSourceName = "Contoso Recorder" + RecIdStr + " - " + Par.Rec.h.station;


                    if (Par.Rec.h.IsContPQData)
                    {
                        #region Init PQDIF Trigger Channel Mapping
                        // Triggers are stored grouped by chassis. NTrAtDSP gives each chassis's
                        // count; tr walks the global trigger table across all chassis, while n
                        // counts only triggers on chassis with DoPq. E.g. counts 4 and 3 with only
                        // the second chassis doing PQ map n = 0..2 to triggers 4..6.
                        int nTrigCh = Par.GetNPqTrCh();
                        CmtrPqdTrChannelMap = new int[nTrigCh];
                        CmtrPqdTrPhase = new Phase[nTrigCh];
                        CmtrPqdTrQuantityMeasured = new QuantityMeasured[nTrigCh];
                        CmtrPqdTrQuantityUnits = new QuantityUnits[nTrigCh];
                        CmtrPqdTrQuantityCharacteristicID = new Guid[nTrigCh];
                        CmtrPqdTrNeedMultipleForPercent = new bool[nTrigCh];
                        for (int c = 0, tr = 0, n = 0; c < Par.Rec.h.NChassis && n < nTrigCh; c++)
                        {
                            int j = Par.NTrAtDSP(c);
                            if (Par.Rec.c[c].DoPq)
                            {
                                for (int k = 0; k < j; k++, tr++)
                                {
                                    STrigRec t = Par.Rec.t[tr];
                                    Phase phase = Phase.None;
                                    QuantityMeasured quantityMeasured = QuantityMeasured.None;
                                    QuantityUnits quantityUnits = QuantityUnits.None;
                                    Guid quantityCharacteristicID = QuantityCharacteristic.None;
                                    // needMultipleForPercent is set below for the harmonic, THD,
                                    // TRD, TDD and imbalance quantities; RVC is also in percent
                                    // but leaves it false.
                                    bool needMultipleForPercent = false;
                                    // Each DSP process type sets phase, quantity, unit and
                                    // characteristic for its PQDIF series. Types without a case,
                                    // including NONE and NPROC, keep the None defaults but still
                                    // take their map slot.
                                    switch ((ENUM_DSP_PROC)t.trigType)
                                    {
                                        case ENUM_DSP_PROC.DSP_PROC_RMS:
                                            {
                                                // RMS need to know phasor channel
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                // GetGsfPqdifPhase reads the phase text of the
                                                // trigger's first analog channel and reports through
                                                // isVolt whether it is a voltage channel, which
                                                // decides between volts and amps here.
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out bool isVolt);
                                                if (isVolt)
                                                {
                                                    quantityMeasured = QuantityMeasured.Voltage;
                                                    quantityUnits = QuantityUnits.Volts;
                                                }
                                                else
                                                {
                                                    quantityMeasured = QuantityMeasured.Current;
                                                    quantityUnits = QuantityUnits.Amps;
                                                }
                                                quantityCharacteristicID = QuantityCharacteristic.RMS;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_RVC:
                                            {
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out _);
                                                quantityMeasured = QuantityMeasured.Voltage;
                                                quantityUnits = QuantityUnits.Percent;
                                                quantityCharacteristicID = QuantityCharacteristic.RMS;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_HZ_STEP:
                                        case ENUM_DSP_PROC.DSP_PROC_HZ:
                                        case ENUM_DSP_PROC.DSP_PROC_HZ_SIGN:
                                            {
                                                // Hz step/ Hz, need to know phasor channel
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out bool isVolt);
                                                quantityMeasured = isVolt ? QuantityMeasured.Voltage : QuantityMeasured.Current;
                                                quantityUnits = QuantityUnits.Hertz;
                                                quantityCharacteristicID = QuantityCharacteristic.Frequency;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_MAX_HARMONIC:
                                            {
                                                // Harmonic need to know phasor channel
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out bool isVolt);
                                                quantityMeasured = isVolt ? QuantityMeasured.Voltage : QuantityMeasured.Current;
                                                quantityUnits = QuantityUnits.Percent;
                                                quantityCharacteristicID = QuantityCharacteristic.HRMS;
                                                needMultipleForPercent = true;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_THD:
                                            {
                                                // THD need to know phasor channel
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out bool isVolt);
                                                quantityMeasured = isVolt ? QuantityMeasured.Voltage : QuantityMeasured.Current;
                                                quantityUnits = QuantityUnits.Percent;
                                                quantityCharacteristicID = QuantityCharacteristic.TotalTHD;
                                                needMultipleForPercent = true;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_TRD:
                                            {
                                                // TRD need to know phasor channel
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out _);
                                                quantityMeasured = QuantityMeasured.Current;
                                                quantityUnits = QuantityUnits.Percent;
                                                quantityCharacteristicID = QuantityCharacteristic.TDD;
                                                needMultipleForPercent = true;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_TDD:
                                            {
                                                // TDD need to know phasor channel
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out _);
                                                quantityMeasured = QuantityMeasured.Current;
                                                quantityUnits = QuantityUnits.Percent;
                                                quantityCharacteristicID = QuantityCharacteristic.TDD;
                                                needMultipleForPercent = true;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_1PH_W:
                                            {
                                                // Power need to know phasor channel
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out _);
                                                quantityMeasured = QuantityMeasured.Power;
                                                quantityUnits = QuantityUnits.Watts;
                                                quantityCharacteristicID = QuantityCharacteristic.P;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_3PH_W:
                                        case ENUM_DSP_PROC.DSP_PROC_GEN_W:
                                            {
                                                // Three-phase and generator totals have no single
                                                // source channel, so they use Phase.Total without
                                                // reading any analog's phase text.
                                                phase = Phase.Total;
                                                quantityMeasured = QuantityMeasured.Power;
                                                quantityUnits = QuantityUnits.Watts;
                                                quantityCharacteristicID = QuantityCharacteristic.P;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_1PH_VR:
                                            {
                                                // Power need to know phasor channel
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out _);
                                                quantityMeasured = QuantityMeasured.Power;
                                                quantityUnits = QuantityUnits.Vars;
                                                quantityCharacteristicID = QuantityCharacteristic.Q;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_3PH_VR:
                                        case ENUM_DSP_PROC.DSP_PROC_GEN_VR:
                                            {
                                                phase = Phase.Total;
                                                quantityMeasured = QuantityMeasured.Power;
                                                quantityUnits = QuantityUnits.Vars;
                                                quantityCharacteristicID = QuantityCharacteristic.Q;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_1PH_PF:
                                            {
                                                // Power Factor need to know phasor channel
                                                string channelNameStr = Par.Rec.a[t.ach_i[0]].phase;
                                                phase = ComtradeToPqdifConverter.GetGsfPqdifPhase(channelNameStr, out _);
                                                quantityMeasured = QuantityMeasured.Power;
                                                quantityUnits = QuantityUnits.None;
                                                quantityCharacteristicID = QuantityCharacteristic.PF;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_3PH_PF:
                                        case ENUM_DSP_PROC.DSP_PROC_GEN_PF:
                                            {
                                                phase = Phase.Total;
                                                quantityMeasured = QuantityMeasured.Power;
                                                quantityUnits = QuantityUnits.None;
                                                quantityCharacteristicID = QuantityCharacteristic.PF;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_ZSEQ:
                                            {
                                                phase = Phase.ZeroSequence;
                                                quantityMeasured = QuantityMeasured.Voltage;
                                                quantityUnits = QuantityUnits.Volts;
                                                quantityCharacteristicID = QuantityCharacteristic.SZero;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_PSEQ:
                                            {
                                                phase = Phase.PositiveSequence;
                                                quantityMeasured = QuantityMeasured.Voltage;
                                                quantityUnits = QuantityUnits.Volts;
                                                quantityCharacteristicID = QuantityCharacteristic.SPos;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_NSEQ:
                                            {
                                                phase = Phase.NegativeSequence;
                                                quantityMeasured = QuantityMeasured.Voltage;
                                                quantityUnits = QuantityUnits.Volts;
                                                quantityCharacteristicID = QuantityCharacteristic.SNeg;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_IMBALANCE:
                                            {
                                                // Imbalance uses the negative-sequence phase with
                                                // the S2S1 characteristic in percent.
                                                phase = Phase.NegativeSequence;
                                                quantityMeasured = QuantityMeasured.Voltage;
                                                quantityUnits = QuantityUnits.Percent;
                                                quantityCharacteristicID = QuantityCharacteristic.S2S1;
                                                needMultipleForPercent = true;
                                            }
                                            break;
                                        case ENUM_DSP_PROC.DSP_PROC_NONE:
                                        case ENUM_DSP_PROC.DSP_PROC_NPROC:
                                            // Not used, can't to anything beside set the values to none
                                            break;
                                    }
                                    // Slot n records the global trigger index it stands for, plus
                                    // its PQDIF description. ConvertPqdif passes these arrays as
                                    // they stand for all three trend files.
                                    CmtrPqdTrChannelMap[n] = tr;
                                    CmtrPqdTrPhase[n] = phase;
                                    CmtrPqdTrQuantityMeasured[n] = quantityMeasured;
                                    CmtrPqdTrQuantityUnits[n] = quantityUnits;
                                    CmtrPqdTrQuantityCharacteristicID[n] = quantityCharacteristicID;
                                    CmtrPqdTrNeedMultipleForPercent[n] = needMultipleForPercent;
                                    n++;
                                }
                            }
                            else
                                tr += j;
                        }
                        #endregion
                        #region Init PQDIF Flicker Channel Mapping
                        // The flicker arrays are sized by GetNPqFlickerCh and filled in analog
                        // order with the channels whose unit is "V" and that have doPst set.
                        int nFlickerCh = Par.GetNPqFlickerCh();
                        CmtrPqdFkrChannelMap = new int[nFlickerCh];
                        CmtrPqdFkrPhase = new Phase[nFlickerCh];
                        int numAnalogCh = Par.Rec.h.nAnCh;
                        for (int a = 0, fkr = 0; a < numAnalogCh; a++)
                        {
                            // Only voltage Ch has Pst and PLT now
                            if (Par.AnUnit(a) == "V" && Par.Rec.a[a].doPst)
                            {
                                CmtrPqdFkrChannelMap[fkr] = a;
                                CmtrPqdFkrPhase[fkr] = ComtradeToPqdifConverter.GetGsfPqdifPhase(Par.Rec.a[a].phase, out _);
                                fkr++;
                            }
                        }
                        #endregion
                        #region Init PQDIF harmonic channel mapping
                        // A harmonic file has 50 data columns. The setup below maps output
                        // positions 1-49 to columns 0-48 with the HRMS characteristic, and
                        // position 0 to column 49 with a total characteristic. E.g. position 5
                        // reads column 4. ConvertPqdif replaces position 0's characteristic for
                        // each channel.
                        CmtrPqdHarChannelMap_All = new int[50];
                        CmtrPqdHarQuantityCharacteristicID_All = new Guid[50];
                        CmtrPqdHarPhase = new Phase[NHarTrCh];
                        CmtrPqdHarQuantityMeasured = new QuantityMeasured[NHarTrCh];
                        CmtrPqdHarQuantityCharacteristicID = new Guid[NHarTrCh];
                        for (int i = 0; i < 49; i++)
                        {
                            CmtrPqdHarChannelMap_All[i + 1] = i;
                            CmtrPqdHarQuantityCharacteristicID_All[i + 1] = QuantityCharacteristic.HRMS;
                        }
                        CmtrPqdHarChannelMap_All[0] = 49;
                        CmtrPqdHarQuantityCharacteristicID_All[0] = QuantityCharacteristic.TotalTHD;

                        for (int i = 0; i < NHarTrCh; i++)
                        {
                            // Blank slots left by InitHar get no phase or characteristic; their
                            // entries keep default values.
                            if (string.IsNullOrEmpty(IdvHarNames[i])) continue;
                            CmtrPqdHarPhase[i] = ComtradeToPqdifConverter.GetGsfPqdifPhase(Par.Rec.a[IdvHarAi[i]].phase, out bool isVolt);
                            if (isVolt) CmtrPqdHarQuantityMeasured[i] = QuantityMeasured.Voltage;
                            else CmtrPqdHarQuantityMeasured[i] = QuantityMeasured.Current;
                            // The characteristic comes from the first letter of the name: I, R or
                            // D for the IHR, RIHR and DIHR prefixes set in InitHar.
                            CmtrPqdHarQuantityCharacteristicID[i] = ComtradeToPqdifConverter.GetGsfPqdifHarmonicQuantityCharacteristicID(IdvHarNames[i][0]);
                        }
                        #endregion
                    }
                }
                #endregion
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc);
                return 1;
            }
            return 0;
        }

        public bool IsCompatibilityMode()
        {
            return File.Exists(FPathCompatibility);
        }
        public void DeleteOldPqFlagFiles()
        {
            #region Delete old Pq Flag files
            // RVC flag files share the raw-flag folder and retention count with the raw flags; the
            // weekly summaries keep their own week-based count.
            Share.DeleteOldFiles(FDirPqRawFlg, FPatternPqRawFlg, NFilesPQFlg);
            Share.DeleteOldFiles(FDirPqRawFlg, FPatternRvcFlag, NFilesPQFlg);
            Share.DeleteOldFiles(FDirPqDailyFlg, FPatternPqDailyFlg, NFilesPQFlg);
            Share.DeleteOldFiles(FDirPqWeeklySum, FPatternPqWeeklyFlg, NFilesPQWeeklyFlg);
            #endregion
        }
        public void DeleteIHarFiles()
        {
            #region Delete I. Harmonic files
            // These counts already include the number of harmonic channels, since every channel
            // has its own file for each period.
            Share.DeleteOldComtradeFiles(FDirPqVShortHarData, FPatternVSTH, NFilesPQIHVShort);
            Share.DeleteOldComtradeFiles(FDirPqShortHarData, FPatternSTH, NFilesPQIHShort);
            #endregion
        }
        public void DeleteOldPqFiles()
        {
            #region Delete old PQ files
            // Trend and flicker files from PQData are pruned by their patterns; each daily/weekly
            // pair is told apart by its suffix.
            Share.DeleteOldComtradeFiles(FDirPqData, FPatternPq3s, NFilesPQTr3s);
            Share.DeleteOldComtradeFiles(FDirPqData, FPatternPq10m, NFilesPQTr10m);
            Share.DeleteOldComtradeFiles(FDirPqData, FPatternPq2h, NFilesPQTr2h);
            Share.DeleteOldComtradeFiles(FDirPqData, FPatternPqPst, NFilesPQPst);
            Share.DeleteOldComtradeFiles(FDirPqData, FPatternPqPlt, NFilesPQPlt);
            // With AutoPQDIF on, the PQDIF folder is pruned with the same patterns and counts as
            // the trend files, plus the daily PQDIF pattern with its own count.
            if (Par.Rec.h.AutoPQDIF)
            {
                Share.DeleteOldPqdifFiles(FDirPqdifData, FPatternPq3s, NFilesPQTr3s);
                Share.DeleteOldPqdifFiles(FDirPqdifData, FPatternPq10m, NFilesPQTr10m);
                Share.DeleteOldPqdifFiles(FDirPqdifData, FPatternPq2h, NFilesPQTr2h);
                Share.DeleteOldPqdifFiles(FDirPqdifData, FPatternPqPst, NFilesPQPst);
                Share.DeleteOldPqdifFiles(FDirPqdifData, FPatternPqPlt, NFilesPQPlt);
                Share.DeleteOldPqdifFiles(FDirPqdifData, FPatternPqdif, NFilesPqdif);
            }
            #endregion
        }
        /// <summary>
        /// Writes one entry listing the six processes with the most private memory. A process whose
        /// size cannot be read at listing time is logged and left out.
        /// </summary>
        public void SnapShotMemoryUsage(CTrace memoryTrace)
        {
            Process[] allProcesses = Process.GetProcesses();

            // Get the 6 processes with the highest memory usage.
            Process[] topMemoryProcesses = allProcesses
                .OrderByDescending(p => p.PrivateMemorySize64)
                .Take(6)
                .ToArray();

            string mData = "Memory Snapshot:";
            foreach (Process process in topMemoryProcesses)
            {
                try
                {
                    // Sizes are shown in whole MiB by integer division, e.g. 157,286,400 bytes
                    // gives 150 MB.
                    mData += Environment.NewLine + "    " + (process.PrivateMemorySize64 / (1024L * 1024L)).ToString() + " MB, " + process.ProcessName;
                }
                catch (Exception ex)
                {
                    Share.WriteExceptionMessage(ex, "get RAM of " + process.ProcessName);
                }
            }

            memoryTrace.Add(mData);
        }
        /// <summary>
        /// Processes yesterday's harmonics per slot. It adds yesterday's 144 ten-minute values to
        /// this week's short-time file and writes yesterday's 99th percentiles into the year's
        /// daily-percentile file. It also adds sections to the daily VST and compliance reports. A
        /// slot missing its daily cfg or dat, or whose cfg conversion fails, is skipped, and an
        /// exception affects only that slot. isFailCompliance becomes true when any slot's
        /// compliance result does not start with 'P'.
        /// </summary>
        public void ProcessHarmonic_Daily(CPqDateTime pqDateTime, out bool isFailCompliance)
        {
            isFailCompliance = false;

            string specificFileNameToday = pqDateTime.DateStrYesterday;
            string specificFileNameStart = pqDateTime.DateStrStartOfYear;
            string yearStr = pqDateTime.TYesterday.ToString("01/01/yyyy");            // Band for the report ===== [January 1st, Yesterday]
            string latestWeeklyStr = pqDateTime.TLastSunday.ToString("dd/MM/yyyy");   // Band for the report ===== [Last Sunday, Yesterday]
            string dateStrDayOfYesterday = pqDateTime.TYesterday.ToString("MM/dd/yyyy");

            // Daily reports are named by yesterday's date. MakeReportVSTHW later looks for exactly
            // this VShortHarDailyReport name on each of the past seven days, and
            // ProcessHarmonic_Weekly for the DailyHarCompliance name.
            string repLink1Name = specificFileNameToday + "R" + RecIdStr + "VShortHarDailyReport.html";
            string repLink1 = Path.Combine(FDirPqDailyReport, repLink1Name);
            string repLink3Name = specificFileNameToday + "R" + RecIdStr + "DailyHarCompliance.html";
            string repLink3 = Path.Combine(FDirPqDailyComplianceReport, repLink3Name);

            string[] arrLabels = new string[] { dateStrDayOfYesterday };

            HtmlReport report1 = new HtmlReport();
            report1.InitializeReport("Daily VST Harmonic Report", "R" + RecIdStr + " - " + Par.Rec.h.station + "<br>Daily Very Short Time Harmonic Report");

            HtmlReport report3 = new HtmlReport();
            report3.InitializeReport("Daily Harmonic Compliance Report", "R" + RecIdStr + " - " + Par.Rec.h.station + "<br>Daily Harmonic Compliance Report");

            for (int i = 0; i < NHarTrCh; i++)
            {
                if (string.IsNullOrEmpty(IdvHarNames[i])) continue;

                try
                {
                    #region Daily very short time harmonic report
                    // The daily very-short file for this slot is named yesterday's date + slot
                    // name + the VST suffix, the same stem ConvertPqdif later adds to PQDIF.
                    string fileNameVSTH = specificFileNameToday + IdvHarNames[i] + "_VShort_3sec_Daily";

                    string likelyPath = Path.Combine(FDirPqVShortHarData, fileNameVSTH + ".cfg");
                    if (!File.Exists(likelyPath))
                    {
                        Share.WriteLine("ProcessHarmonic_Daily - File not found: " + fileNameVSTH + ".cfg");
                        continue;
                    }
                    string likelyDatPath = Path.Combine(FDirPqVShortHarData, fileNameVSTH + ".dat");
                    if (!File.Exists(likelyDatPath))
                    {
                        Share.WriteLine("ProcessHarmonic_Daily - File not found: " + fileNameVSTH + ".dat");
                        continue;
                    }

                    // The weekly file is named by the last Sunday, so the runs from Monday through
                    // the following Sunday all write into one file. The yearly percentile file is
                    // named by January 1 of yesterday's year.
                    string fileNameSTHW = pqDateTime.DateStrLastSunday + IdvHarNames[i] + "_Short_10min_Weekly";
                    string pathSTHW_CFG = Path.Combine(FDirPqShortHarData, fileNameSTHW + ".cfg");
                    string pathSTHW_DAT = Path.Combine(FDirPqShortHarData, fileNameSTHW + ".dat");

                    string fileNameSTHY99 = specificFileNameStart + IdvHarNames[i] + "_VShort_3sec_Daily_99";
                    string pathSTHY99_CFG = Path.Combine(FDirPqHarData, fileNameSTHY99 + ".cfg");
                    string pathSTHY99_DAT = Path.Combine(FDirPqHarData, fileNameSTHY99 + ".dat");

                    // Read data
                    float[][] iHarData = AppComtrade.ReadHarmonicComtrade(likelyDatPath, AppConst.N3SEC_A_DAY);

                    // The weekly cfg is converted from the daily cfg only when it is missing, with
                    // the last Sunday as its start. A failed conversion skips this slot entirely,
                    // including the yearly percentile and its report sections.
                    if (!File.Exists(pathSTHW_CFG))
                    {
                        #region Convert VSTH CFG to Weekly CFG
                        if (AppComtrade.ConvertHarCfg(AppComtrade.HarCfgConvertType.VSTHD2STHW, likelyPath, fileNameVSTH, pathSTHW_CFG, latestWeeklyStr) != 0) continue;
                        #endregion
                    }

                    if (!File.Exists(pathSTHW_DAT))
                    {
                        #region Create weekly dat
                        // A missing weekly dat is created empty with a week's worth of rows. The
                        // day slot written below therefore exists even if earlier days of the week
                        // were never processed.
                        AppComtrade.MakeEmptyDatFile(pathSTHW_DAT, AppConst.N10MIN_A_WEEK, 200);
                        #endregion
                    }

                    // Process harmonic data
                    float[][] readBuff_h200 = new float[50][];
                    // Each of the 50 columns is cut into 144 ten-minute rows of 200 three-second
                    // values (144 × 200 = 28,800, one day), and each row gets AppMath.Rms of its
                    // block. E.g. row 3 covers values 600 to 799.
                    for (int i0 = 0; i0 < 50; i0++) readBuff_h200[i0] = new float[144];
                    for (int i0 = 0; i0 < 50; i0++) // colume
                    {
                        for (int i1 = 0; i1 < 144; i1++) // row
                        {
                            int start_i = i1 * 200;
                            readBuff_h200[i0][i1] = (float)AppMath.Rms(iHarData[i0], start_i, 200); // average of RMS over the 200 samples
                        }
                    }

                    using (FileStream fsw = Share.OpenFileWithRetry(pathSTHW_DAT, FileMode.Open, FileAccess.Write, FileShare.Read))
                    using (BinaryWriter binWriter_daily = new BinaryWriter(fsw))
                    {
                        // The slot for yesterday is DaysFromLastSundayToNow - 1, so Sunday data is
                        // slot 0. A Wednesday run (3) starts at 2 × 208 × 144 = 59,904 bytes, and
                        // a Sunday run (7) writes Saturday at slot 6. Each 208-byte record is an
                        // 8-byte prefix plus 50 floats of 4 bytes.
                        fsw.Seek((long)((pqDateTime.DaysFromLastSundayToNow - 1) * 208 * 144), SeekOrigin.Begin); // weekly daily dat data format: 208 byte per battch of data (144 battch per day), starts SUN 0:00 - SAT 24:00
                        for (int r = 0; r < 144; r++)
                        {
                            binWriter_daily.BaseStream.Seek(8L, SeekOrigin.Current); // skip timecode and flag
                            for (int ihar = 0; ihar < 50; ihar++)
                            {
                                binWriter_daily.Write(readBuff_h200[ihar][r]);
                            }
                        }
                    }
                    #endregion

                    #region Weekly very short time harmonic report
                    if (!File.Exists(pathSTHY99_CFG))
                    {
                        #region Convert VSTH CFG to Yearly P99 CFG
                        // The yearly percentile cfg is created from the daily cfg on the first run
                        // of a year, with January 1 as its start.
                        if (AppComtrade.ConvertHarCfg(AppComtrade.HarCfgConvertType.VSTHD2P99VSTHY, likelyPath, fileNameSTHY99, pathSTHY99_CFG, yearStr) != 0) continue;
                        #endregion
                    }

                    if (!File.Exists(pathSTHY99_DAT))
                    {
                        #region Create Yearly Daily P99 dat file
                        // 366 rows leave room for every day of a leap year.
                        AppComtrade.MakeEmptyDatFile(pathSTHY99_DAT, 366, 200);
                        #endregion
                    }

                    #region Process harmonic 99th prctl
                    // PqFlagIndexOfAn is indexed by 1-based analog number. A negative index means
                    // the channel has no flag entry, and an all-false mask is then used, so no
                    // point is blocked.
                    int flagIdx = MainPqFlag.PqFlagIndexOfAn[IdvHarAi[i] + 1];
                    bool[] flagPointsToBlock;
                    if (flagIdx < 0) flagPointsToBlock = new bool[AppConst.N3SEC_A_DAY];
                    else
                    {
                        List<PqFlagPoint> pqAnFlagPoints = MainPqFlag.PqAnFlagPoints[flagIdx];
                        // The mask covers one day of 3-second points; the 1 here is a day count,
                        // and the weekly run passes 7 for the same purpose. It is passed to
                        // GetPercentile28800 as the points to block.
                        flagPointsToBlock = PqFlag.FlagPointsToBoolArray(pqAnFlagPoints, AppConst.N3SEC_A_DAY, 1);
                    }

                    float[] p99_daily = new float[50];
                    for (int i2 = 0; i2 < 50; i2++)
                    {
                        p99_daily[i2] = AppMath.GetPercentile28800(iHarData[i2], true, flagPointsToBlock);
                    }

                    using (FileStream fsw99 = Share.OpenFileWithRetry(pathSTHY99_DAT, FileMode.Open, FileAccess.Write, FileShare.Read))
                    using (BinaryWriter binWriter_daily99 = new BinaryWriter(fsw99))
                    {
                        int jday = pqDateTime.Yesterday_DayOfYear - 1;
                        // Row jday of the yearly file, just after its 8-byte prefix. Day 1 lands
                        // at byte 8, and day 32 at 31 × 208 + 8 = 6,456.
                        fsw99.Seek((long)(jday * 208 + 8), SeekOrigin.Begin); // left aligned
                        for (int ihar99 = 0; ihar99 < 50; ihar99++)
                        {
                            binWriter_daily99.Write(p99_daily[ihar99]);
                        }
                    }
                    #endregion
                    #endregion

                    #region Add VST harmonic report
                    try
                    {
                        // The harmonic type comes from the first letter of the slot name. Its text
                        // also goes into the anchor that labels this slot's section in both
                        // reports.
                        HarReport.HarmonicType harType = HarReport.GetHarTypeFromFNameChar(IdvHarNames[i][0]);
                        string harTypeStr = HarReport.HarmonicTypeStr[(int)harType];
                        string anchor = "key=" + IdvHarTnStr[i] + IdvHarAnStr[i] + ";type=" + harTypeStr + ";";

                        if (IsGenerateAppReport)
                        {
                            #region Read and process harmonic data
                            var (harTable, iMaxAt, flagMax, iRangeAt, flagRange) = HarReport.ProcessHarDataVSTHD_STHW(iHarData, p99_daily, harTypeStr);
                            #endregion
                            // add report
                            string headerText = IdvHarTnStr[i] + ": Very Short Time Harmonic Report<br>" + IdvHarAnStr[i] + ": " + Par.Rec.a[IdvHarAi[i]].adesc;
                            // Index 0 stands for order 2, so an iMaxAt of 15 is shown as
                            // "Order-17". The values are fractions printed as percent with three
                            // decimals; MakeReportVSTHW later parses these two notes back out of
                            // the HTML.
                            string[] footnote = new string[]
                            {
                                                "Largest Max: Order-" + (iMaxAt + 2) + ": " + (flagMax * 100).ToString("F3"),
                                                "Largest Range: Order-" + (iRangeAt + 2) + ": " + (flagRange* 100).ToString("F3"),
                            };

                            report1.AddReport(headerText, ReportConstants.HeaderCellsVSTHD, harTable, arrLabels, footnote, anchor);
                        }
                        if (IsGenerateComplianceReport)
                        {
                            #region Read and process harmonic data2
                            var (harCHD, dailyCompliance, currentResult) = HarReport.ProcessHarDataRepCHD(HarLimitArray[i], harType, iHarData, flagPointsToBlock, p99_daily);
                            // Only the first character of the result counts: a result starting
                            // with 'P' passes, and anything else marks the day as failed.
                            if (currentResult[0] != 'P') isFailCompliance = true;
                            #endregion
                            // add report
                            string headerTextCompliance = IdvHarTnStr[i] + ": " + CDspProc.GetDesc(Par.Rec.t[IdvHarTi[i]].trigType) + " Daily Harmonic Compliance Report<br>" + IdvHarAnStr[i] + ": " + Par.Rec.a[IdvHarAi[i]].adesc;
                            string[] footnote2 = new string[]
                            {
                                                Limits.StandardTypeStr[(int)HarLimitArray[i].Standard],
                                                "Result: " + currentResult
                            };
                            report3.AddReport(headerTextCompliance, harCHD, dailyCompliance, arrLabels, footnote2, anchor + "std=" + Limits.StdTypeStr[(int)HarLimitArray[i].Standard], null, HarLgViewDailyFilter[i], HarLGroup[i], HarLName[i], "-9,-1");
                        }
                    }
                    catch (Exception exc) { Share.WriteExceptionMessage(exc, "Add Report" + IdvHarNames[i]); }
                    #endregion
                }
                catch (Exception exc) { Share.WriteExceptionMessage(exc, "Harmonic" + IdvHarNames[i]); }
            }
            #region Generate report
            try
            {
                // Reports are written only after all slots, so one slot's failure still leaves the
                // others in the files. Both writes share one try, so a failure in the first skips
                // the second.
                if (IsGenerateAppReport) report1.GenerateReport(repLink1);
                if (IsGenerateComplianceReport) report3.GenerateReport(repLink3);
            }
            catch (Exception exc) { Share.WriteExceptionMessage(exc, "GenerateReport"); }
            #endregion
        }
        /// <summary>
        /// Runs only on Sundays and covers the week from the previous Sunday through yesterday. For
        /// each slot it computes weekly 99th and 95th percentiles from the short-time weekly file
        /// and stores them in the year's weekly percentile files. It then adds rows to the weekly
        /// and yearly short-time and compliance reports, which are read back from disk and written
        /// again. isFailWeeklyCompliance becomes true if any slot's short-time result does not
        /// start with 'P'.
        /// </summary>
        public void ProcessHarmonic_Weekly(CPqDateTime pqDateTime, out bool isFailWeeklyCompliance)
        {
            isFailWeeklyCompliance = false;
            if (!pqDateTime.IsSundayToday) return;

            string specificYear = pqDateTime.DateStrYearOfLastSunday;
            string yearStr = pqDateTime.T1stSundayOfYear.ToString("dd/MM/yyyy");                              // Band for the getting files ===== [1st Sunday of year, Last Sunday]
            string dateStrLastWeek = pqDateTime.TLastSunday.ToString("MM/dd/yyyy");

            string repLink4Name = pqDateTime.DateStrLastSunday + "R" + RecIdStr + "ShortHarWeeklyReport.html"; // weekly st harmonic - variables
            // Relative link stored in the yearly report, which sits one folder above Weekly.
            string repLink4 = "Weekly/" + repLink4Name; // for report yearly link
            string repLink4Path = Path.Combine(FDirPqWeeklyReport, repLink4Name);
            string repLink5Name = specificYear + "R" + RecIdStr + "ShortHarYearlyReport.html";  // weekly st harmonic - variables
            string repLink5Path = Path.Combine(FDirPqReport, repLink5Name);
            string[] arrLabels = new string[] { "Week of " + dateStrLastWeek };

            string repLink2Name = pqDateTime.DateStrLastSunday + "R" + RecIdStr + "WeeklyHarCompliance.html";
            string repLink2 = "Weekly/" + repLink2Name;
            string repLink2Path = Path.Combine(FDirPqWeeklyComplianceReport, repLink2Name);
            string repLink6Name = specificYear + "R" + RecIdStr + "YearlyHarCompliance.html";
            string repLink6Path = Path.Combine(FDirPqComplianceReport, repLink6Name);

            HtmlReport report4 = new HtmlReport();
            report4.InitializeReport("Weekly ST Harmonic Report", "R" + RecIdStr + " - " + Par.Rec.h.station + "<br>Weekly Short Time Harmonic Report");
            // The existing yearly short-time report is parsed back so this week's rows can be
            // added before it is written again; the yearly compliance report below is handled the
            // same way.
            HarReportData repData5 = HarReport.ReadHarReport(repLink5Path);

            #region Read daily Harmonic compliance
            HarReportData[] arrDailyHarCHD = new HarReportData[7];
            // The daily compliance reports of the week are read in order, index 0 being the last
            // Sunday and index 6 yesterday, and handed to ProcessHarDataRepCHW as input for the
            // weekly result.
            for (int i = 0; i < 7; i++)
            {
                // Format the date as an eight-digit string
                DateTime currentDate = pqDateTime.TLastSunday.AddDays(i);
                string dateStr = currentDate.ToString("yyyyMMdd");
                string repLinkTempName = dateStr + "R" + RecIdStr + "DailyHarCompliance.html";
                string repLinkTemp = Path.Combine(FDirPqDailyComplianceReport, repLinkTempName);
                arrDailyHarCHD[i] = HarReport.ReadHarReport(repLinkTemp);
            }
            #endregion

            HtmlReport report2 = new HtmlReport();
            report2.InitializeReport("Weekly Harmonic Compliance Report", "R" + RecIdStr + " - " + Par.Rec.h.station + "<br>Weekly Harmonic Compliance Report");
            HarReportData repData6 = HarReport.ReadHarReport(repLink6Path);

            for (int i = 0; i < NHarTrCh; i++)
            {
                if (string.IsNullOrEmpty(IdvHarNames[i])) continue;

                try
                {
                    #region Weekly short time harmonic report
                    string weeklyFileName = pqDateTime.DateStrLastSunday + IdvHarNames[i] + "_Short_10min_Weekly";
                    string weeklyPathCfg = Path.Combine(FDirPqShortHarData, weeklyFileName + ".cfg");
                    if (!File.Exists(weeklyPathCfg))
                    {
                        Share.WriteLine("Error: ProcessHarmonic_Weekly - File not found: " + weeklyFileName + ".cfg");
                        continue;
                    }
                    string weeklyPathDat = Path.Combine(FDirPqShortHarData, weeklyFileName + ".dat");
                    if (!File.Exists(weeklyPathDat))
                    {
                        Share.WriteLine("Error: ProcessHarmonic_Weekly - File not found: " + weeklyFileName + ".dat");
                        continue;
                    }

                    // Percentile files are grouped by the year of the last Sunday, so a week that
                    // starts in late December is written into that year's files.
                    string fileNamePrev99 = pqDateTime.DateStrYearOfLastSunday + IdvHarNames[i] + "_Short_10min_Weekly_99";
                    string pathPrev99Cfg = Path.Combine(FDirPqHarData, fileNamePrev99 + ".cfg");
                    string pathPrev99Dat = Path.Combine(FDirPqHarData, fileNamePrev99 + ".dat");

                    string fileNamePrev95 = pqDateTime.DateStrYearOfLastSunday + IdvHarNames[i] + "_Short_10min_Weekly_95";
                    string pathPrev95Cfg = Path.Combine(FDirPqHarData, fileNamePrev95 + ".cfg");
                    string pathPrev95Dat = Path.Combine(FDirPqHarData, fileNamePrev95 + ".dat");

                    // Read data
                    float[][] iHarData = AppComtrade.ReadHarmonicComtrade(weeklyPathDat, AppConst.N10MIN_A_WEEK);
                    // Same lookup as in the daily run, but on the weekly flag reader and over a
                    // 7-day mask of ten-minute points.
                    int flagIdx = MainWeeklyPqFlag.PqFlagIndexOfAn[IdvHarAi[i] + 1];
                    bool[] flagPointsToBlock;
                    if (flagIdx < 0) flagPointsToBlock = new bool[AppConst.N10MIN_A_WEEK];
                    else
                    {
                        List<PqFlagPoint> pqAnFlagPoints = MainWeeklyPqFlag.PqAnFlagPoints[flagIdx];
                        flagPointsToBlock = PqFlag.FlagPointsToBoolArray(pqAnFlagPoints, AppConst.N10MIN_A_WEEK, 7);
                    }

                    if (!File.Exists(pathPrev99Cfg))
                    {
                        #region Convert VSTH CFG to Weekly P99 CFG
                        // The yearly weekly-P99 cfg is made from this week's cfg when missing,
                        // starting at the year's first Sunday. A failure skips the rest of this
                        // slot, including the P95 file and the report rows.
                        if (AppComtrade.ConvertHarCfg(AppComtrade.HarCfgConvertType.STHW2P99STHY, weeklyPathCfg, fileNamePrev99, pathPrev99Cfg, yearStr) != 0) continue;
                        #endregion
                    }

                    if (!File.Exists(pathPrev99Dat))
                    {
                        #region Create Tyearly P99 dat
                        // 54 rows cover every week index LastSunday_WeekOfYear can produce; at
                        // most it is 52.
                        AppComtrade.MakeEmptyDatFile(pathPrev99Dat, 54, 200);
                        #endregion
                    }

                    #region Process harmonic
                    float[] p99Weekly = new float[50];
                    for (int i2 = 0; i2 < 50; i2++)
                    {
                        // GetPercentile1008 works on the 1008 ten-minute points of a week (7 ×
                        // 144). This call and the P95 one below differ only in the boolean, true
                        // here and false there.
                        p99Weekly[i2] = AppMath.GetPercentile1008(iHarData[i2], true, flagPointsToBlock);
                    }

                    using (FileStream fsw99 = Share.OpenFileWithRetry(pathPrev99Dat, FileMode.Open, FileAccess.Write, FileShare.Read))
                    using (BinaryWriter binWriter_weekly99 = new BinaryWriter(fsw99))
                    {
                        // The row is the week index from CPqDateTime. A last Sunday on day 15 of
                        // the year gives week 2, written at 2 × 208 + 8 = 424 bytes.
                        fsw99.Seek((long)(pqDateTime.LastSunday_WeekOfYear * 208 + 8), SeekOrigin.Begin);
                        for (int ihar99 = 0; ihar99 < 50; ihar99++)
                        {
                            binWriter_weekly99.Write(p99Weekly[ihar99]);
                        }
                    }
                    #endregion

                    #region // create new file for 95 Percentile
                    if (!File.Exists(pathPrev95Cfg))
                    {
                        #region Convert VSTH CFG to Weekly P95 CFG
                        if (AppComtrade.ConvertHarCfg(AppComtrade.HarCfgConvertType.STHW2P95STHY, weeklyPathCfg, fileNamePrev95, pathPrev95Cfg, yearStr) != 0) continue;
                        #endregion
                    }

                    if (!File.Exists(pathPrev95Dat))
                    {
                        #region Create Tyearly 95 dat
                        AppComtrade.MakeEmptyDatFile(pathPrev95Dat, 54, 200);
                        #endregion
                    }

                    #region Process harmonic
                    float[] p95Weekly = new float[50];
                    for (int i2 = 0; i2 < 50; i2++)
                    {
                        p95Weekly[i2] = AppMath.GetPercentile1008(iHarData[i2], false, flagPointsToBlock);
                    }

                    using (FileStream fsw95 = Share.OpenFileWithRetry(pathPrev95Dat, FileMode.Open, FileAccess.Write, FileShare.Read))
                    using (BinaryWriter binWriter_weekly95 = new BinaryWriter(fsw95))
                    {
                        fsw95.Seek((long)(pqDateTime.LastSunday_WeekOfYear * 208 + 8), SeekOrigin.Begin);
                        for (int ihar95 = 0; ihar95 < 50; ihar95++)
                        {
                            binWriter_weekly95.Write(p95Weekly[ihar95]);
                        }
                    }
                    #endregion
                    #endregion
                    #endregion

                    #region Add STHD harmonic report
                    try
                    {
                        HarReport.HarmonicType harType = HarReport.GetHarTypeFromFNameChar(IdvHarNames[i][0]);
                        string harTypeStr = HarReport.HarmonicTypeStr[(int)harType];
                        string harChAn = IdvHarTnStr[i] + IdvHarAnStr[i];
                        string anchor = "key=" + IdvHarTnStr[i] + IdvHarAnStr[i] + ";type=" + harTypeStr + ";";
                        // Channel ID with 1-based trigger and analog numbers, used by
                        // ProcessHarDataRepCHW to match this slot in the daily compliance reports.
                        HarReportData.ChannelID chID = new HarReportData.ChannelID(IdvHarTi[i] + 1, IdvHarAi[i] + 1, harType, HarLimitArray[i].Standard);

                        if (IsGenerateAppReport)
                        {
                            #region Read and process harmonic data
                            var (stmTable, iMaxAt, flagMax, iRangeAt, flagRange) = HarReport.ProcessHarDataVSTHD_STHW(iHarData, p99Weekly, harTypeStr, p95Weekly);
                            #endregion
                            // add report
                            string headerText = IdvHarTnStr[i] + ": Short Time Harmonic Report<br>" + IdvHarAnStr[i] + ": " + Par.Rec.a[IdvHarAi[i]].adesc;

                            string maxOrder = "Order-" + (iMaxAt + 2).ToString();
                            string flagMaxStr = (flagMax * 100).ToString("F3");
                            string rangeOrder = "Order-" + (iRangeAt + 2).ToString();
                            string flagRangeStr = (flagRange * 100).ToString("F3");
                            string[] footnote = new string[]
                            {
                                "Largest Max: " + maxOrder + ": " + flagMaxStr, "Largest Range: " + rangeOrder + ": " + flagRangeStr
                            };
                            report4.AddReport(headerText, ReportConstants.HeaderCellsSTHW, stmTable, arrLabels, footnote, anchor);

                            // The yearly short-time row repeats this week's footnote values plus
                            // columns 3 to 5 of the last table row, labelled with the week's start
                            // date.
                            string[] stmRow = new string[] { dateStrLastWeek, maxOrder, flagMaxStr, rangeOrder, flagRangeStr,
                                stmTable[stmTable.Length - 1][3], stmTable[stmTable.Length - 1][4], stmTable[stmTable.Length - 1][5] };
                            repData5.AddChannelRow(IdvHarTi[i] + 1, IdvHarAi[i] + 1, harChAn, stmRow, repLink4, headerText, harType, StandardType.NoStandard, true);
                        }
                        if (IsGenerateComplianceReport)
                        {
                            #region Read and process harmonic data2
                            var (harCHD, weeklyCompliance, currentResult, yearlyRow) = HarReport.ProcessHarDataRepCHW(chID, pqDateTime.TLastSunday, arrDailyHarCHD, HarLimitArray[i], harType, iHarData, flagPointsToBlock, p95Weekly, p99Weekly);
                            // currentResult may be null. When it is set, only the weekly
                            // short-time result [0] decides failure, while the daily result [1]
                            // only appears in the footnote.
                            if (currentResult != null && currentResult[0][0] != 'P') isFailWeeklyCompliance = true;
                            #endregion
                            // add report
                            string headerTextCompliance = IdvHarTnStr[i] + ": " + CDspProc.GetDesc(Par.Rec.t[IdvHarTi[i]].trigType) + " Weekly Harmonic Compliance Report<br>" + IdvHarAnStr[i] + ": " + Par.Rec.a[IdvHarAi[i]].adesc;
                            string[] footnote2 = (currentResult != null) ? new string[]
                            {
                                                Limits.StandardTypeStr[(int)HarLimitArray[i].Standard],
                                                "Short Time Weekly Result: " + currentResult[0],
                                                "Very Short Time Daily Result: " + currentResult[1]
                            } : new string[] {
                                Limits.StandardTypeStr[(int)HarLimitArray[i].Standard]
                                            };
                            report2.AddReport(headerTextCompliance, harCHD, weeklyCompliance, arrLabels, footnote2, anchor + "std=" + Limits.StdTypeStr[(int)HarLimitArray[i].Standard], null, HarLgViewWeeklyFilter[i], HarLGroup[i], HarLName[i], "-9,-1,-1");

                            // The yearly compliance row is labelled with the week's start date, so
                            // each week adds one row per slot.
                            if (yearlyRow != null)
                            {
                                yearlyRow[0] = dateStrLastWeek;
                            }
                            headerTextCompliance = IdvHarTnStr[i] + ": " + CDspProc.GetDesc(Par.Rec.t[IdvHarTi[i]].trigType) + " Yearly Harmonic Compliance Report<br>" + IdvHarAnStr[i] + ": " + Par.Rec.a[IdvHarAi[i]].adesc;
                            repData6.AddChannelRow(IdvHarTi[i] + 1, IdvHarAi[i] + 1, harChAn, yearlyRow, repLink2, headerTextCompliance, harType, HarLimitArray[i].Standard, true);
                        }
                    }
                    catch (Exception exc) { Share.WriteExceptionMessage(exc, "Add Report"); }
                    #endregion
                }
                catch (Exception exc)
                {
                    Share.WriteExceptionMessage(exc, "ProcessHarmonic");
                }
            }
            #region Generate report
            if (IsGenerateAppReport)
            {
                try
                {
                    // The weekly VST report is rebuilt from the past seven daily VST reports, and
                    // the yearly VST report is extended only when that produced data.
                    var (repDataVSTHW, repLinkVSTHW) = MakeReportVSTHW(pqDateTime.TNow, pqDateTime.DateStrLastSunday);
                    if (repDataVSTHW != null) MakeReportVSTHY(pqDateTime.TNow, specificYear, repDataVSTHW, repLinkVSTHW);
                    report4.GenerateReport(repLink4Path);
                    if (repData5 != null)
                    {
                        // The yearly short-time report is written only when its data could be read
                        // or created.
                        MakeReportSTHY(repData5, repLink5Path);
                    }
                }
                catch (Exception exc) { Share.WriteExceptionMessage(exc, "GenerateAppReport"); }
            }

            if (IsGenerateComplianceReport)
            {
                try
                {
                    report2.GenerateReport(repLink2Path);
                    MakeReportCHY(repData6, repLink6Path);
                }
                catch (Exception exc) { Share.WriteExceptionMessage(exc, "GenerateComplianceReport"); }
            }
            #endregion
        }
        /// <summary>
        /// Builds the weekly VST summary by parsing the last seven daily VST HTML reports. For each
        /// daily report and channel section it gathers the order and value of the largest max and
        /// largest range, plus two values from the last row of the embedded chart data, and fills
        /// "-" where nothing could be read. It writes the weekly HTML and returns its data and
        /// relative link, or (null, null) when no section was found.
        /// </summary>
        public (HarReportData repData, string repLink) MakeReportVSTHW(DateTime tNow, string dateStrLastSunday)
        {
            HarReportData repDataVSTHW = new HarReportData();
            // Days tNow - 7 to tNow - 1: on a Sunday run this is the previous Sunday through
            // Saturday, the same week the daily runs filled.
            for (int dayI = -7; dayI < 0; dayI++) // Assuming a 7-day week
            {
                DateTime datePrev = tNow.Date.AddDays(dayI);
                string datePrevStr = datePrev.ToString("yyyyMMdd");
                string repName = datePrevStr + "R" + RecIdStr + "VShortHarDailyReport.html";
                string repLinkVSTHD = "Daily/" + datePrevStr + "R" + RecIdStr + "VShortHarDailyReport.html";
                string pathVSTHD = Path.Combine(FDirPqDailyReport, repName);
                // Files that are missing, unreadable or shorter than 100 characters are skipped
                // without logging.
                if (!File.Exists(pathVSTHD)) continue;

                string html;
                try { html = Share.ReadAllTextWithRetry(pathVSTHD); }
                catch (Exception ex)
                {
                    continue;
                }
                if (html.Length < 100) continue;

                ReportParser p = new ReportParser(html);

                // NextSection returns true once no section is left; 3000 only bounds the loop.
                // Sections under 100 characters or without an h2 heading are skipped.
                for (int c = 1; c < 3000; c++)  // Each Ch of Tri Harmonic
                {
                    if (p.NextSection()) break;
                    if (p.SectionLength < 100) continue;

                    // <h2>T#A#: xxxxxxxx</h2>
                    string h2text = p.GetH2Text();
                    if (string.IsNullOrEmpty(h2text)) continue;

                    // The T#A# key and the type come from the section's hidden comment. When that
                    // fails, the key is parsed from the h2 text and the type stays unknown until
                    // the data row below can supply it; a section where both fail is skipped.
                    if (p.TryGetVariablesFromComment(out string chStr, out string harTypeStr, out _) < 0)
                        if (ReportParser.TryGetTnAnStrFromH2Text(h2text, out chStr) != 0) continue;

                    int start_i = p.I2;
                    string[] arrAdd = new string[7];
                    arrAdd[0] = datePrev.ToString("MM/dd/yyyy");
                    bool noNotesEx = true;
                    bool isNoValueAdd = false;

                    // This day
                    // <div class='notesExtra'><p>Largest Max: Order-17: 2.094</p><p>Largest Range: Order-17: 2.027</p></div>
                    start_i += 5;
                    // The search starts 5 characters past the section position. The offsets 24 and
                    // 22 added after each match are the lengths of the notesExtra div tag and the
                    // rpDat script tag.
                    int startNotesEx = html.IndexOf_SE("<div class='notesExtra'>", start_i, p.SectionEnd);
                    if (startNotesEx > 0)
                    {
                        noNotesEx = false;
                        startNotesEx += 24;
                        start_i = html.IndexOf_SE("</div>", startNotesEx, p.SectionEnd);
                        if (start_i > 0)
                            (arrAdd[1], arrAdd[2], arrAdd[3], arrAdd[4]) = GetMaxValueFromDailyHarReportNotesExtra(html, startNotesEx, start_i);
                        else
                            isNoValueAdd = true;
                    }
                    arrAdd[5] = "-";
                    arrAdd[6] = "-";

                    // PL
                    // <script class='rpDat'> data: [["2024-07-12 06:41:46.666", [19.97656, 10.3044, 10.23673]], ["2024-07-12 06:44:13.236", [19.9573, 10.32449, 10.23654]], ["2024-07-12 06:46:58.930", [19.95312, 10.34778, 10.24126]], ["2024-07-12 06:48:58.100", [19.94465, 10.36469, 10.24738]]] </script>
                    startNotesEx = html.IndexOf_SE("<script class='rpDat'>", start_i, p.SectionEnd);
                    if (startNotesEx > 0)
                    {
                        startNotesEx += 22;
                        int end_i = html.IndexOf_SE("</script>", startNotesEx, p.SectionEnd);
                        if (end_i > 0)
                        {
                            int start_dataTag = html.IndexOf_SE("data:", startNotesEx, end_i);
                            if (start_dataTag > 0)
                            {
                                start_dataTag += 5;
                                int aa2_start = html.IndexOf_SE("[[", start_dataTag, end_i);
                                if (aa2_start < 0) continue;
                                int aa2_end = html.IndexOf_SE("]]", aa2_start + 2, end_i);
                                if (aa2_end < 0) continue;
                                // Searching backwards from "]]" finds the opening bracket of the
                                // last inner array, so only the final row is read. Only a
                                // five-field row, a label and four values, is accepted; other
                                // shapes are rejected by the check below.
                                int start_i2 = html.LastIndexOf('[', aa2_end - 1, aa2_end - aa2_start);
                                if (start_i2 > aa2_start)
                                {
                                    string lastData = html.Substring(start_i2 + 1, aa2_end - start_i2 - 1);
                                    string[] arr = lastData.Split(',');
                                    // Fields are stripped of spaces and quotes, e.g. ` "3.773"`
                                    // becomes 3.773.
                                    for (int i = 0; i < arr.Length; i++) arr[i] = arr[i].Trim().Trim('"');

                                    if (arr.Length == 5)
                                    {
                                        // ["THD", "0.512", "1.104", "3.773", "3.764"]: the total row's min, avg, max and 99th
                                        string order = arr[0];
                                        // When the type is still unknown, it is taken from the row
                                        // label.
                                        if (string.IsNullOrEmpty(harTypeStr)) harTypeStr = HarReport.HarmonicTypeStr[(int)HarReport.GetHarmonicType(order)];
                                        string tdxMax = arr[3];
                                        string tdxRng = arr[4];
                                        arrAdd[5] = tdxMax;
                                        arrAdd[6] = tdxRng;
                                    }
                                }
                            }
                            // When there is no notesExtra div, the max and range notes are looked
                            // for in the ntsEx JSON array inside the same script block.
                            if (noNotesEx)
                            {
                                int start_i2 = html.IndexOf_SE("ntsEx:", startNotesEx, end_i);
                                if (start_i2 > 0)
                                {
                                    start_i2 += 6;
                                    int jsonArrStart = html.IndexOf_SE('[', start_i2, end_i);
                                    if (jsonArrStart < 0) isNoValueAdd = true;
                                    else
                                    {
                                        int jsonArrEnd = html.IndexOf_SE(']', jsonArrStart + 1, end_i);
                                        if (jsonArrEnd < 0) isNoValueAdd = true;
                                        else
                                        {
                                            (arrAdd[1], arrAdd[2], arrAdd[3], arrAdd[4]) = GetMaxValueFromDailyHarReportntsExJson(html, jsonArrStart, jsonArrEnd);
                                        }
                                    }
                                }
                                else
                                {
                                    isNoValueAdd = true;
                                }
                            }
                        }
                        else
                        {
                            if (noNotesEx)
                                isNoValueAdd = true;
                        }
                    }
                    else
                    {
                        if (noNotesEx)
                            isNoValueAdd = true;
                    }
                    // Every path that found no notes sets the four max/range cells to "-", so the
                    // weekly table never has null cells there.
                    if (isNoValueAdd)
                    {
                        arrAdd[1] = "-";
                        arrAdd[2] = "-";
                        arrAdd[3] = "-";
                        arrAdd[4] = "-";
                    }

                    // The link is made relative to the Weekly folder, so "../Daily/…" reaches the
                    // daily report from the weekly one.
                    repDataVSTHW.AddChannelRow(chStr, arrAdd, "../" + repLinkVSTHD, h2text, HarReport.GetHarmonicType(harTypeStr), StandardType.NoStandard);
                }
            }
            if (repDataVSTHW.Channels.Count == 0) return (null, null);

            #region Make VSTHW
            var repVSTHW_Table = repDataVSTHW.GetTableArray();
            var repVSTHW_LinkArray = repDataVSTHW.GetLinkArray();
            HtmlReport reportVSTHW = new HtmlReport();
            reportVSTHW.InitializeReport("Weekly VST Harmonic Report", "R" + RecIdStr + " - " + Par.Rec.h.station + "<br>Weekly Very Short Time Harmonic Report");
            var headerCells = ReportConstants.HeaderCellsVSTHW;
            string repLinkVSTHW_Name = dateStrLastSunday + "R" + RecIdStr + "VShortHarWeeklyReport.html";
            string repLinkVSTHW = "Weekly/" + repLinkVSTHW_Name;
            string pathVSTHW = Path.Combine(FDirPqWeeklyReport, repLinkVSTHW_Name);
            for (int iRep = 0; iRep < repDataVSTHW.Channels.Count; iRep++)
            {
                var harType = repDataVSTHW.Channels[iRep].ID.ChType;
                string headerText = repDataVSTHW.Channels[iRep].Header;
                // The header cells are shared ReportConstants objects. Their column text is set to
                // THD, TRD or TDD for each channel just before that channel's table is added.
                headerCells[0][5].Text = (harType == HarReport.HarmonicType.TRD) ? "Max TRD (%)" : (harType == HarReport.HarmonicType.TDD) ? "Max TDD (%)" : "Max THD (%)";
                headerCells[0][6].Text = (harType == HarReport.HarmonicType.TRD) ? "TRD 99th (%)" : (harType == HarReport.HarmonicType.TDD) ? "TDD 99th (%)" : "THD 99th (%)";
                string anchor = "key=" + repDataVSTHW.Channels[iRep].TnAnStr + ";type=" + repDataVSTHW.Channels[iRep].ChTypeStr + ";";

                reportVSTHW.AddReport(headerText, headerCells, repVSTHW_Table[iRep], null, null, anchor, repVSTHW_LinkArray[iRep]);
            }
            reportVSTHW.GenerateReport(pathVSTHW);
            #endregion
            return (repDataVSTHW, repLinkVSTHW);
        }


        /// <summary>
        /// Same extraction as GetMaxValueFromDailyHarReportNotesExtra, but each note ends at the
        /// next double quote of its JSON string instead of at &lt;/p&gt;. Parts not found stay
        /// "N/A", and a span shorter than 27 characters returns all four as "N/A".
        /// </summary>
        public static (string s0, string s1, string s2, string s3) GetMaxValueFromDailyHarReportntsExJson(string html, int start_i, int end_i)
        {
            string topValueVSTH_S0 = "N/A", topValueVSTH_S = "N/A", rangeValueVSTH_S0 = "N/A", rangeValueVSTH_S = "N/A";
            if (end_i - start_i < 27) return (topValueVSTH_S0, topValueVSTH_S, rangeValueVSTH_S0, rangeValueVSTH_S);

            int startTDX = html.IndexOf_SE("Largest Max:", start_i, end_i);
            if (startTDX >= start_i)
            {
                int startNotesEx = startTDX + "Largest Max:".Length;
                // The closing quote is searched from one character past the label, and the colon
                // between label end and that quote splits the order from the value.
                int end = html.IndexOf_SE('"', startNotesEx + 1, end_i);
                if (startNotesEx > 0 && end > startNotesEx)
                {
                    int colonInd = html.IndexOf_SE(':', startNotesEx, end);
                    if (colonInd > 0)
                    {
                        topValueVSTH_S0 = html.Substring(startNotesEx, colonInd - startNotesEx).Trim();
                        colonInd++;
                        topValueVSTH_S = html.Substring(colonInd, end - colonInd).Trim();
                    }
                }
            }

            startTDX = html.IndexOf_SE("Largest Range:", start_i, end_i);
            if (startTDX >= start_i)
            {
                int startNotesEx = startTDX + "Largest Range:".Length;
                int end = html.IndexOf_SE('"', startNotesEx + 1, end_i);
                if (startNotesEx > 0 && end > startNotesEx)
                {
                    int colonInd = html.IndexOf_SE(':', startNotesEx, end);
                    if (colonInd > 0)
                    {
                        rangeValueVSTH_S0 = html.Substring(startNotesEx, colonInd - startNotesEx).Trim();
                        colonInd++;
                        rangeValueVSTH_S = html.Substring(colonInd, end - colonInd).Trim();
                    }
                }
            }

            return (topValueVSTH_S0, topValueVSTH_S, rangeValueVSTH_S0, rangeValueVSTH_S);
        }
        /// <summary>
        /// Pulls order and value from the "Largest Max:" and "Largest Range:" notes between start_i
        /// and end_i. From "Largest Max: Order-17: 2.094&lt;/p&gt;", the text up to the next colon
        /// gives "Order-17" and the rest up to &lt;/p&gt; gives "2.094". Parts not found stay
        /// "N/A", and a span under 27 characters returns all four as "N/A".
        /// </summary>
        public static (string s0, string s1, string s2, string s3) GetMaxValueFromDailyHarReportNotesExtra(string html, int start_i, int end_i)
        {
            string topValueVSTH_S0 = "N/A", topValueVSTH_S = "N/A", rangeValueVSTH_S0 = "N/A", rangeValueVSTH_S = "N/A";
            if (end_i - start_i < 27) return (topValueVSTH_S0, topValueVSTH_S, rangeValueVSTH_S0, rangeValueVSTH_S);

            int startTDX = html.IndexOf_SE("Largest Max:", start_i, end_i);
            if (startTDX >= start_i)
            {
                int startNotesEx = startTDX + "Largest Max:".Length;
                int end = html.IndexOf_SE("</p>", startNotesEx + 1, end_i);
                if (startNotesEx > 0 && end > startNotesEx)
                {
                    int colonInd = html.IndexOf_SE(':', startNotesEx, end);
                    if (colonInd > 0)
                    {
                        topValueVSTH_S0 = html.Substring(startNotesEx, colonInd - startNotesEx).Trim();
                        colonInd++;
                        topValueVSTH_S = html.Substring(colonInd, end - colonInd).Trim();
                    }
                }
            }

            startTDX = html.IndexOf_SE("Largest Range:", start_i, end_i);
            if (startTDX >= start_i)
            {
                int startNotesEx = startTDX + "Largest Range:".Length;
                int end = html.IndexOf_SE("</p>", startNotesEx + 1, end_i);
                if (startNotesEx > 0 && end > startNotesEx)
                {
                    int colonInd = html.IndexOf_SE(':', startNotesEx, end);
                    if (colonInd > 0)
                    {
                        rangeValueVSTH_S0 = html.Substring(startNotesEx, colonInd - startNotesEx).Trim();
                        colonInd++;
                        rangeValueVSTH_S = html.Substring(colonInd, end - colonInd).Trim();
                    }
                }
            }

            return (topValueVSTH_S0, topValueVSTH_S, rangeValueVSTH_S0, rangeValueVSTH_S);
        }

        /// <summary>
        /// Writes the yearly short-time report from repData, which holds the rows read back from
        /// disk plus this week's. Nothing is written when it has no channels. For each channel,
        /// three header columns are relabelled THD, TRD or TDD before its table is added.
        /// </summary>
        void MakeReportSTHY(HarReportData repData, string filePath)
        {
            if (repData.Channels.Count == 0) return;

            var repVSTHW_Table = repData.GetTableArray();
            var repVSTHW_LinkArray = repData.GetLinkArray();

            HtmlReport report = new HtmlReport();
            report.InitializeReport("Yearly ST Harmonic Report", "R" + RecIdStr + " - " + Par.Rec.h.station + "<br>Yearly Short Time Harmonic Report");
            var headerCells = ReportConstants.HeaderCellsSTHY;
            for (int i = 0; i < repData.Channels.Count; i++)
            {
                var harType = repData.Channels[i].ID.ChType;
                headerCells[0][5].Text = (harType == HarReport.HarmonicType.TRD) ? "Max TRD (%)" : (harType == HarReport.HarmonicType.TDD) ? "Max TDD (%)" : "Max THD (%)";
                headerCells[0][6].Text = (harType == HarReport.HarmonicType.TRD) ? "TRD 99th (%)" : (harType == HarReport.HarmonicType.TDD) ? "TDD 99th (%)" : "THD 99th (%)";
                headerCells[0][7].Text = (harType == HarReport.HarmonicType.TRD) ? "TRD 95th (%)" : (harType == HarReport.HarmonicType.TDD) ? "TDD 95th (%)" : "THD 95th (%)";
                string anchor = "key=" + repData.Channels[i].TnAnStr + ";type=" + repData.Channels[i].ChTypeStr + ";";
                report.AddReport(repData.Channels[i].Header, headerCells, repVSTHW_Table[i], null, null, anchor, repVSTHW_LinkArray[i]);
            }
            report.GenerateReport(filePath);
        }
        /// <summary>
        /// Writes the yearly compliance report. The header layout and footnote depend on each
        /// channel's standard and harmonic type. Combinations without a case, e.g. a TRD channel
        /// under IEEE 519, hit the continue, which moves on to the next channel of the for loop and
        /// leaves that channel out.
        /// </summary>
        void MakeReportCHY(HarReportData repData, string filePath)
        {
            if (repData.Channels.Count == 0)
            {
                Share.WriteLine("No data for Compliance Harmonic Yearly Report.", true);
                return;
            }

            var repVSTHW_Table = repData.GetTableArray();
            var repVSTHW_LinkArray = repData.GetLinkArray();

            HtmlReport report = new HtmlReport();
            report.InitializeReport("Yearly Harmonic Compliance Report", "R" + RecIdStr + " - " + Par.Rec.h.station + "<br>Yearly Harmonic Compliance Report");
            for (int i = 0; i < repData.Channels.Count; i++)
            {
                var harType = repData.Channels[i].ID.ChType;
                var stdType = repData.Channels[i].ID.Standard;
                TableHeaderCell[][] headerCells;
                string[] footnote;

                switch (stdType)
                {
                    case StandardType.IEEE519:
                        // StandardTypeStr is read at 0, 1 and 2 in the IEEE 519, IEEE 2800 and
                        // default cases respectively.
                        footnote = new string[] { Limits.StandardTypeStr[0] };
                        switch (harType)
                        {
                            case HarReport.HarmonicType.THD:
                                headerCells = ReportConstants.HeaderCellsP95P99Yearly;
                                headerCells[0][1] = ReportConstants.WeeklyP95C2;
                                headerCells[0][2] = ReportConstants.DailyP99C2;
                                headerCells[1][0] = ReportConstants.THDResultR1;
                                headerCells[1][2] = ReportConstants.THDResultR1;
                                break;
                            case HarReport.HarmonicType.TDD:
                                // TDD under IEEE 519 has three result groups (weekly P95, weekly
                                // P99, daily P99), while THD has two.
                                headerCells = ReportConstants.HeaderCellsP95P99P99Yearly;
                                headerCells[0][1] = ReportConstants.WeeklyP95C2;
                                headerCells[0][2] = ReportConstants.WeeklyP99C2;
                                headerCells[0][3] = ReportConstants.DailyP99C2;
                                headerCells[1][0] = ReportConstants.TDDResultR1;
                                headerCells[1][2] = ReportConstants.TDDResultR1;
                                headerCells[1][4] = ReportConstants.TDDResultR1;
                                break;
                            default: continue;
                        }
                        break;
                    case StandardType.IEEE2800:
                        footnote = new string[] { Limits.StandardTypeStr[1] };
                        headerCells = ReportConstants.HeaderCellsP95P99Yearly;
                        switch (harType)
                        {
                            case HarReport.HarmonicType.TRD:
                                headerCells[0][1] = ReportConstants.WeeklyValueC2;
                                headerCells[0][2] = ReportConstants.DailyValueC2;
                                headerCells[1][0] = ReportConstants.TRDResultR1;
                                headerCells[1][2] = ReportConstants.TRDResultR1;
                                break;
                            default: continue;
                        }
                        break;
                    default:
                        footnote = new string[] { Limits.StandardTypeStr[2] };
                        headerCells = ReportConstants.HeaderCellsP95P99Yearly;
                        headerCells[0][1] = ReportConstants.WeeklyValueC2;
                        headerCells[0][2] = ReportConstants.DailyValueC2;
                        switch (harType)
                        {
                            case HarReport.HarmonicType.THD:
                                headerCells[1][0] = ReportConstants.THDResultR1;
                                headerCells[1][2] = ReportConstants.THDResultR1;
                                break;
                            case HarReport.HarmonicType.TRD:
                                headerCells[1][0] = ReportConstants.TRDResultR1;
                                headerCells[1][2] = ReportConstants.TRDResultR1;
                                break;
                            case HarReport.HarmonicType.TDD:
                                headerCells[1][0] = ReportConstants.TDDResultR1;
                                headerCells[1][2] = ReportConstants.TDDResultR1;
                                break;
                            default: continue;
                        }
                        break;
                }
                string anchor = "key=" + repData.Channels[i].TnAnStr + ";type=" + repData.Channels[i].ChTypeStr + ";std=" + Limits.StdTypeStr[(int)stdType];
                report.AddReport(repData.Channels[i].Header, headerCells, repVSTHW_Table[i], null, footnote, anchor, repVSTHW_LinkArray[i]);
            }
            report.GenerateReport(filePath);
        }
        /// <summary>
        /// Reads the year's VST report, adds one row per channel summarising this week, and writes
        /// it again. The row is labelled tNow minus 7 days, which is the last Sunday on a Sunday
        /// run; the year in the file name comes from the caller.
        /// </summary>
        void MakeReportVSTHY(DateTime tNow, string yearStrStartTime, HarReportData repDataVSTHW, string repLinkVSTHW)
        {
            string pathVSTHY = Path.Combine(FDirPqReport, yearStrStartTime + "R" + RecIdStr + "VShortHarYearlyReport.html");
            HarReportData repDataVSTHY = HarReport.ReadHarReport(pathVSTHY);
            AddRepVSTHW2RepVSTHY(tNow.AddDays(-7).ToString("MM/dd/yyyy"), repLinkVSTHW, repDataVSTHW, ref repDataVSTHY);

            // When neither the file on disk nor this week gave any channel, nothing is written.
            if (repDataVSTHY.Channels.Count == 0) return;

            var repVSTHY_Table = repDataVSTHY.GetTableArray();
            var repVSTHY_LinkArray = repDataVSTHY.GetLinkArray();
            HtmlReport reportVSTHY = new HtmlReport();
            reportVSTHY.InitializeReport("Yearly VST Harmonic Report", "R" + RecIdStr + " - " + Par.Rec.h.station + "<br>Yearly Very Short Time Harmonic Report");
            TableHeaderCell[][] headerCells = ReportConstants.HeaderCellsVSTHY;

            for (int iRep = 0; iRep < repDataVSTHY.Channels.Count; iRep++)
            {
                var harType = repDataVSTHY.Channels[iRep].ID.ChType;
                string headerText = repDataVSTHY.Channels[iRep].Header;
                headerCells[0][3].Text = (harType == HarReport.HarmonicType.TRD) ? "Max TRD (%)" : (harType == HarReport.HarmonicType.TDD) ? "Max TDD (%)" : "Max THD (%)";
                headerCells[0][4].Text = (harType == HarReport.HarmonicType.TRD) ? "Max TRD 99th (%)" : (harType == HarReport.HarmonicType.TDD) ? "Max TDD 99th (%)" : "Max THD 99th (%)";

                string anchor = "key=" + repDataVSTHY.Channels[iRep].TnAnStr + ";type=" + repDataVSTHY.Channels[iRep].ChTypeStr + ";";
                reportVSTHY.AddReport(headerText, headerCells, repVSTHY_Table[iRep], null, null, anchor, repVSTHY_LinkArray[iRep]);
            }
            reportVSTHY.GenerateReport(pathVSTHY);
        }
        /// <summary>
        /// Collapses each channel's daily rows into one yearly row: the week label plus the largest
        /// value of columns 2, 4, 5 and 6, each with three decimals. Cells such as "-" or "N/A"
        /// fail to parse and are ignored, so a week with no numbers shows 0.000. Rows shorter than
        /// 7 fields are skipped.
        /// </summary>
        public static void AddRepVSTHW2RepVSTHY(string weekOfDateStr, string repLinkVSTHW, HarReportData repDataVSTHW, ref HarReportData repDataVSTHY)
        {
            for (int i = 0; i < repDataVSTHW.Channels.Count; i++)
            {
                var rows = repDataVSTHW.Channels[i].Rows;
                double maxDaily = 0, maxTotalMax = 0, maxTotalRangeMax = 0, maxTotalPrctl = 0;
                // WeekOf,Daily VST Order Max,Daily VST Max,Daily VST Order Range,Daily VST Range,Daily VST Max 99 Percentile,Daily VST Max Range 99 Percentile
                foreach (string[] values in rows)
                {
                    if (values.Length < 7) continue;
                    if (double.TryParse(values[2], out double cur) && cur > maxDaily) maxDaily = cur;
                    if (double.TryParse(values[4], out double curMax) && curMax > maxTotalMax) maxTotalMax = curMax;
                    if (double.TryParse(values[5], out double curRange) && curRange > maxTotalRangeMax) maxTotalRangeMax = curRange;
                    if (double.TryParse(values[6], out double curP99) && curP99 > maxTotalPrctl) maxTotalPrctl = curP99;
                }
                string[] valuesVSTHY = new string[] { weekOfDateStr, maxDaily.ToString("F3"), maxTotalMax.ToString("F3"), maxTotalRangeMax.ToString("F3"), maxTotalPrctl.ToString("F3") };
                string headerText = repDataVSTHW.Channels[i].Header;
                string chTyp = repDataVSTHW.Channels[i].ChTypeStr;
                string chStr = repDataVSTHW.Channels[i].TnAnStr;
                repDataVSTHY.AddChannelRow(chStr, valuesVSTHY, repLinkVSTHW, headerText, HarReport.GetHarmonicType(chTyp), StandardType.NoStandard, true);
            }
        }

        /// <summary>
        /// Handles one fault record per call, the oldest matching cfg in DrvData. It moves the .dat
        /// and .cfg into Backup_H and reads the COMTRADE header. For each RVC trigger it groups the
        /// set bits into events, clears events whose surroundings show a dip or swell, and appends
        /// the remaining events to the day's RVC flag file. Finally it writes the edited samples
        /// back to DrvData under the name without its first character and moves the cfg there. An
        /// exception after the moves is logged and leaves both files in Backup_H.
        /// </summary>
        public void PostProcessFaults()
        {
            string[] arrPath;
            string likelyPath;
            try
            {
                arrPath = Directory.GetFiles(FDirDrvData, FPatternFaultCfg);
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc);
                return;
            }
            if (arrPath.Length == 0) return;            // no new fault file
            // The oldest file by creation time is handled first, so faults are processed in the
            // order they were recorded.
            likelyPath = arrPath.OrderBy(f => new FileInfo(f).CreationTime).First(); // read the oldest fault file first

            try
            {
                string orig_csvFileName = Path.GetFileNameWithoutExtension(likelyPath);
                string orig_datPath = Path.Combine(FDirDrvData, orig_csvFileName + ".dat");
                string newDatPath = Path.Combine(FDirHelperDatBackup, orig_csvFileName + ".dat");
                bool moveDatSuccess = false;
                // A .dat that cannot be moved is retried on later calls. The first failure for a
                // file only records its name, and each later failure counts up. Once the count
                // reaches 30, processing goes on without the .dat, so the cfg can still be moved
                // away and the next fault gets its turn.
                try
                {
                    Share.MoveAndReplace(orig_datPath, newDatPath);
                    moveDatSuccess = true;
                }
                catch (Exception exc)
                {
                    if (exc is IOException)
                    {
                        if (orig_csvFileName != FailedDatFileName)
                        {
                            Share.WriteLine($"{orig_csvFileName}.dat is not ready yet.");
                            FailedDatFileName = orig_csvFileName;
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
                        if (orig_csvFileName != FailedDatFileName)
                        {
                            Share.WriteExceptionMessage(exc, $"move {orig_csvFileName}.dat");
                            FailedDatFileName = orig_csvFileName;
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

                // CFG
                string orig_cfgPath = likelyPath;
                string newCfgPath = Path.Combine(FDirHelperDatBackup, orig_csvFileName + ".cfg");
                try
                {
                    Share.MoveAndReplace(orig_cfgPath, newCfgPath);
                }
                catch (Exception exc)
                {
                    if (exc is IOException)
                    {
                        Share.WriteLine($"{orig_csvFileName}.cfg is not ready yet.", false, true);
                        return;
                    }
                    else
                    {
                        Share.WriteExceptionMessage(exc, $"move {orig_csvFileName}.cfg");
                        return;
                    }
                }
                // With the .dat still in place, the moved cfg is not processed. Moving it out of
                // DrvData is what stops this fault from being picked again, and the retry state is
                // reset for the next file.
                if (!moveDatSuccess)
                {
                    NMoveDatFileFail = 0;
                    FailedDatFileName = "";
                    Share.WriteLine($"{orig_csvFileName}.dat cannot be processed.", false, true);
                    return;
                }

                #region Get fault data
                // CFG
                string orig_TrigFileName = orig_csvFileName.Substring(1);
                string trigDatPath = Path.Combine(FDirDrvData, orig_TrigFileName + ".dat");
                string trigCfgPath = Path.Combine(FDirDrvData, orig_TrigFileName + ".cfg");
                var arrCfgLines = Share.ReadAllLinesWithRetry(newCfgPath);
                string[] arrStr = arrCfgLines[1].Split(',');           // 2nd line
                if (arrStr.Length != 3) throw new Exception("Fault cfg file format error: 2nd line miss info (" + arrCfgLines[1] + ").");
                int nChTotal = Share.ExtractFirstPositiveInteger(arrStr[0]);     // total channels
                if (nChTotal < 0) throw new Exception("Fault cfg file format error: 2nd line invalid total channel number (" + arrStr[0] + ")");
                int nChA = Share.ExtractFirstPositiveInteger(arrStr[1]);         // A Ch
                if (nChA < 0) throw new Exception("Fault cfg file format error: 2nd line invalid A number (" + arrStr[1] + ")");
                int nChD = Share.ExtractFirstPositiveInteger(arrStr[2]);         // D Ch
                if (nChD < 0) throw new Exception("Fault cfg file format error: 2nd line invalid D number (" + arrStr[2] + ")");
                // In the COMTRADE layout, the lines after the nChTotal channel rows are: line
                // frequency, number of rates, "rate,last sample", start time, trigger time and
                // file type. The first of these is read into nSampleRate, and only a single rate
                // and BINARY data are accepted.
                int nSampleRate = (int)double.Parse(arrCfgLines[2 + nChTotal]);
                int nRates = Share.ExtractFirstPositiveInteger(arrCfgLines[3 + nChTotal]);
                if (nRates != 1) throw new Exception("Fault cfg file format error: nRates (" + arrCfgLines[3 + nChTotal] + ") != 1 ");
                arrStr = arrCfgLines[4 + nChTotal].Split(',');                 // sample rate line, nRates is already known as 1
                if (arrStr.Length < 2) throw new Exception("Fault cfg file format error: Sample Rate line miss info (" + arrCfgLines[4 + nChTotal] + ").");
                double trigSampleRate = double.Parse(arrStr[0]);
                if (trigSampleRate <= 0) throw new Exception("Fault cfg file format error: invalid sample rate (" + arrStr[0] + ")");
                uint trigEndSampleIdx = uint.Parse(arrStr[1]);
                if (trigEndSampleIdx < 0) throw new Exception("Fault cfg file format error: invalid end sample number (" + arrStr[1] + ")");
                // halfAvgCycle is the sample rate divided by that first value, e.g. 7680 / 60 =
                // 128 samples. It is the averaging window below, and sampleRateDivHalf (64) is the
                // step between windows.
                int halfAvgCycle = (int)(trigSampleRate / nSampleRate);
                int sampleRateDivHalf = halfAvgCycle / 2;
                // The start time uses the fixed COMTRADE format with microseconds; its time of day
                // becomes the base for event times in the flag file.
                DateTime ti = DateTime.ParseExact(arrCfgLines[5 + nChTotal],
                                                  "dd/MM/yyyy,HH:mm:ss.ffffff",
                                                  System.Globalization.CultureInfo.InvariantCulture);
                if (arrCfgLines[7 + nChTotal] != "BINARY") throw new Exception("Fault cfg file format error: Data File Type is not BINARY (" + arrCfgLines[7 + nChTotal] + ")");
                // Digital states are packed into 16-bit words after the analogs, e.g. 20 digitals
                // take 2 × ceil(20 / 16) = 4 bytes per sample.
                int nLeftBytesToSkip = 2 * (int)Math.Ceiling(nChD / 16.0);
                int nChRMS = Par.Rec.t.Length;
                // A trigger's bit sits nSkipD digital bits in, counted from the start of the
                // digital area. E.g. 20 digitals and 16 triggers put trigger 5 at bit 9, which is
                // byte 1, bit 1.
                int nSkipD = nChD - nChRMS;
                int[] rvcBitmapByteIdx = new int[_nRVC];
                int[] rvcBitmapBitIdx = new int[_nRVC];
                int[] rvcPrevPointBits = new int[_nRVC];
                int[] rvcNFaults = new int[_nRVC];
                List<int>[] listOfStart = new List<int>[_nRVC];
                List<int>[] listOfFinish = new List<int>[_nRVC];
                double[] countsToUnit = new double[_nRVC];
                for (int rvci = 0; rvci < _nRVC; rvci++)
                {
                    rvcBitmapByteIdx[rvci] = (_RvcTi[rvci] + nSkipD) / 8;
                    rvcBitmapBitIdx[rvci] = (_RvcTi[rvci] + nSkipD) % 8;
                    rvcPrevPointBits[rvci] = -1;
                    rvcNFaults[rvci] = 0;
                    listOfStart[rvci] = new List<int>();
                    listOfFinish[rvci] = new List<int>();
                    string[] arrLine = arrCfgLines[_RvcAi[rvci] + 2].Split(',');                 // 3th section: analogs
                    double countToUnitTmp = 0;
                    double.TryParse(arrLine[5], out countToUnitTmp);
                    countsToUnit[rvci] = countToUnitTmp;
                }
                int nBytePerSample = 8 + 2 * nChA;
                // All samples up to trigEndSampleIdx are kept in memory, one array per sample,
                // because RVC bits are edited in place before the whole record is written back.
                byte[][] arrFaultData = new byte[(int)trigEndSampleIdx][];
                using (FileStream fsr = Share.OpenFileWithRetry(newDatPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    for (int i = 0; i < trigEndSampleIdx; i++)
                    {
                        arrFaultData[i] = new byte[nBytePerSample + nLeftBytesToSkip];  // 8 TimeCode + nCh *2 (bytes per Ch) + digital state bytes
                        fsr.Read(arrFaultData[i], 0, nBytePerSample + nLeftBytesToSkip);

                        for (int rvci = 0; rvci < _nRVC; rvci++)
                        {
                            // Grouping into events: two set bits less than trigSampleRate samples
                            // (one second) apart are joined by setting every bit between them. A
                            // larger gap closes the current event at the previous set sample and
                            // opens a new one. E.g. at 7680 Hz, bits at 100 and 5000 merge, while
                            // bits at 100 and 9000 form two events.
                            if ((arrFaultData[i][nBytePerSample + rvcBitmapByteIdx[rvci]] & AppConst.BMask[rvcBitmapBitIdx[rvci]]) != 0)
                            {
                                if (rvcPrevPointBits[rvci] >= 0) // Last point is sag or swell
                                {
                                    if (i - rvcPrevPointBits[rvci] < trigSampleRate) // 1 sec
                                    {
                                        for (int j = rvcPrevPointBits[rvci] + 1; j < i; j++) // Previous & current point - 1 (previous and current points are detected sag/swell)
                                        {
                                            arrFaultData[j][nBytePerSample + rvcBitmapByteIdx[rvci]] |= AppConst.BMask[rvcBitmapBitIdx[rvci]];
                                        }
                                    }
                                    else
                                    {
                                        rvcNFaults[rvci]++;
                                        listOfFinish[rvci].Add(0);
                                        // While an event is open, listOfStart has one more entry
                                        // than rvcNFaults. The index rvcNFaults therefore always
                                        // names the entry just added.
                                        listOfFinish[rvci][rvcNFaults[rvci] - 1] = rvcPrevPointBits[rvci];
                                        listOfStart[rvci].Add(0);
                                        listOfStart[rvci][rvcNFaults[rvci]] = i;
                                    }
                                }
                                else
                                {                                            // No Last point
                                    listOfStart[rvci].Add(0);
                                    listOfStart[rvci][rvcNFaults[rvci]] = i;
                                }
                                rvcPrevPointBits[rvci] = i;                 // set last point to current point
                            }
                        }
                    }
                }
                // An event still open at the end of the data is closed at its last set sample, so
                // both lists end with rvcNFaults entries.
                for (int rvci = 0; rvci < _nRVC; rvci++)	// Last point
                {
                    if (rvcPrevPointBits[rvci] >= 0)
                    {
                        rvcNFaults[rvci]++;
                        listOfFinish[rvci].Add(0);
                        listOfFinish[rvci][rvcNFaults[rvci] - 1] = rvcPrevPointBits[rvci];
                    }
                }

                #region Check Sag/Swell & Write new dat
                for (int rvci = 0; rvci < _nRVC; rvci++)
                {
                    for (int j = 0; j < rvcNFaults[rvci]; j++)
                    {
                        bool removeFault = false;
                        // Each event is checked from one second before its start to one second
                        // after its end. Each window of halfAvgCycle samples has its mean square
                        // in units compared with the squared thresholds from InitRVC. Any window
                        // outside the dip-to-swell band removes the whole event, e.g. a mean
                        // square of 11000 against a dip of 11664.
                        int windowStartI = listOfStart[rvci][j] - (int)trigSampleRate;

                        for (int i = windowStartI, windowEndI = listOfFinish[rvci][j] + (int)trigSampleRate; i <= windowEndI; i += sampleRateDivHalf)
                        {
                            // Windows reaching past the data stop the check. A window before
                            // sample 0 is moved to start at 0 after logging how many samples were
                            // missing, so such events are only partly checked.
                            if (i + halfAvgCycle >= trigEndSampleIdx)
                            {
                                Share.WriteLine($"Cannot fully evaluate dip and swell for A{_RvcAi[rvci] + 1} of {orig_csvFileName}: fault reaching EOF", true);
                                break;
                            }
                            if (i < 0)
                            {
                                Share.WriteLine($"Cannot fully evaluate dip and swell for A{_RvcAi[rvci] + 1} of {orig_csvFileName}" +
                                    $": insufficient data before start of fault ({halfAvgCycle + i} available of {halfAvgCycle}" +
                                    $"samples required)", true);
                                i = 0;
                            }

                            // Use _RvcAnOffset[rvci] for accessing sag/swell data
                            double sum_p2 = 0;
                            for (int p = 0; p < halfAvgCycle; p++)
                            {
                                double n = BitConverter.ToInt16(arrFaultData[i + p], _RvcAnOffset[rvci]) * countsToUnit[rvci];
                                sum_p2 += n * n;
                            }
                            sum_p2 /= halfAvgCycle;
                            if (sum_p2 < _RvcDip_p2[rvci] || sum_p2 > _RvcSwell_p2[rvci])
                            {
                                removeFault = true;
                                break;
                            }
                        }
                        if (removeFault)
                        {
                            for (int i = listOfStart[rvci][j]; i <= listOfFinish[rvci][j]; i++)
                            {
                                // Clearing covers only the event's own span, including the bits
                                // filled in while grouping, not the one-second margins.
                                arrFaultData[i][nBytePerSample + rvcBitmapByteIdx[rvci]] &= AppConst.NotBMask[rvcBitmapBitIdx[rvci]]; // set to zero
                            }
                        }
                    }
                }
                #endregion

                #region Write Flag files
                // Flag output is written when some RVC trigger had at least one event before the
                // dip/swell check, even if that check then removed all of them.
                bool hasNonZeroSize = false;
                for (int i = 0; i < rvcNFaults.Length; i++)
                {
                    if (rvcNFaults[i] > 0)
                    {
                        hasNonZeroSize = true;
                        break;
                    }
                }
                if (hasNonZeroSize)
                {
                    #region Process and write output files
                    // The cfg row at index 11 + nChTotal is split, and its second field is parsed
                    // as a status code. Share.IsSync turns it into S or U for every row written
                    // from this record.
                    var clockSync = arrCfgLines[11 + nChTotal].Split(',');
                    string strRvcFlag = "U";
                    if (AppMath.TryParseIntSimple(clockSync[1], out int statusCode))
                        if (Share.IsSync(statusCode))
                            strRvcFlag = "S";
                    string timecode;
                    // The timecode is the fourth field of that row when it has more than four
                    // fields; otherwise it is the first field of the row at 9 + nChTotal.
                    if (clockSync.Length > 4)
                    {
                        timecode = clockSync[3];
                    }
                    else
                    {
                        var triggerTime = arrCfgLines[9 + nChTotal].Split(',');
                        if (triggerTime.Length >= 1)
                        {
                            timecode = triggerTime[0];
                        }
                        else
                        {
                            timecode = Share.TimeCodeOf(ti).ToString();
                        }
                    }

                    // One RVC flag file per day of the record's start time, opened for append so
                    // several faults of that day add to it.
                    string pathRvcFlag = Path.Combine(FDirPqRawFlg, ti.ToString("yyyyMMdd") + "R" + RecIdStr + "RvcFlag.csv");
                    TimeSpan fDiff = ti - ti.Date;
                    using (StreamWriter sw = new StreamWriter(Share.OpenFileWithRetry(pathRvcFlag, FileMode.Append, FileAccess.Write, FileShare.Read)))
                    {
                        // The last halfAvgCycle samples are not scanned, so an event still open
                        // there is never written.
                        uint validEndSamples = (uint)(trigEndSampleIdx - halfAvgCycle);
                        int[] prevPointStatus = new int[_nRVC];
                        string[] startTime = new string[_nRVC];

                        // Initial state set from first frame
                        for (int rvci = 0; rvci < _nRVC; rvci++)
                        {
                            // Status 2 marks a bit already set at the first sample. That event
                            // began before the record and is ignored until its bit clears, after
                            // which normal tracking starts.
                            int pointStatus = ((arrFaultData[0][nBytePerSample + rvcBitmapByteIdx[rvci]] & AppConst.BMask[rvcBitmapBitIdx[rvci]]) == 0) ? 0 : 1;
                            if (pointStatus == 1)
                            {
                                prevPointStatus[rvci] = 2;
                            }
                        }

                        for (uint i = 1; i < validEndSamples; i++)
                        {
                            for (int rvci = 0; rvci < _nRVC; rvci++)
                            {
                                int pointStatus = ((arrFaultData[i][nBytePerSample + rvcBitmapByteIdx[rvci]] & AppConst.BMask[rvcBitmapBitIdx[rvci]]) == 0) ? 0 : 1;
                                if (prevPointStatus[rvci] == 2)
                                {
                                    if (pointStatus == 0)
                                    {
                                        prevPointStatus[rvci] = 0;
                                    }
                                }
                                else if (pointStatus != prevPointStatus[rvci])
                                {
                                    // Times are the record's start time of day plus i / sample
                                    // rate seconds, e.g. sample 3840 at 7680 Hz is 0.5 s after the
                                    // start.
                                    long deltaTicks = (long)((i / trigSampleRate) * TimeSpan.TicksPerSecond);
                                    TimeSpan timeDiff = new TimeSpan(fDiff.Ticks + deltaTicks);
                                    string milliseconds = AppMath.TimeSpanToDateTimeString(timeDiff);

                                    if (pointStatus == 1)
                                    {
                                        prevPointStatus[rvci] = pointStatus;
                                        startTime[rvci] = milliseconds;
                                    }
                                    else
                                    {
                                        // A clear bit after a set one is written only if a start
                                        // time was recorded. A 1 → 0 change without a start, as
                                        // after status 2, just updates the state.
                                        if (string.IsNullOrEmpty(startTime[rvci])) // prev is zero & current is norm => no fault
                                        {
                                            prevPointStatus[rvci] = pointStatus;
                                        }
                                        else
                                        {
                                            string fileType = "";
                                            // The text from the first 'F' on in the cfg name, e.g.
                                            // "F12" from "PR05F12", is written as the file type.
                                            int FIndex = orig_csvFileName.IndexOf('F');
                                            if (FIndex >= 0)
                                            {
                                                fileType = orig_csvFileName.Substring(FIndex);
                                            }
                                            // Row fields: analog label, start time, end time,
                                            // timecode, sync flag and file type.
                                            string writeStr = $"A{_RvcAi[rvci] + 1},{startTime[rvci]},{milliseconds},{timecode},{strRvcFlag},{fileType}";
                                            sw.WriteLine(writeStr);
                                            prevPointStatus[rvci] = pointStatus;
                                            startTime[rvci] = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
                #endregion

                #region Write files & delete old files
                // The edited samples, with cleared and filled RVC bits, are written under the new
                // name first; only then is the backup .dat deleted and the cfg moved next to it.
                using (FileStream fsw = Share.OpenFileWithRetry(trigDatPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    for (int i = 0; i < trigEndSampleIdx; i++)
                    {
                        fsw.Write(arrFaultData[i], 0, arrFaultData[i].Length);
                    }
                }
                Share.DeleteFileWithRetry(newDatPath);
                Share.MoveAndReplace(newCfgPath, trigCfgPath);
                #endregion
                #endregion
            }
            catch (Exception exc)
            {
                Share.WriteExceptionMessage(exc);
            }
        }
        /// <summary>
        /// Queues yesterday's daily trend files, the current week's trend, the flicker and harmonic
        /// files into one PQDIF converter named by yesterday's date, then starts it. It relies on
        /// the maps built by InitPqdif. On Sundays the year's weekly P99 and P95 harmonic files are
        /// added as well.
        /// </summary>
        public void ConvertPqdif(CPqDateTime pqDateTime)
        {
            ComtradeToPqdifConverter devInit = new ComtradeToPqdifConverter(FDirPqdifData + "\\" + pqDateTime.DateStrYesterday + "R" + RecIdStr, 8);
            devInit.AddComtrade(FDirPqData + "\\" + pqDateTime.DateStrYesterday + "TrR" + RecIdStr + "_3sec", DataSourceName, "Trigger values - daily 3sec", false,
                                CmtrPqdTrChannelMap, CmtrPqdTrPhase, CmtrPqdTrQuantityMeasured, CmtrPqdTrQuantityUnits, CmtrPqdTrQuantityCharacteristicID, CmtrPqdTrNeedMultipleForPercent);
            devInit.AddComtrade(FDirPqData + "\\" + pqDateTime.DateStrYesterday + "TrR" + RecIdStr, DataSourceName, "Trigger values - daily 10min trend", true,
                                CmtrPqdTrChannelMap, CmtrPqdTrPhase, CmtrPqdTrQuantityMeasured, CmtrPqdTrQuantityUnits, CmtrPqdTrQuantityCharacteristicID, CmtrPqdTrNeedMultipleForPercent);
            devInit.AddComtrade(FDirPqData + "\\" + pqDateTime.DateStrLastSunday + "TrR" + RecIdStr + "_Weekly", DataSourceName, "Trigger values - weekly 2hr trend", true,
                                CmtrPqdTrChannelMap, CmtrPqdTrPhase, CmtrPqdTrQuantityMeasured, CmtrPqdTrQuantityUnits, CmtrPqdTrQuantityCharacteristicID, CmtrPqdTrNeedMultipleForPercent);
            // Flicker files are added only when some voltage channel records Pst. They use the
            // fixed PST or PLT characteristic instead of per-channel characteristic arrays.
            if (CmtrPqdFkrChannelMap.Length != 0)
            {
                devInit.AddComtrade(FDirPqData + "\\" + pqDateTime.DateStrYesterday + "FkrR" + RecIdStr, DataSourceName, "PST", false,
                                CmtrPqdFkrChannelMap, CmtrPqdFkrPhase, null, null, null, null, Phase.None, QuantityMeasured.Voltage, QuantityUnits.None, QuantityCharacteristic.FlkrPST);
                devInit.AddComtrade(FDirPqData + "\\" + pqDateTime.DateStrLastSunday + "FkrR" + RecIdStr + "_Weekly", DataSourceName, "PLT", false,
                                CmtrPqdFkrChannelMap, CmtrPqdFkrPhase, null, null, null, null, Phase.None, QuantityMeasured.Voltage, QuantityUnits.None, QuantityCharacteristic.FlkrPLT);
            }
            if (NHarTrCh != 0)
            {
                for (int i = 0; i < NHarTrCh; i++)
                {
                    #region Add daily files
                    // Position 0 of the shared 50-entry characteristic map is set to this slot's
                    // total-distortion characteristic before the slot's files are added, so each
                    // slot's total column is labelled THD, TRD or TDD to match its type.
                    CmtrPqdHarQuantityCharacteristicID_All[0] = CmtrPqdHarQuantityCharacteristicID[i];
                    #region VSTHD
                    string fileName_Daily = FDirPqVShortHarData + "\\" + pqDateTime.DateStrYesterday + IdvHarNames[i] + "_VShort_3sec_Daily";
                    devInit.AddComtrade(fileName_Daily, DataSourceName, IdvHarAnStr[i] + " 3sec daily harmonic", false,
                                        CmtrPqdHarChannelMap_All, null, null, null, CmtrPqdHarQuantityCharacteristicID_All, null,
                                        CmtrPqdHarPhase[i], CmtrPqdHarQuantityMeasured[i], QuantityUnits.Percent, null, true);
                    fileName_Daily = FDirPqHarData + "\\" + pqDateTime.DateStrStartOfYear + IdvHarNames[i] + "_VShort_3sec_Daily_99";
                    devInit.AddComtrade(fileName_Daily, DataSourceName, IdvHarAnStr[i] + " 3sec daily harmonic 99%", false,
                                        CmtrPqdHarChannelMap_All, null, null, null, CmtrPqdHarQuantityCharacteristicID_All, null,
                                        CmtrPqdHarPhase[i], CmtrPqdHarQuantityMeasured[i], QuantityUnits.Percent, null, true);
                    #endregion
                    #region STHW
                    string fileName_Weekly = FDirPqShortHarData + "\\" + pqDateTime.DateStrLastSunday + IdvHarNames[i] + "_Short_10min_Weekly";
                    devInit.AddComtrade(fileName_Weekly, DataSourceName, IdvHarAnStr[i] + " 10min weekly harmonic", false,
                                        CmtrPqdHarChannelMap_All, null, null, null, CmtrPqdHarQuantityCharacteristicID_All, null,
                                        CmtrPqdHarPhase[i], CmtrPqdHarQuantityMeasured[i], QuantityUnits.Percent, null, true);
                    #endregion
                    #endregion
                }
                if (pqDateTime.IsSundayToday)
                {
                    for (int i = 0; i < NHarTrCh; i++)
                    {
                        #region Add weekly files
                        CmtrPqdHarQuantityCharacteristicID_All[0] = CmtrPqdHarQuantityCharacteristicID[i];
                        #region STHY99
                        string fileNamePrev_Weekly99 = FDirPqHarData + "\\" + pqDateTime.DateStrYearOfLastSunday + IdvHarNames[i] + "_Short_10min_Weekly_99";
                        devInit.AddComtrade(fileNamePrev_Weekly99, DataSourceName, IdvHarAnStr[i] + " 10min weekly harmonic 99%", false,
                                            CmtrPqdHarChannelMap_All, null, null, null, CmtrPqdHarQuantityCharacteristicID_All, null,
                                            CmtrPqdHarPhase[i], CmtrPqdHarQuantityMeasured[i], QuantityUnits.Percent, null, true);
                        #endregion
                        #region STHY95
                        string fileNamePrev_Weekly95 = FDirPqHarData + "\\" + pqDateTime.DateStrYearOfLastSunday + IdvHarNames[i] + "_Short_10min_Weekly_95";
                        devInit.AddComtrade(fileNamePrev_Weekly95, DataSourceName, IdvHarAnStr[i] + " 10min weekly harmonic 95%", false,
                                            CmtrPqdHarChannelMap_All, null, null, null, CmtrPqdHarQuantityCharacteristicID_All, null,
                                            CmtrPqdHarPhase[i], CmtrPqdHarQuantityMeasured[i], QuantityUnits.Percent, null, true);
                        #endregion
                        #endregion
                    }
                }
            }
            int result = devInit.StartConvert();
        }

        /// <summary>
        /// Derives every date and file-name stem the processing needs from one run time. Days count
        /// back to the last Sunday, and a Sunday run counts a full 7 and reaches the previous
        /// Sunday. That way the daily run always covers yesterday, and on Sunday the week just
        /// ended is complete. The week-of-year fields are set only on Sundays and keep default
        /// values otherwise.
        /// </summary>
        public class CPqDateTime
        {
            public DateTime TNow;
            public DateTime TYesterday;
            public DateTime TLastSunday;
            public int DaysFromLastSundayToNow;
            public bool IsSundayToday;
            public int Yesterday_DayOfYear;
            public string DateStrYesterday;
            public string DateStrLastSunday;
            public string DateStrStartOfYear;
            public DateTime T1stSundayOfYear;
            public DateTime T1stDayOfYear_LastSunday;
            public int LastSunday_DayOfYear;
            public int LastSunday_WeekOfYear;
            public string DateStrYearOfLastSunday;

            public CPqDateTime(DateTime tNow)
            {
                TNow = tNow;
                // DayOfWeek numbers Sunday 0 through Saturday 6, so a Wednesday gives 3 and
                // TLastSunday three days earlier.
                DaysFromLastSundayToNow = (int)tNow.DayOfWeek;
                if (DaysFromLastSundayToNow == 0)
                {
                    DaysFromLastSundayToNow = 7;
                    IsSundayToday = true;
                }
                TLastSunday = tNow.AddDays(-1 * DaysFromLastSundayToNow);
                TYesterday = tNow.AddDays(-1);
                Yesterday_DayOfYear = TYesterday.DayOfYear;
                DateStrYesterday = TYesterday.ToString("yyyyMMdd");
                // The format writes the year followed by a literal 0101, i.e. January 1 of
                // yesterday's year, so a run on January 1 still files into the year just ended.
                DateStrStartOfYear = TYesterday.ToString("yyyy0101");
                DateStrLastSunday = TLastSunday.ToString("yyyyMMdd");
                if (IsSundayToday)
                {
                    LastSunday_DayOfYear = TLastSunday.DayOfYear;
                    // The week index counts 7-day blocks from January 1, not calendar weeks: days
                    // 1-7 of the year are week 0, and day 15 is week 2.
                    LastSunday_WeekOfYear = (LastSunday_DayOfYear - 1) / 7;
                    T1stDayOfYear_LastSunday = TLastSunday.AddDays(1 - LastSunday_DayOfYear);
                    int firstDayOfWeek = (int)T1stDayOfYear_LastSunday.DayOfWeek;
                    // If January 1 is not a Sunday, the first Sunday is 7 - weekday days later,
                    // e.g. a Tuesday start (2) moves 5 days ahead.
                    if (firstDayOfWeek == 0) T1stSundayOfYear = T1stDayOfYear_LastSunday;
                    else T1stSundayOfYear = T1stDayOfYear_LastSunday.AddDays(7 - firstDayOfWeek);
                    DateStrYearOfLastSunday = TLastSunday.ToString("yyyy");
                }
            }
        }
    }
}
