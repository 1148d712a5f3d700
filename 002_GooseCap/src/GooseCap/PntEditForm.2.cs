/*
 * Edits the GPAR XML file that lists GOOSE devices and their points, showing one DeviceForm tab
 * per device, chosen through a combo box. On load it builds the file paths for the current
 * recorder ID and writes a skeleton file if none exists. It then copies the file to a temp file,
 * holds that open as _GparStream and fills one tab per DEVICE element. Status value points with a
 * two-character angle-bracket tag are numbered G1, G2 and onward across devices in tab order. Save
 * rewrites the stream from the tabs, compares it with the original, backs the original up,
 * overwrites it and sends Init.gcmd. Closing releases the stream and deletes the temp file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;


namespace GooseCap
{
    public partial class PntEditForm : Form
    {
        /// <summary>
        /// Opened on GparTempPath in Load with FileShare.Read, so other readers may open the file
        /// but no other writer can. WriteDevicesXml truncates and rewrites it, and Save copies its
        /// contents over GparPath.
        /// </summary>
        private Stream _GparStream;

        /// <summary>
        /// Set by GparExists, which must run before any other file step: SetupPath plus "R", the
        /// recorder ID padded to two digits, and ".gpar". For example, RecID 7 gives R07.gpar and
        /// 123 gives R123.gpar.
        /// </summary>
        public string GparPath { get; private set; }

        /// <summary>
        /// Receives a copy of the existing GparPath just before Save overwrites it.
        /// </summary>
        public string GparBakPath { get; private set; }

        /// <summary>
        /// Working copy edited through _GparStream; it is overwritten on each load and deleted when
        /// the form closes.
        /// </summary>
        public string GparTempPath { get; private set; }

        /// <summary>
        /// Set only after a save completes; while it is false, closing asks for confirmation.
        /// </summary>
        public bool GparSaved { get; private set; }

        #region Properties from Devices and Points
        /// <summary>
        /// Maps the text in a point row's type cell (cell 6) to the DA type attribute written to
        /// the file. A cell value that is not one of these keys makes the lookup throw during save.
        /// </summary>
        private readonly Dictionary<string, string> DaStrings = new Dictionary<string, string>()
        {
            { "", "" },
            { "Status value", "stVal" },
            { "Quality", "q" },
            { "Timestamp", "t" }
        };

        /// <summary>
        /// Values for the DEVICES retrans attribute; WriteDevicesXml uses only the false entry.
        /// </summary>
        private readonly Dictionary<bool, string> RetransStrings = new Dictionary<bool, string>()
        {
            { true, "cap" },
            { false, "nocap" }
        };
        #endregion Properties from Devices and Points

        /// <summary>
        /// Copied from ElmeVo.Share.RecID when GparExists builds the paths.
        /// </summary>
        public int RecorderID { get; private set; }
        
        
        //For each separate edit device tab
        private int deviceNumber;  //Started at 0.

        /// <summary>
        /// Keeps at most one open editor: the first access creates the form, and FormClosed clears
        /// the static reference so a later access builds a new form that reloads the file.
        /// FormClosed is used rather than FormClosing because a close can still be cancelled at
        /// that stage.
        /// </summary>
        public static PntEditForm Instance
        {
            get
            {
                if (OpenPntsForm == null)
                {
                    OpenPntsForm = new PntEditForm();
                    OpenPntsForm.FormClosed += delegate{ OpenPntsForm = null; };
                }
                return OpenPntsForm;
            }
        }

        private static PntEditForm OpenPntsForm;

        /// <summary>
        /// Private so that instances come only through Instance.
        /// </summary>
        private PntEditForm()
        {
            InitializeComponent();

            deviceNumber = 0;
        }


        /// <summary>
        /// Names the tab "Device N", where N counts every tab ever added rather than the current
        /// number of tabs. After three adds and one removal, the next tab is "Device 4". The
        /// DeviceForm's IsChangeFromUser stays false while the tab is built and is restored in
        /// finally, even if a step throws.
        /// </summary>
        private void AddDeviceTab()
        {
            string newTabName = "Device " + (deviceNumber + 1);
            deviceNumber++;

            //To avoid Change Event.
            DeviceForm aDeviceForm = new DeviceForm(this) { Dock = DockStyle.Fill };
            aDeviceForm.IsChangeFromUser = false;

            try
            {
                aDeviceForm.DeviceNumber = newTabName;

                TabPage aTabPage = new TabPage(newTabName) {UseVisualStyleBackColor = true, Padding = new Padding(3)};
                aTabPage.Controls.Add(aDeviceForm);

                // Tabs and combo items are added in the same order, so each combo index equals its
                // tab index; SelectedIndexChanged depends on that.
                TabDevices.TabPages.Add(aTabPage);

                comboBox_SelectDevice.Items.Add(newTabName);
                // Selecting the new item raises SelectedIndexChanged, which shows the new tab and
                // renumbers its points. The tab must therefore already be in TabDevices.
                comboBox_SelectDevice.SelectedItem = newTabName;
            }
            finally
            {
                aDeviceForm.IsChangeFromUser = true;
            }
        }

        /// <summary>
        /// Exceptions are logged through WriteExceptionMessage instead of leaving the click
        /// handler.
        /// </summary>
        private void AddDeviceClick(object sender, EventArgs e)
        {
            try
            {
                AddDeviceTab();
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex, "", false);
            }
        }

        /// <summary>
        /// After a Yes, refuses to remove the only device. Otherwise it first moves the selection
        /// to a neighbour that will survive, then removes the tab and the combo item at the old
        /// index. With three devices and index 2 selected, the selection moves to 1 and tab 2 and
        /// item 2 are removed. With index 0 selected, the selection moves to 1 and tab 0 and item 0
        /// are removed.
        /// </summary>
        private void RemoveDeviceClick(object sender, EventArgs e)
        {
            try
            {
                string caption = "Delete device and points?";
                string message = "Are you sure you want to delete this device and all its points?";

                // Button2 makes No the default, so pressing Enter does not delete.
                DialogResult result = MessageBox.Show(this, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2);

                if (result == DialogResult.Yes)
                {
                    if (comboBox_SelectDevice.Items.Count == 1)
                    {
                        MessageBox.Show(this, "Cannot delete the only device.", "Last Device");
                        return;
                    }

                    if (comboBox_SelectDevice.SelectedIndex == 0)
                    {
                        comboBox_SelectDevice.SelectedIndex = 1;
                        TabDevices.TabPages.RemoveAt(0);

                        comboBox_SelectDevice.Items.RemoveAt(0);
                    }
                    else
                    {
                        comboBox_SelectDevice.SelectedIndex -= 1;
                        TabDevices.TabPages.RemoveAt(comboBox_SelectDevice.SelectedIndex + 1);

                        comboBox_SelectDevice.Items.RemoveAt(comboBox_SelectDevice.SelectedIndex + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex);
            }
        }

        /// <summary>
        /// When nothing has been saved, answering No cancels the close. Otherwise the stream is
        /// closed before the temp file is deleted, because the file was opened without
        /// FileShare.Delete and Windows refuses to delete it while it is open. An exception here is
        /// logged, and the close still goes ahead.
        /// </summary>
        private void PntEditFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (!GparSaved)
                {
                    string caption = "Close without saving?";
                    string message = "Are you sure you want to close without saving?" + Environment.NewLine +
                                     "All changes made will be lost.";

                    DialogResult result = MessageBox.Show(this, message, caption, MessageBoxButtons.YesNo,
                                                          MessageBoxIcon.None,
                                                          MessageBoxDefaultButton.Button2);

                    if (result == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                
                _GparStream.Close();
                File.Delete(GparTempPath);
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex);
            }
        }

        private void CancelClick(object sender, EventArgs e)
        {
            // Close runs PntEditFormClosing, so unsaved changes still prompt.
            Close();
        }

        private void DuplicateDeviceClick(object sender, EventArgs e)
        {
            // The source is captured before AddDeviceTab, because adding a tab selects it.
            // Afterwards SelectedDevice is the new device, which then copies the source through
            // DuplicateDevice.
            try
            {
                //Get current device (source)
                DeviceForm srcDeviceForm = SelectedDevice;

                //Create new device (destination)
                AddDeviceTab();
                DeviceForm dstDeviceForm = SelectedDevice;

                //Copy the source to destination
                dstDeviceForm.DuplicateDevice(srcDeviceForm);
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex);
            }
        }

        /// <summary>
        /// AddDeviceTab gives each tab page exactly one control, the DeviceForm, so Controls[0] is
        /// that form. A tab must be selected.
        /// </summary>
        private DeviceForm SelectedDevice
        {
            get
            {
                return (DeviceForm)TabDevices.SelectedTab.Controls[0];
            }
        }

        /// <summary>
        /// Returns the devices in tab order, which is also the combo box order, the order written
        /// to the file and the order used for G numbering.
        /// </summary>
        private DeviceForm[] GetDevices()
        {
            DeviceForm[] dev = new DeviceForm[TabDevices.TabCount];
            for (int j = 0; j < TabDevices.TabCount; j++)
            {
                dev[j] = (DeviceForm)TabDevices.TabPages[j].Controls[0];
            }

            return dev;
        }


        /// <summary>
        /// The order of steps matters. GparExists sets the paths that CreateGparFile, CopyGparFile
        /// and the File.Open call use, and the copy must come before the open so the stream starts
        /// with the current file. Failures are logged and the form stays open.
        /// </summary>
        private void PntEditFormLoad(object sender, EventArgs e)
        {
            try
            {
                //Set flags 
                GparSaved = false;

                if (!GparExists()) CreateGparFile();
                CopyGparFile();

                // OpenOrCreate still opens an empty temp file if CopyGparFile only logged a
                // failure.
                _GparStream = File.Open(GparTempPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

                ReadDevicesXml();

                // Each AddDeviceTab in ReadDevicesXml selects the newest device, so this returns
                // the view to the first one.
                comboBox_SelectDevice.SelectedIndex = 0;

                //Set print preview's print button with a logo
                ToolStripButton customPrint = new ToolStripButton { Image = Properties.Resources.PrintPng2, DisplayStyle = ToolStripItemDisplayStyle.Image };
                // Replaces the first button on the preview's toolbar (Controls[1]) with one that
                // shows the print dialog before printing.
                customPrint.Click += printPreview_PrintClick;
                ((ToolStrip)printPreviewDialog1.Controls[1]).Items.RemoveAt(0);
                ((ToolStrip)printPreviewDialog1.Controls[1]).Items.Insert(0, customPrint);


                ElmeVo.Share.WriteLine("GPAR opened for editing.", false, false);

            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Rewrites the temp stream from the tabs, then compares the temp file with GparPath byte
        /// by byte. If they match, the original is left untouched and the form closes as saved.
        /// Otherwise the original is copied to .bak, the stream is copied over GparPath, the save
        /// is logged and Init.gcmd is sent.
        /// </summary>
        private void SaveBtnClick(object sender, EventArgs e)
        {
            try
            {
                WriteDevicesXml(); 

                string message;
                // AreFilesEqual opens the temp file a second time with FileShare.ReadWrite, which
                // is compatible with the read-write handle held by _GparStream.
                if (AreFilesEqual(GparTempPath, GparPath))
                {
                    message = "No changes made.";
                    MessageBox.Show(this, message, "GPAR Saved");

                    GparSaved = true;
                    Close();

                    return;
                }

                File.Copy(GparPath, GparBakPath, true);
                // Writing left the position at the end, so the stream is flushed and rewound
                // before its whole content is copied out.
                _GparStream.Flush();
                _GparStream.Position = 0;
                // File.Create truncates the existing file, so nothing of a longer old file
                // remains.
                using (FileStream gparOut = File.Create(GparPath))
                {
                    _GparStream.CopyTo(gparOut);
                }

                // GparSaved is set before Close so the closing prompt is skipped.
                GparSaved = true;

                message = GparPath + " has been saved.";
                MessageBox.Show(this, message, "GPAR Saved");

                Close();

                ElmeVo.Share.WriteLine("GPAR saved.", false);

                ElmeVo.Share.SendCmdFile("Init.gcmd", null);
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex);
            }

        }

        /// <summary>
        /// Identical path strings count as equal without opening anything. A missing file or a
        /// length difference means not equal. Otherwise bytes are read in step until one differs or
        /// both return -1 at the end. For example, "abc" against "abd" stops at 99 against 100 and
        /// returns false.
        /// </summary>
        private bool AreFilesEqual(string file1, string file2)
        {
            if (file1 == file2) return true;
            if (!File.Exists(file1)) return false;
            if (!File.Exists(file2)) return false;

            FileStream in1 = new FileStream(file1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            FileStream in2 = new FileStream(file2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            if (in1.Length != in2.Length)
            {
                in1.Close();
                in2.Close();
                return false;
            }

            int b1, b2;
            do
            {
                b1 = in1.ReadByte();
                b2 = in2.ReadByte();
            }
            while ((b1 == b2) && (b1 != -1));

            in1.Close();
            in2.Close();
            return ((b1 - b2) == 0);
        }

        public bool GparExists()
        {

            string gparFile = "R" + ElmeVo.Share.RecID.ToString("D2") + ".gpar";
            string gparBakFile = gparFile + ".bak";
            string gparTempFile = gparFile + ".tmp";

            GparPath = Path.Combine(ElmeVo.Share.SetupPath, gparFile);
            GparBakPath = Path.Combine(ElmeVo.Share.SetupPath, gparBakFile);
            GparTempPath = Path.Combine(ElmeVo.Share.SetupPath, gparTempFile);
            RecorderID = ElmeVo.Share.RecID;

            // Only the main file counts; leftover .bak or .tmp files make no difference.
            if (File.Exists(GparPath)) return true;
            
            return false;
        }

        /// <summary>
        /// Overwrites any temp file left from an earlier session. Failures are logged, not
        /// rethrown, so Load goes on.
        /// </summary>
        private void CopyGparFile()
        {

            try
            {
                File.Copy(GparPath, GparTempPath, true);
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Creates the setup directory if needed and writes a minimal document. It has one DEVICE
        /// with an empty name, empty CBREF, GOID and DATSET, and one DA with an empty type and
        /// text. The empty type matches the "" entry in DaStrings.
        /// </summary>
        private void CreateGparFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GparPath));

            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(GparPath,
                new System.Xml.XmlWriterSettings { Indent = true}))
            {
                writer.WriteStartDocument();

                writer.WriteStartElement("DEVICES");
                writer.WriteAttributeString("num", "1");
                writer.WriteAttributeString("retrans", "nocap");

                writer.WriteStartElement("DEVICE");
                writer.WriteAttributeString("Name", "");
                    writer.WriteStartElement("CBREF");
                    writer.WriteString("");
                    writer.WriteEndElement();
                    writer.WriteStartElement("GOID");
                    writer.WriteString("");
                    writer.WriteEndElement();
                    writer.WriteStartElement("DATSET");
                    writer.WriteString("");
                    writer.WriteEndElement();

                    writer.WriteStartElement("ALLDATA");
                    writer.WriteAttributeString("num", "1");
                        writer.WriteStartElement("DA");
                        writer.WriteAttributeString("type", "");
                        writer.WriteString("");
                        writer.WriteEndElement();
                    writer.WriteEndElement();

                writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteEndDocument();
            }

            ElmeVo.Share.WriteLine("New GPAR created at '" + GparPath + "'.", false);
        }


        /// <summary>
        /// Parses the stream with GooseDevicesCollection and adds one tab per device, copying its
        /// header fields. gooseCapPoints runs across all devices: if device 1 has two numbered
        /// points, G1 and G2, device 2 starts at G3. Each device records its first number and,
        /// through SetNGooseCapPoint, how many points it numbered.
        /// </summary>
        private void ReadDevicesXml()
        {
            GooseDevicesCollection devs = new GooseDevicesCollection(_GparStream);
            int gooseCapPoints = 1;


            #region Add Device and Points
            for (int i = 0; i < devs.Length; i++)
            {
                AddDeviceTab();

                SelectedDevice.DeviceName = devs[i].DeviceName;
                SelectedDevice.CbRef = devs[i].CbRef;
                SelectedDevice.GoId = devs[i].GoId;
                SelectedDevice.DatSet = devs[i].DatSet;

                //Don't trigger PntsDgvDataBindingCompleteForm after AllDataDgv_CellValueChanged.
                SelectedDevice.IsChangeFromUser = false;
                // Both flags are set for the bulk row load. The finally block restores them and
                // calls pushPntsDgv even if a row throws.
                SelectedDevice.IsSelectionOnly = true;
                try
                {
                    SelectedDevice.StartGoosePoint_i = gooseCapPoints;
                    int gooseCapPointsInThisDev = 0;
                    for (int j = 0; j < devs[i].NumPoints; j++)
                    {
                        int stPos = devs[i].Points[j].Name.IndexOf('<');
                        int endPos = devs[i].Points[j].Name.IndexOf('>');
                        string pntFor = "";
                        string nrmlTp = PntEditFmGlobleVar.DefaultNormalStateType;
                        string dfrSt = PntEditFmGlobleVar.DefaultDfrStartType;
                        string serRunTp = PntEditFmGlobleVar.DefaultSerRunType;
                        string pntNm = devs[i].Points[j].Name;
                        // A tag is recognised only when '<' is the first character and a '>'
                        // follows it. A name such as "Trip" keeps its text and gets the default
                        // types.
                        if ((stPos == 0) && (endPos != -1) && (endPos > stPos))
                        {
                            pntFor = pntNm.Substring(stPos + 1, endPos - stPos - 1);

                            // Only a two-character tag is decoded. A tag of any other length is
                            // dropped and the name after '>' is kept, so "<ABC>Trip" becomes
                            // "Trip" with no tag.
                            if (pntFor.Length == 2)
                            {
                                //PNTTYPE-FORCEDPOINTS-RUNTYPE
                                //Check pntFor for PNTTYPE-FORCEDPOINTS pair.
                                //1- Convert pntFor from '<TA>' to '<AR>'
                                if (pntFor == "TA")
                                {
                                    pntFor = "AR";
                                }

                                //2- '<D??>', '??' for ForcedPoint (First character of pntFor). 
                                if (PntEditFmGlobleVar.ProcessDfrStartTypeTag(pntFor[0], ref nrmlTp, ref dfrSt) == true)
                                {
                                    // When the first character is taken as a DFR start tag, it is
                                    // replaced with 'X'.
                                    pntFor = "X" + pntFor[1];
                                }

                                //3- '<??X>', '??' for PointType and 'X' for ForcedPoint (First character of pntFor).
                                int k = 0;
                                for (; k < PntEditFmGlobleVar.SerRunTypeTag.Length; k++)
                                {
                                    if (pntFor[1] == PntEditFmGlobleVar.SerRunTypeTag[k])
                                    {
                                        serRunTp = PntEditFmGlobleVar.SerRunTypeStr[k];
                                        break;
                                    }
                                }
                                // A second character not found in SerRunTypeTag is replaced with
                                // 'X'.
                                if (k >= PntEditFmGlobleVar.SerRunTypeTag.Length) pntFor = pntFor[0] + "X";


                                //One last check, if not forced at all, make '<XX>' to empty.
                                if (pntFor == "XX") pntFor = "";

                                // The stored name is everything after the first '>'. A tag reduced
                                // to "XX" above is cleared.
                                pntNm = pntNm.Substring(endPos+1);
                            }
                            else
                            {
                                //This is case where pntFor is not '<PNTTYPE-FORCEDPOINTS-RUNTYPE>' format.
                                //So, clear pntFor and left pntName in tact.
                                pntFor = "";
                                pntNm = pntNm.Substring(endPos+1);
                            }
                        }

                        //Inside the below if select which point to report to URCAP.
                        if ((devs[i].Points[j].TypeString == "Status value")
                             && (pntFor != "")
                             && (pntFor != "xX")
                           )
                        {
                            // The columns are G number, normal state type, DFR start type, run
                            // type, tag, name and type string. WriteDevicesXml reads cells 4, 5
                            // and 6, so the order must stay the same.
                            SelectedDevice.Points.Add(new object[]
                            {
                                String.Format("G{0}", gooseCapPoints),
                                nrmlTp, dfrSt, serRunTp, pntFor, pntNm, devs[i].Points[j].TypeString 
                            });
                            gooseCapPoints++;
                            gooseCapPointsInThisDev++;
                        }
                        else
                        {
                            //UR GOOS Pattern index is blank
                            SelectedDevice.Points.Add(new object[]
                            {
                                "",
                                nrmlTp, dfrSt, serRunTp, pntFor, pntNm, devs[i].Points[j].TypeString 
                            });
                        }

                    }
                    SelectedDevice.SetNGooseCapPoint(gooseCapPointsInThisDev);
                }
                finally
                {
                    SelectedDevice.IsChangeFromUser = true;
                    SelectedDevice.IsSelectionOnly = false;
                    SelectedDevice.pushPntsDgv();
                }
            }
            #endregion Add Device and Points
        }

        /// <summary>
        /// Rebuilds the whole document from the tabs in tab order, with the same shape that
        /// CreateGparFile writes. DEVICES num comes from the tab count, retrans is always nocap,
        /// and each ALLDATA num comes from NumPnts.
        /// </summary>
        private void WriteDevicesXml()
        {
            // Truncating moves the position back to the start and ensures a shorter document
            // leaves none of the old bytes behind.
            _GparStream.SetLength(0);

            // By default XmlWriter does not close the stream it wraps, so _GparStream stays open
            // for Save.
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(_GparStream, 
                new System.Xml.XmlWriterSettings {Indent = true}))
            {
                DeviceForm[] dev = GetDevices();

                writer.WriteStartDocument();

                writer.WriteStartElement("DEVICES");
                writer.WriteAttributeString("num", TabDevices.TabCount.ToString());
                writer.WriteAttributeString("retrans", RetransStrings[false]);
                for (int i = 0; i < dev.Length; i++)
                {
                    writer.WriteStartElement("DEVICE");
                    writer.WriteAttributeString("Name", dev[i].DeviceName);
                        writer.WriteStartElement("CBREF");
                        writer.WriteString(dev[i].CbRef);
                        writer.WriteEndElement();
                        writer.WriteStartElement("GOID");
                        writer.WriteString(dev[i].GoId);
                        writer.WriteEndElement();
                        writer.WriteStartElement("DATSET");
                        writer.WriteString(dev[i].DatSet);
                        writer.WriteEndElement();

                        writer.WriteStartElement("ALLDATA");
                        writer.WriteAttributeString("num", dev[i].NumPnts.ToString());

                        foreach (DataGridViewRow row in dev[i].Points)
                        {
                            writer.WriteStartElement("DA");
                            if (row.Cells[6].Value == null)
                            {
                                writer.WriteAttributeString("type", "");
                            }
                            else
                            {
                                writer.WriteAttributeString("type", DaStrings[row.Cells[6].Value.ToString()]);
                            }

                            // The DA text is "<tag>" when cell 4 is non-empty, followed by the
                            // name in cell 5. For example, tag AR and name Trip give "<AR>Trip",
                            // which ReadDevicesXml splits again at the first '>'.
                            if (row.Cells[4].Value == null)
                            {
                                writer.WriteString("");
                            }
                            else if (row.Cells[4].Value.ToString() != "")
                            {
                                writer.WriteString("<" + row.Cells[4].Value + ">");
                            }
                            else
                            {
                                writer.WriteString("");
                            }

                            if (row.Cells[5].Value != null) 
                                writer.WriteString(row.Cells[5].Value.ToString());

                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.WriteEndDocument();
            }
        }


        /// <summary>
        /// Keeps the tab index equal to the combo index, then renumbers the device now shown.
        /// </summary>
        private void comboBox_SelectDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabDevices.SelectedIndex = comboBox_SelectDevice.SelectedIndex;
            UpdateGooseCapPointNumber();
        }

        /// <summary>
        /// The selected device starts at 1 plus the NGooseCapPoint counts of every device before
        /// it. If those counts are 2 and 3, it starts at G6. Only the selected device is
        /// renumbered; the others are renumbered when they are selected.
        /// </summary>
        private void UpdateGooseCapPointNumber()
        {
            DeviceForm[] dev = GetDevices();
            int startGoose_i = 1;  //'Gxx' starts from 1.

            for (int i = 0; i < comboBox_SelectDevice.SelectedIndex; i++)
            {
                startGoose_i = startGoose_i + dev[i].NGooseCapPoint;
            }

            dev[comboBox_SelectDevice.SelectedIndex].StartGoosePoint_i = startGoose_i;
            dev[comboBox_SelectDevice.SelectedIndex].UpdateGooseCapPointNumber();

        }

        private void MenuStrip_Click(object sender, EventArgs e)
        {
            // A click anywhere on the menu bar moves focus to the device combo box.
            comboBox_SelectDevice.Focus();
        }

        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // PaperSize takes hundredths of an inch, so 850 by 1100 is 8.5 by 11 inches, with
            // half-inch margins.
            printDocument1.DefaultPageSettings.PaperSize = new System.Drawing.Printing.PaperSize("Letter", 850, 1100);
            printDocument1.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(50, 50, 50, 50);
            printDocument1.PrinterSettings.PrintToFile = true;
            printDocument1.PrinterSettings.PrintFileName = "output.pdf";
            // Takes a snapshot of the devices and resets the page counter before the preview
            // opens.
            DevicesForPrint = GetDevices();
            CurrentPrintPage = 0;
            printPreviewDialog1.ShowDialog();
        }

        /// <summary>
        /// Filled when the preview opens; PrintPage draws from this array.
        /// </summary>
        private DeviceForm[] DevicesForPrint;
        private int CurrentPrintPage;

        /// <summary>
        /// Prints only when the print dialog returns OK. An exception is shown in a message box.
        /// </summary>
        private void printPreview_PrintClick(object sender, EventArgs e)
        {
            try
            {
                if (printDialog1.ShowDialog() == DialogResult.OK)
                {
                    printDocument1.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.ToString());
            }
        }


        /// <summary>
        /// Draws a heading line at (50, 50), then each device's GoId at x 150, one line every 20
        /// units from y 100. HasMorePages is never set, so each print job ends after this page.
        /// </summary>
        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            System.Drawing.Graphics g = e.Graphics;
            System.Drawing.Font font = new System.Drawing.Font("Arial", 12);
            System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            g.DrawString("some text", font, brush, new System.Drawing.PointF(50, 50));
            int xpos = 50;
            int ypos = 100;
            int lineHeight = 20;
            for (int i = 0; i < DevicesForPrint.Length; i++)
            {
                g.DrawString(DevicesForPrint[i].GoId, font, brush, new System.Drawing.PointF(xpos + 100, ypos + i * lineHeight));
            }
        }

    }
}
