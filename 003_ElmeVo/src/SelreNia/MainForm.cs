/*
 * Lets the user pick an SCD file, choose IED names from it, and turn its GOOSE and Sampled Value
 * definitions into the recorder's '.par' and '.gpar' settings. MainForm_Load must run first: it
 * fills the static Share fields (BINDir, LogTextBox, Trace) that every later log line and command
 * file relies on. Selecting a file or toggling the SEL subscriber option rebuilds the IED check
 * list through LoadIedNameCheckList. button_Start_Click reads Recorder.inf, builds the SCD,
 * PARecord and GPARecord objects, fills GOOSE devices and assigns SV streams to analog channels,
 * asks for confirmation, writes both files and drops an Init618 command. A timer polls BINDir for
 * '.tcmd' files and closes the form when one named CLOS appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleLio;
using ValviTor;
using AppSCD;
using ElmeVo;
using static ElmeVo.ArrayExtensions;  // Allows IndexOf<T>() extension methods

namespace SelreNia
{
  public partial class MainForm : Form
  {
    #region "General Variables"
    /// <summary>
    /// Single shared form. The private constructor forces callers through this property, which
    /// creates the form on first use. After the form closes, the next access builds a fresh one.
    /// </summary>
    public static MainForm Instance
    {
      get
      {
        if (OpenMainForm == null)
        {
          OpenMainForm = new MainForm();
          // Clearing the static reference on close means a closed, disposed form is never handed
          // out again.
          OpenMainForm.FormClosed += (sender, e) => { OpenMainForm = null; };
        }
        return OpenMainForm;
      }
    }

    private static MainForm OpenMainForm;
    const string TTRACE_NAME = "TTrace";
    /// <summary>
    /// Read from Recorder.inf on each Start. It also selects the 'R&lt;id&gt;.par' file and the
    /// GPARecord.
    /// </summary>
    private string RecID = "";
    /// <summary>
    /// Scratch list with two uses. LoadIedNameCheckList uses it to drop duplicate names and empties
    /// it afterward. button_Start_Click refills it from the checked items.
    /// </summary>
    private List<string> IEDNames { get; set; } = new List<string>();
    const string TCMD_extension = "tcmd";
    /// <summary>
    /// Remembers the 'Translate For' choice while SEL subscriber mode forces 'Goose Only', so it
    /// can be restored when the mode is turned off.
    /// </summary>
    private int comboBox_TranslateFor_PreviousSelection = 0;

    // For the note in Instruction 'Warning_SV'
    private const string Warning_SV = "Analog channel descriptions, trigger channels, and Alarms need to be verified after configuration. ";
    // For the note in Instruction 'Warning_Goose'
    private const string Warning_Goose = "Trigger information on GOOSE will be deleted and must be redone. ";
    #endregion
    private MainForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Share must be set up before anything calls Share.WriteLine or Share.Trace. The trace starts
    /// in BINDir and is reopened under SetupPath once Recorder.inf has been read.
    /// </summary>
    private void MainForm_Load(object sender, EventArgs e)
    {
      Share.SelfAppName = "SelreNia";       // Do not include the extension
      Share.BINDir = Application.StartupPath;       // The default, can be changed in "Recorder.inf"
      Share.LogTextBox = textBox_Msg;
      Share.Trace = new QuaneBex.CTrace(Share.BINDir, TTRACE_NAME, 10, 20, 90, "wri");

      // Delete "*.tcmd" files in Share.BINDir
      GetRecCmd();
      // GetRecCmd has just removed any '.tcmd' files left from earlier, so an old CLOS file can't
      // close the form on the first tick.
      timer_GetTcmd.Enabled = true;

      // Reload color settings.
      statusStrip_MainForm.BackColor = statusStrip_MainForm.BackColor;

      // 'Translate For'
      comboBox_TranslateFor.SelectedIndex = 0;
    }

    /// <summary>
    /// The text box shows the dialog's FileName after it closes. The IED list is rebuilt only when
    /// that path names an existing file.
    /// </summary>
    private void button_SelectSCD_Click(object sender, EventArgs e)
    {
      openFileDialog_SelectSCD.Title = "Select SCD file";
      openFileDialog_SelectSCD.Filter = "SCD file (*.scd)|*.scd";
      openFileDialog_SelectSCD.FilterIndex = 1;
      openFileDialog_SelectSCD.ShowDialog(this);
      textBox_ScdFileDir.Text = openFileDialog_SelectSCD.FileName;
      // Only load IEDName from scd when file exists.
      if (File.Exists(textBox_ScdFileDir.Text)) LoadIedNameCheckList();
    }




    // Suppress CA1502 warning for the large method
#pragma warning disable CA1502
    private void button_Start_Click(object sender, EventArgs e)
#pragma warning restore CA1502
    {
      // Disable MainForm first
      enableMainForm(false);

      // Raised after each finished step. The catch block reports it as 'Code<n>' so a log entry
      // points to the step that threw. For example, a non-numeric RecID throws inside int.Parse
      // and is logged while the value is still 4 or 5.
      int processPosition = 0; // Used for messageDialogs 
      // Set on success and in the catch block, which logs its own abort line. The finally block
      // therefore writes 'Translation aborted' only after one of the early returns.
      bool isFinished = false; // False when the translation stops early

      try
      {
        // Each early return below still runs the finally block, which re-enables the form.
        Share.WriteLine($"=== {comboBox_TranslateFor.SelectedItem?.ToString()} Translation Started ===", false, false);

        #region "Check SCD File Selected"
        string msg = "";
        if (!(File.Exists(textBox_ScdFileDir.Text)))
        {
          msg = ">> Error: Please select a valid SCD file.";
          Share.WriteLine(msg, false, false);
          return;
        }
        processPosition = 1;
        #endregion

        #region "Check IED(s) Selected"
        // Rebuilt from the ticked items on every Start, so the SCD class only sees names selected
        // right now.
        IEDNames.Clear();
        foreach (var item in checkedListBox_IedName.CheckedItems)
          IEDNames.Add(item.ToString());
        if (!(IEDNames.Count > 0))
        {
          msg = ">> Error: Please select IED Name(s)";
          Share.WriteLine(msg, false, false);
          return;
        }
        processPosition = 2;
        #endregion

        string scdDir = textBox_ScdFileDir.Text;

        #region "Read Recorder.inf"
        RecInf inf = new RecInf(Share.BINDir);
        // Any value other than 0 stops the run with a message. The codes -1, -2 and -3 get their
        // own text.
        switch (inf.initialized)
        {
          case 0: break;                // OK
          case -1:
            msg = ">> Error: Cannot read 'Recorder.inf'.";
            Share.WriteLine(msg, false, false);
            return;
          case -2:
            msg = $">> Error: Cannot find '{inf.recInfDir}'.";
            Share.WriteLine(msg, false, false);
            return;
          case -3:
            msg = ">> Error: 'Recorder.inf' is too large.";
            Share.WriteLine(msg, false, false);
            return;
          default:                      // Should not reach here.
            msg = ">> Error: Couldn't read 'Recorder.inf'.";
            Share.WriteLine(msg, false, false);
            return;
        }
        RecID = inf.GetAttributes("RecID");
        Share.SetupPath = inf.GetAttributes("SetupPath");
        // Both values are required: RecID builds the '.par' file name and is parsed as an integer,
        // and SetupPath is where the trace, '.par' and '.gpar' live.
        if (RecID == "" || Share.SetupPath == "")
        {
          msg = ">> Error: 'RecID' or 'SetupPath' is empty in 'Recorder.inf'.";
          Share.WriteLine(msg, false, false);
          return;
        }
        // Now that we have the Setup Path
        Share.Trace = new QuaneBex.CTrace(Share.SetupPath, TTRACE_NAME, 10, 20, 90, "wri");
        // If the trace can't be opened under SetupPath, the error is logged, tracing goes back to
        // BINDir and the run stops.
        if (Share.Trace.Err != "")             // If failed to create/open file, use BINDir
        {
          Share.WriteLine(Share.Trace.Err, false, false);
          Share.Trace = new QuaneBex.CTrace(Share.BINDir, TTRACE_NAME, 10, 20, 90, "wri");
          return;
        }
        processPosition = 3;
        #endregion

        #region "Check if par should be translated"
        // Selection index 0 ('Goose and SV') leaves both flags true. Index 1 turns off the '.par'
        // (SV) work and index 2 turns off the GOOSE work. The GPARecord is still built for either
        // choice, but it is written only when translateGooseInSV is true.
        bool translateGooseInSV = true;     // Whether Goose should be translated
        bool translateGPAR = true;
        switch (comboBox_TranslateFor.SelectedIndex)
        {
          case 1:   // Goose Only
            translateGPAR = false;
            break;
          case 2:   // SV Only
            translateGooseInSV= false;
            break;
        }

        processPosition = 4;
        #endregion

        #region "Create SCD class"
        // The SEL flag is passed through so the SCD class can parse esel:GooseSubscription data.
        // The count nSelGoose and the list SelGseDevices below come from it.
        SCD scd = new SCD(scdDir, IEDNames, checkBox_SelGooseTransMethod.Checked);
        processPosition = 5;
        #endregion

        #region "Read *.par if SV available"
        PARecord par = null;
        if (translateGPAR)
        {
          // The RecID is parsed and zero-padded to two digits: RecID "3" gives
          // '<SetupPath>\R03.par'.
          string parDir = $"{Share.SetupPath}\\R{int.Parse(RecID):D2}.par";
          if (!File.Exists(parDir))
          {
            msg = $">> Cannot find '{parDir}'.";
            Share.WriteLine(msg, false, false);
            return;
          }
          par = new PARecord(Share.SetupPath, int.Parse(RecID));    // Create PARecord class
          processPosition = 6;
          par.ReadRec(""); // Input r filename is not used
          processPosition = 7;
          Share.WriteLine($"PAR file selected: '{par.FullFileName}'", false, false);   // Log
        }
        processPosition = 8;
        #endregion

        #region "Read *.gpar"
        GPARecord GooseDeviceCollection = new GPARecord(Share.SetupPath, int.Parse(RecID));
        GooseDeviceCollection.GoDevCollect.CapRetrans = RETRANS.NOCAP;
        // The GOOSE device array is sized from the SCD counts before filling. The SEL branch fills
        // it by subscription index k and the standard branch by the running counter i.
        if (checkBox_SelGooseTransMethod.Checked) GooseDeviceCollection.GoDevCollect.GoDevs = new GooseDevice[scd.nSelGoose];
        else GooseDeviceCollection.GoDevCollect.GoDevs = new GooseDevice[scd.nGoose];
        processPosition = 9;
        #endregion

        #region "Fill 618 Goose Information"
        // Sized for every SV stream in the SCD. Only the first j entries are filled, in IED/AP/LD
        // order, and j is handed on to the reorder dialog.
        string[] smvIds = new string[scd.nSV];
        string[] fullExtRefs = new string[scd.nSV];
        int i = 0; // Goose device count
        int j = 0; // Sv stream count

        int totalGoosePoints = 0;
        processPosition = 10;
        #region "SEL Goose"
        // SEL mode reads GOOSE data from the subscriptions, not from GSEControl blocks. SV streams
        // are not collected in this mode, so j stays 0.
        if (checkBox_SelGooseTransMethod.Checked && scd.nSelGoose != 0)
        {
          for (int k = 0/*GooseDeviceIndex*/; k < scd.SelGseDevices.Count; k++)
          {
            esel_GooseSubscription selGoose = scd.SelGseDevices[k];        // Shorter naming

            IED ied = null;
            AccessPoint ap = null;
            LDevice ld = null;
            bool match = false;
            // Finds the first IED whose name equals the subscription's selfIedName that holds an
            // LDevice with the matching inst. The three break checks leave all nested loops at the
            // first hit.
            foreach (IED iedIn in scd.Ied)
            {
              if (iedIn.name == selGoose.selfIedName)
              {
                foreach (AccessPoint apIn in iedIn.AP)
                {
                  foreach (LDevice ldIn in apIn.LD)
                  {
                    if (ldIn.inst == selGoose.ldInst)
                    {
                      ied = iedIn;
                      ap = apIn;
                      ld = ldIn;
                      match = true;
                      break;
                    }
                  }
                  if (match)
                  {
                    break;
                  }
                }
                if (match)
                {
                  break;
                }
              }
              if (match)
              {
                break;
              }
            }
            if (!match)
            {
              msg = ($">> Error: No matching LDevice found for esel:GooseSubscription \" " +
              selGoose.iedName + "/" + selGoose.ldInst + "\".");
              Share.WriteLine(msg, false, false);
              return;
            }
            var gooseDevice = new GooseDevice()
            {
              DeviceName = selGoose.iedName,
              CbRef = selGoose.goCbRef,
              GoId = selGoose.appId,
              DatSet = selGoose.datSetRef,

              NumPoints = (uint)selGoose.nPoints,
              Points = new GoosePoint[selGoose.nPoints]
            };
            // Runs across all RxEntries of one subscription, so each entry's points follow the
            // previous entry's in gooseDevice.Points.
            int jDevice = 0;  // GoosePoint[index]
            for (int jEntry = 0; jEntry < selGoose.esel_GooseRxEntry.Count; jEntry++)
            {
              esel_GooseRxEntry rxEntry = selGoose.esel_GooseRxEntry[jEntry];
              for (int h = 0; h < rxEntry.Type.Count; h++, jDevice++, totalGoosePoints++)
              {
                GOOSE_POINT_TYPE tempType;
                // The SCD type string picks the point type: "BVstring13" becomes Quality,
                // "Utctime" becomes Timestamp, and anything else is treated as a status value.
                if (rxEntry.Type[h] == "BVstring13") tempType = GOOSE_POINT_TYPE.Quality;
                else if (rxEntry.Type[h] == "Utctime") tempType = GOOSE_POINT_TYPE.Timestamp;
                else tempType = GOOSE_POINT_TYPE.StatusValue;

                if (rxEntry.IsInput[h])
                {
                  // Only the text before the first '$' is compared with ExtRef.intAddr: a PreFix
                  // of "a$b" is matched as "a".
                  string prefLnClassLnInst = rxEntry.PreFix[h].Split('$')[0];
                  ExtRef tempExtRef = null;

                  foreach (ExtRef extRef in ld.ExtRef)
                  {
                    if (extRef.intAddr == prefLnClassLnInst)
                    {
                      tempExtRef = extRef;
                      break;
                    }
                  }
                  // An input point with no matching ExtRef in the matched LDevice stops the whole
                  // translation.
                  if (tempExtRef == null)
                  {
                    msg = ($">> Error: \"" + selGoose.iedName + "\" No matching ExtRef from Inputs for esel:GooseRxEntry \" " +
                      rxEntry.tdlString + "\".");
                    Share.WriteLine(msg, false, false);
                    return;
                  }
                  gooseDevice.Points[jDevice] = new GoosePoint()
                  {
                    Type = tempType,
                    Name = selGoose.iedName + " " + selGoose.ldInst + "/" +
                    tempExtRef.prefix + tempExtRef.lnClass + tempExtRef.lnInst + "." + tempExtRef.doName + "." + tempExtRef.daName
                  };
                }
                else
                {
                  // Non-input points are named only by IED, LDevice and SCD type, since no ExtRef
                  // describes them.
                  gooseDevice.Points[jDevice] = new GoosePoint()
                  {
                    Type = tempType,
                    Name = selGoose.iedName + " " + selGoose.ldInst + " (" + rxEntry.Type[h] + ")"
                  };
                }
              }
            }
            GooseDeviceCollection.GoDevCollect.GoDevs[k/*GooseDeviceIndex*/] = gooseDevice;
          }
        }
        #endregion
        else
        {
          #region "IED - AP - LD"
          foreach (IED ied in scd.Ied)
          {
            // Only IEDs and access points flagged by the SCD class as matching the selected names
            // are translated.
            if (!ied.hasOurName) { continue; }
            foreach (AccessPoint ap in ied.AP)
            {
              if (!ap.hasOurName) { continue; }
              foreach (LDevice ld in ap.LD)
              {
                if (ld.hasGoose)
                {
                  foreach (GSEControl goDev in ld.GSEC)
                  {
                    // Each GSEControl must point to exactly one DataSet in its LDevice. The
                    // counter is checked after the scan: 0 or 2+ matches stop the run.
                    int checkDataSetOnce = 0;
                    foreach (DataSet ds in ld.DS)
                    {
                      if (goDev.datSet != ds.name) continue;
                      checkDataSetOnce++;
                      // 618 can accept up to 8000 points in total in translated Goose.
                      var gooseDevice = new GooseDevice()
                      {
                        DeviceName = ied.name,
                        CbRef = $"{ied.name}{ld.inst}" + $"/{ld.lnClass_LN0}" + $"$GO" + "$" + goDev.name,
                        GoId = goDev.appID,
                        DatSet = $"{ied.name}{ld.inst}" + $"/{ld.lnClass_LN0}" + $"$" + goDev.datSet,

                        NumPoints = (uint)ds.FCDA.Count,
                        Points = new GoosePoint[ds.FCDA.Count]
                      };

                      for (int k = 0; k < ds.FCDA.Count; k++)
                      {
                        gooseDevice.Points[k] = new GoosePoint()
                        {
                          Type = (GOOSE_POINT_TYPE)GPARecord.GOOSE_POINT_TYPE_Strings.IndexOf(ds.FCDA[k].daName),
                          Name = $"{ied.name} " + ds.FCDA[k].ldInst + $"/{ds.FCDA[k].prefix}{ds.FCDA[k].lnClass}{ds.FCDA[k].lnInst}" + $".{ds.FCDA[k].doName}" + $".{ds.FCDA[k].daName}"
                        };
                        if (gooseDevice.Points[k].Type == (GOOSE_POINT_TYPE)(-1))
                        {
                          Share.WriteLine($">> SCD Error: Found unsupported Goose Point type: '{ds.FCDA[k].daName}'", false, false);
                          Share.WriteLine($">> Path: IED ({ied.name}), AP ({ap.name}), LD ({ld.desc}), LN0, DS ({goDev.datSet}) ", false, false);
                          return;
                        }
                        totalGoosePoints++;
                      }
                      // i advances once per GSEControl–DataSet pair. It indexes the array that was
                      // sized by scd.nGoose.
                      GooseDeviceCollection.GoDevCollect.GoDevs[i] = gooseDevice;
                      i++;
                    }
                    if (checkDataSetOnce != 1)
                    {
                      if (checkDataSetOnce < 1) Share.WriteLine($">> SCD Error: GooseDevice not found for GSEControl '{goDev.name}'.", false, false);
                      if (checkDataSetOnce > 1) Share.WriteLine($">> SCD Error: Multiple Goose DataSet found for GSEControl '{goDev.name}'.", false, false);
                      return;
                    }
                  }
                }
                #region "Fill SV streams - IED - AP - LD - LN0 - SVC"
                // SV streams are gathered only outside SEL mode. Each gets its smvID and a
                // 'smvID/name/DataSet desc' label that later prefixes the analog channel
                // descriptions.
                if (ld.hasSV && !checkBox_SelGooseTransMethod.Checked)
                {
                  foreach (SampledValueControl sampVC in ld.SVC)
                  {
                    smvIds[j] = sampVC.smvID;
                    // If no DataSet name matches, the label ends in an empty segment, for example
                    // 'id/name/'.
                    string tempDataSetDesc = "";    // In case DataSet cannot be found.
                    foreach (DataSet ds in ld.DS)   // Find DataSet desc pointed to be this SampledValueControl
                    {
                      if (ds.name == sampVC.datSet)
                      {
                        tempDataSetDesc = ds.desc;
                        break;
                      }
                    }
                    fullExtRefs[j] = sampVC.smvID + "/" + sampVC.name + "/" + tempDataSetDesc;
                    j++;
                  }
                }
                #endregion
              }
            }
          }
          #endregion
        }
        #endregion
        processPosition = 11;

        // Display some summarys while the User is looking at the Message box
        Share.Trace.Add($"{Share.SelfAppName} V3.4.5", true);
        Share.Trace.Add($"SCD selected: {textBox_ScdFileDir.Text}", true);
        Share.WriteLine($"SCD id: {scd.HeaderId}", false, false);
        Share.WriteLine($"SCD version: {scd.HeaderVersion}", false, false);
        Share.WriteLine($"SCD revision: {scd.HeaderRevision}", false, false);
        processPosition = 12;

        // j is still the number of SV streams collected from the SCD here. Below it is reset and
        // reused as a stream-slot counter.
        if (translateGPAR) Share.WriteLine($"Total SV streams: {j}", false, true);

        if (translateGooseInSV)
        {
          Share.WriteLine($"Total Goose devices: {GooseDeviceCollection.GoDevCollect.GoDevs.Length}", false, true);
          Share.WriteLine($"Total Goose points: {totalGoosePoints}", false, true);
          // The GOOSE point total across all devices is capped at 8000. Exceeding it stops before
          // any file is changed.
          if (totalGoosePoints > 8000)
          {
            msg = ">> Error: Total Goose points exceed 8000 limit.";
            Share.WriteLine(msg, false, true);
            return;
          }
        }
        processPosition = 13;

        // toggle analog channels for SV streams 
        bool overridePar = false;
        string msgAbout_OverrideSV_in_PAR = "";
        #region "par Sv Assignment"
        if (translateGPAR)
        {
          if (scd.nSV > 0)
          {
            // Only GPU chassis carry SV streams. Each one needs 8 SV analog channels per
            // configured stream, so a chassis with 2 streams needs NSvAnAtGPU of at least 16.
            foreach (SChassisRec gpu in par.Rec.c)
            {
              if (gpu.IsGPU) // Only GPU chassis carry SV streams
              {
                if (gpu.Sv.Count > 3)
                {
                  msg = $">> PAR Error: Chassis #{par.Rec.c.IndexOf(gpu) + 1} is set for {gpu.Sv.Count} SV streams. " +
                        $"Currently, 2 SV streams is the maximum for each 618 chassis.";
                  Share.WriteLine(msg, false, false);
                  return;
                }
                if (par.NSvAnAtGPU(par.Rec.c.IndexOf(gpu)) < 8 * gpu.Sv.Count)   // Each SV stream has 8 analog channels
                {
                  msg = $">> PAR Error: Not enough 'A' cards in chassis #{par.Rec.c.IndexOf(gpu) + 1} for {gpu.Sv.Count} SV streams.";
                  Share.WriteLine(msg, false, false);
                  return;
                }
              }
            }
            processPosition = 14;
            // Having more SCD streams than PAR slots is allowed only after the user agrees.
            // Streams left out are chosen in the reorder dialog.
            if (par.NSvStream < j)
            {
              msg = $">> PAR Warning: The total number of SV streams in SCD ({j}) exceed those in PAR ({par.NSvStream}).";
              Share.WriteLine(msg, false, false);
              msg = $"The total number of SV streams in SCD ({j}) exceed those in PAR ({par.NSvStream}).{Environment.NewLine}" +
                    $"Select SV streams for the 618 Chassis and proceed?";
              var userDecision = MessageBox.Show(msg, "Warning", MessageBoxButtons.YesNo,
                                                               MessageBoxIcon.Warning);
              if (userDecision == DialogResult.No)
              {
                Share.WriteLine(">> User canceled the process.", false, true);
                return;
              }
              Share.WriteLine(">> User chose to continue the process.", false, false);
            }
          }
          processPosition = 15;

          #region "Form to Re-order SV stream to match available SV channels in par files"
          List<int> index = new List<int>();
          // With no SCD streams (j == 0) the dialog is skipped and index stays empty. The loop
          // below then only writes spares, because scd.nSV is 0 and index is never read.
          if (j > 0)
          {
            bool isOkClicked = false;
            using (FmReorderSV frm = new FmReorderSV(smvIds, fullExtRefs, par.Rec.c, j))
            {
              frm.ShowDialog();
              // SvIndexArray holds one entry per PAR stream slot across all GPU chassis in order.
              // A value below scd.nSV names an SCD stream, and any other value marks the slot as
              // spare.
              index = frm.SvIndexArray;
              isOkClicked = frm.IsOkClicked;
            }
            if (!isOkClicked)
            {
              Share.WriteLine(">> User canceled the process.", false, true);
              return;
            }
          }
          #endregion
          processPosition = 16;

          #region "Toggle and name per arrangement"
          const int NUMBER_OF_CHANNELS_PER_SV_STREAM = 8;
          // From here on, j is the global slot number of the current chassis's first stream.
          // index[j + k] reads that chassis's k-th slot, and j is advanced once per slot.
          j = 0;                            // Used as counter
          int kSv; // SvIndex
          int offsetPointerA = 0;           // Use as offset for Analog
          // The loop visits every chassis, including non-GPU ones, because offsetPointerA must add
          // each chassis's analog count to find where the next chassis's 'A' channels start.
          for (kSv = 0; kSv < par.Rec.c.Length; kSv++)
          {
            if (par.Rec.c[kSv].IsGPU)
            {
              List<int> _432_SvIndex = new List<int>();
              if (scd.nSV > 0)
              {
                // SCD streams are packed into _432_SvIndex in slot order with spare slots dropped,
                // so the used streams fill a chassis's first slots and the spares go last.
                for (int k = 0; k < par.Rec.c[kSv].Sv.Count; k++) // Counts Number of SV streams per chassis
                {
                  if (index[j + k] < scd.nSV)          // If index is not an SV stream from the SCD, skip it.
                  {
                    _432_SvIndex.Add(index[j + k]);  // Creates SV order stream array based on 'index'
                  }
                  // else spare
                }
              }
              // Starts at the chassis's stream count, loses one per spare slot, and is then
              // written back as the new stream count. A chassis with 2 slots and 1 SCD stream ends
              // with a count of 1.
              int spareUsed = par.Rec.c[kSv].Sv.Count; // Count 'Used' 'Sv' streams per chassis
              for (int k = 0; k < par.Rec.c[kSv].Sv.Count; k++)        // Counts Number of SV streams per chassis
              {
                // Slots past the packed list become spares. Their eight 'A' channels are
                // relabelled and their IDs are left alone.
                if (_432_SvIndex.Count <= k)                            // If not in the list, then set as spare channel.
                {
                  for (int b = 0; b < NUMBER_OF_CHANNELS_PER_SV_STREAM; b++) // From count of 8(NUMBER_OF_CHANNELS_PER_SV_STREAM)
                  {
                    par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + b].adesc = "Spare";
                    par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + b].phase = "?"; // 'Phase' cell in complex par file config
                  }
                  spareUsed--; //Count the spares used
                  j++;                                   // Count for which 'smvIds' to be used
                  continue;
                }
                // Overwrite warning!
                for (int v = 0; v < NUMBER_OF_CHANNELS_PER_SV_STREAM; v++)      // From count of 8(NUMBER_OF_CHANNELS_PER_SV_STREAM)
                {
                  // For example, if the first chassis has 16 analog channels and the second is a
                  // GPU, stream k=1, channel v=3 of the second chassis is A index 1*8 + 16 + 3 =
                  // 27, reported as 'A28'.
                  int tempA8ptrIndex = k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + v;  // [0..7] + [n*8] + offset
                  // This is checked before ach_i is reset further down, so the warning lists
                  // channels that already held a pointer in the PAR as read.
                  int pointer = par.Rec.a[tempA8ptrIndex].ach_i[0];
                  // if current 'A' channel already has a 'Vcom' pointer (Any != -1)
                  if (pointer >= 0)
                  {
                    overridePar = true;
                    msgAbout_OverrideSV_in_PAR += $"A{tempA8ptrIndex + 1}, ";
                  }
                }
                // The index into smvIds and fullExtRefs comes from the user's ordering in the
                // reorder dialog, not from the slot position.
                int svIndexToUse = _432_SvIndex[k];

                // 'C' Card Settings (Representation Set)
                par.Rec.c[kSv].Sv[k].SvId = smvIds[svIndexToUse];
                // 'A' Card Settings
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 0].adesc = fullExtRefs[svIndexToUse] + "/Ia";
                // Channels 0–3 of each stream are set as Ia, Ib, Ic, In with vcflag 'c', and
                // channels 4–7 as Va, Vb, Vc, Vn with vcflag 'v'.
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 0].phase = "Ia";   // 'Phase' cell in complex par file config
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 0].vcflag = 'c';
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 1].adesc = fullExtRefs[svIndexToUse] + "/Ib";
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 1].phase = "Ib";   // 'Phase' cell in complex par file config
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 1].vcflag = 'c';
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 2].adesc = fullExtRefs[svIndexToUse] + "/Ic";
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 2].phase = "Ic";   // 'Phase' cell in complex par file config
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 2].vcflag = 'c';
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 3].adesc = fullExtRefs[svIndexToUse] + "/In";
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 3].phase = "In";   // 'Phase' cell in complex par file config
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 3].vcflag = 'c';
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 4].adesc = fullExtRefs[svIndexToUse] + "/Va";
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 4].phase = "Va";   // 'Phase' cell in complex par file config
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 4].vcflag = 'v';
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 5].adesc = fullExtRefs[svIndexToUse] + "/Vb";
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 5].phase = "Vb";   // 'Phase' cell in complex par file config
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 5].vcflag = 'v';
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 6].adesc = fullExtRefs[svIndexToUse] + "/Vc";
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 6].phase = "Vc";   // 'Phase' cell in complex par file config
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 6].vcflag = 'v';
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 7].adesc = fullExtRefs[svIndexToUse] + "/Vn";
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 7].phase = "Vn";   // 'Phase' cell in complex par file config
                par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + 7].vcflag = 'v';

                // Extra, but for consistency.
                for (int h = 0; h < 4; h++)
                {
                  // Channels 0–3 get a full scale of 100, and channels 4–7 get 200.
                  par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + h].full_scale = 100.0f;
                  par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + h].afs = 100.0f;
                }
                for (int h = 4; h < 8; h++)
                {
                  par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + h].full_scale = 200.0f;
                  par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + h].afs = 200.0f;
                }
                // Extra
                for (int h = 0; h < 8; h++)
                {
                  // All three ach_i pointers of every channel in the stream are cleared to -1.
                  for (int g = 0; g < 3; g++) par.Rec.a[k * NUMBER_OF_CHANNELS_PER_SV_STREAM + offsetPointerA + h].ach_i[g] = -1;
                }
                j++;
              } // Loop on each SV stream of the chassis
              // Changes the stream count stored for this chassis. All changes to par are in memory
              // only until WriteRec runs after the user confirms.
              par.Rec.c[kSv].Sv.SetCount(spareUsed);
            }
            // NAnAtDSP gives the analog channel count for this chassis. It moves the base for the
            // next chassis whether or not this one is a GPU.
            offsetPointerA += par.NAnAtDSP(kSv);
          }
          processPosition = 17;
          #endregion
        }
        #endregion
      
        processPosition = 18;
        #region "Ask user to continue or not"
        msg = "";
        // The confirmation text lists only the warnings for the parts being translated, then asks
        // 'Continue?'.
        if (translateGPAR) msg += $"{Warning_SV}" + $"{Environment.NewLine}";
        if (translateGooseInSV) msg += $"{Warning_Goose}" + $"{Environment.NewLine}";
        msg += $"Continue?";

        if (overridePar)
        {
          // Removes the trailing ', ' from the list: "A28, A29, " becomes "Virtual Channel A28,
          // A29 will be replaced by new SV stream."
          msgAbout_OverrideSV_in_PAR = "Virtual Channel " + msgAbout_OverrideSV_in_PAR.Substring(0, msgAbout_OverrideSV_in_PAR.Length - 2) + " will be replaced by new SV stream.";
          Share.WriteLine(msgAbout_OverrideSV_in_PAR, false, false);
          var userDecision = MessageBox.Show(msgAbout_OverrideSV_in_PAR + Environment.NewLine + msg, "Warning", MessageBoxButtons.YesNo,
                                                           MessageBoxIcon.Warning);
          // Cancelling here leaves both files untouched, even though par was already changed in
          // memory.
          if (userDecision == DialogResult.No)
          {
            Share.WriteLine(">> User canceled the process.", false, true);
            return;
          }
        }
        else
        {
          var userDecision = MessageBox.Show(msg, "Warning", MessageBoxButtons.YesNo,
                                                           MessageBoxIcon.Warning);
          if (userDecision == DialogResult.No)
          {
            Share.WriteLine(">> User canceled the process.", false, true);
            return;
          }
        }
        #endregion
        processPosition = 19;

        #region "Save changes"
        // Both files are written only after every check and confirmation has passed. The '.par'
        // file is written first, then the '.gpar' file.
        if (translateGPAR) par.WriteRec("");
        processPosition = 20;
        if (translateGooseInSV) GooseDeviceCollection.CreateGparFile("");
        processPosition = 21;
        #endregion

        #region "Send Init618"
        // The recorder command is written to BINDir only after both files have been saved.
        Share.WriteCommand(Share.BINDir, "Init618", "rep");
        Share.WriteLine("Command Init618 has been send to Recorder.", false, false);
        #endregion

        Share.WriteLine(">> Translation successful.", false, true);

        isFinished = true;
        return;
      }
      catch (Exception ex)
      {
        isFinished = true;
        // Logs the exception with the step code. The following line logs the abort with different
        // flags than the finally block's.
        Share.WriteExceptionMessage(ex, $"Code{processPosition}", false, nameof(button_Start_Click));
        Share.WriteLine(">> Translation aborted.", true, true);
        return;
      }
      finally
      {
        if (!isFinished) Share.WriteLine(">> Translation aborted.", false, true);
        // The form is always re-enabled, whether the run succeeded, returned early or threw.
        enableMainForm(true);
      }
    }

    /// <summary>
    /// Rebuilds the IED check list from the selected SCD by reading the XML forward-only. In SEL
    /// mode it takes each IED element's own name attribute. Otherwise it takes the text of IEDName
    /// elements inside GSEControl and SampledValueControl blocks of each IED's LN0. Names are
    /// de-duplicated, sorted and shown, and the scratch list is emptied afterward.
    /// </summary>
    private void LoadIedNameCheckList()
    {
      checkedListBox_IedName.Items.Clear();
      IEDNames.Clear();

      // Reading xml
      using (XmlReader reader = XmlReader.Create(textBox_ScdFileDir.Text))
      {
        while (reader.Read())
        {
          // Check for elements
          if (!reader.IsStartElement()) continue;

          // IED block
          if (reader.Name == "IED")
          {
            #region "esel:GooseSubscription"
            // In SEL subscriber mode only the IED's own name is needed, so the rest of its subtree
            // is skipped.
            if (checkBox_SelGooseTransMethod.Checked)
            {
              // Take name attribute, but make sure it is a unique name
              string iedName_IN = reader.GetAttribute("name") ?? "";
              if (!IEDNames.Contains(iedName_IN)) IEDNames.Add(iedName_IN);

              // Skip to next IED block
              int depth_IN = reader.Depth;
              // Reads until the depth comes back to the IED's own level, so nothing nested in this
              // IED is inspected.
              while (reader.Read() && reader.Depth > depth_IN) { }
            }
            #endregion
            else
            {
              // Each nested loop walks forward until its element's end tag. The IED end-tag check
              // then returns control to the outer loop for the next IED.
              while (reader.Read())
              {
                #region "IED - AccessPoint - LDevice"
                if (reader.IsStartElement() && reader.Name == "AccessPoint")
                {
                  while (reader.Read())
                  {

                    if (reader.IsStartElement() && reader.Name == "LDevice")
                    {
                      while (reader.Read())
                      {
                        #region "LN0"
                        if (reader.IsStartElement() && reader.Name == "LN0")
                        {
                          while (reader.Read())
                          {
                            if (reader.IsStartElement() && reader.Name == "GSEControl")
                            {
                              while (reader.Read())
                              {
                                if (reader.IsStartElement() && reader.Name == "IEDName")
                                {
                                  // ReadString moves the reader past the element's text. The
                                  // checks that follow then look at the node after it.
                                  string iedName_out = reader.ReadString();
                                  if (!IEDNames.Contains(iedName_out)) IEDNames.Add(iedName_out);
                                }
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "GSEControl") break;

                              }
                            }
                            if (reader.IsStartElement() && reader.Name == "SampledValueControl")
                            {
                              while (reader.Read())
                              {

                                if (reader.IsStartElement() && reader.Name == "IEDName")
                                {
                                  string iedName_out = reader.ReadString();
                                  if (!IEDNames.Contains(iedName_out)) IEDNames.Add(iedName_out);
                                }
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "SampledValueControl") break;
                              }
                            }
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LN0") break;
                          }
                        }
                        #endregion
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LDevice") break;

                      }
                    }
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "AccessPoint") break;
                  }
                }
                #endregion
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "IED") break;
              }
            }
          }
        }
      }

      // Now IEDName in list; Sort and push to IedNameList
      string[] sortedArray = IEDNames.ToArray();
      // Names are sorted with the default string comparison before display. The list therefore
      // doesn't keep the order found in the file.
      Array.Sort(sortedArray);
      foreach (string s in sortedArray)
        checkedListBox_IedName.Items.Add(s);

      // Clean tempList
      IEDNames.Clear();
    }

    private void button_ClearLog_Click(object sender, EventArgs e)
    {
      textBox_Msg.Text = "";
    }

    /// <summary>
    /// The timer is switched off together with the controls. Modal dialogs shown during Start still
    /// process messages, so an enabled timer could tick there and close the form in the middle of a
    /// translation.
    /// </summary>
    private void enableMainForm(bool isEnable)
    {
      timer_GetTcmd.Enabled = isEnable;
      checkedListBox_IedName.Enabled = isEnable;
      menuStrip1.Enabled = isEnable;
      button_Start.Enabled = isEnable;
      button_ClearLog.Enabled = isEnable;
      button_SelectSCD.Enabled = isEnable;
    }

    /// <summary>
    /// Deletes every '*.tcmd' file in BINDir and returns their names without extension in upper
    /// case: 'clos.tcmd' becomes "CLOS". All files found are removed, including ones this form
    /// doesn't act on.
    /// </summary>
    private string[] GetRecCmd()
    {
      // Get all *.tcmd and delete them
      string[] src = Directory.GetFiles(Share.BINDir, $"*.{TCMD_extension}");
      foreach (var filePath in src)
      {
        // We don't need to send a 'cmdok' back
        File.Delete(filePath);
      }
      // Return a list of commands without extension
      return src.Select(filePath => Path.GetFileNameWithoutExtension(filePath).ToUpper()).ToArray();
    }

    /// <summary>
    /// Runs on the timer's interval. Commands are uppercased in GetRecCmd, so any case of 'clos'
    /// closes the form.
    /// </summary>
    private void timer_GetTcmd_Tick(object sender, EventArgs e)
    {
      string[] cmds = GetRecCmd();

      if (Array.Exists(cmds, element => element == "CLOS"))
        Close();
    }


    /// <summary>
    /// SEL subscriber mode supports only GOOSE, so the choice is forced to index 1 ('Goose Only')
    /// and locked. The earlier choice is restored when the mode is turned off. The IED list is
    /// reloaded both ways because each mode collects names differently.
    /// </summary>
    private void checkBox_SelGooseTransMethod_CheckedChanged(object sender, EventArgs e)
    {
      if (checkBox_SelGooseTransMethod.Checked)
      {
        comboBox_TranslateFor_PreviousSelection = comboBox_TranslateFor.SelectedIndex;
        comboBox_TranslateFor.SelectedIndex = 1;
        comboBox_TranslateFor.Enabled = false;
        // Only load IEDName from scd when file exists.
        if (File.Exists(textBox_ScdFileDir.Text)) LoadIedNameCheckList();
      }
      else
      {
        comboBox_TranslateFor.SelectedIndex = comboBox_TranslateFor_PreviousSelection;
        comboBox_TranslateFor.Enabled = true;
        // Only load IEDName from scd when file exists.
        if (File.Exists(textBox_ScdFileDir.Text)) LoadIedNameCheckList();
      }
    }
  }
}
