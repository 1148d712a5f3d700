namespace App.Iec61850.GooseCap
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using System.Drawing.Printing;

    /// <summary>
    /// Form for editing configurable GOOSE points.
    /// </summary>
    public partial class PntEditForm : Form
    {
        private Stream GparStream;
        private DeviceForm[] DevicesForPrint;
        private int CurrentPrintPage;
        private int deviceNumber;
        private static PntEditForm OpenPntsForm;

        /// <summary>
        /// Maps the Type column text to the DA "type" code. The empty entry lets a blank type
        /// round-trip.
        /// </summary>
        private readonly Dictionary<string, string> DaStrings =
            new Dictionary<string, string>()
            {
                { "", "" },
                { "Status value", "stVal" },
                { "Quality", "q" },
                { "Timestamp", "t" }
            };

        /// <summary>
        /// Both new and saved files always write the false value ("nocap").
        /// </summary>
        private readonly Dictionary<bool, string> RetransStrings =
            new Dictionary<bool, string>()
            {
                { true, "cap" },
                { false, "nocap" }
            };

        /// <summary>
        /// Initializes a new instance of the <see cref="PntEditForm"/> class.
        /// </summary>
        private PntEditForm()
        {
            this.InitializeComponent();
            this.deviceNumber = 0;
        }

        /// <summary>
        /// Gets the full path to the GPAR file being edited.
        /// </summary>
        public string GparPath { get; private set; }

        /// <summary>
        /// Gets the full path to the GPAR file backup.
        /// </summary>
        public string GparBakPath { get; private set; }

        /// <summary>
        /// Gets the full path to the temporary file to which changes are being saved.
        /// </summary>
        public string GparTempPath { get; private set; }

        /// <summary>
        /// Gets a flag indicating if the GPAR has been saved since the PntEditForm was opened.
        /// </summary>
        public bool GparSaved { get; private set; }

        /// <summary>
        /// Gets the recorder ID for which the GPAR is to be edited.
        /// </summary>
        public int RecorderID { get; private set; }

        /// <summary>
        /// Gets the instance of the singleton class.
        /// </summary>
        public static PntEditForm Instance
        {
            // Only one editor exists at a time. The FormClosed handler clears the field, so the
            // next access builds a fresh form instead of returning a disposed one.
            get
            {
                // for singleton class
                if (OpenPntsForm == null)
                {
                    OpenPntsForm = new PntEditForm();
                    OpenPntsForm.FormClosed += (a, b) => { OpenPntsForm = null; };
                }

                return OpenPntsForm;
            }
        }


        /// <summary>
        /// Creates a new device tab.
        /// </summary>
        private void AddDeviceTab()
        {
            // The name comes from a counter that only ever grows, so names are not reused after a
            // removal. Adding 3 devices and removing one still makes the next device "Device 4".
            string name = "Device " + (this.deviceNumber + 1).ToString();

            this.deviceNumber++;

            DeviceForm deviceForm = new DeviceForm(this);
            deviceForm.Dock = DockStyle.Fill;
            // Set before any values are pushed, so the setup below is not treated as user edits.
            // The finally block restores it even if adding the tab fails.
            deviceForm.IsChangeFromUser = false;         // ignore further changes caused by this code executing
            try
            {
                deviceForm.DeviceNumber = name;

                TabPage newTab = new TabPage(name);
                newTab.UseVisualStyleBackColor = true;
                newTab.Padding = new System.Windows.Forms.Padding(3);
                newTab.Controls.Add(deviceForm);

                this.TabDevices.TabPages.Add(newTab);

                //Adds device tab in combo box.
                this.comboBox_SelectDevice.Items.Add(name);
                // Selecting the new name fires SelectedIndexChanged, which shows the new tab.
                // SelectedDevice relies on this in DuplicateDeviceClick and ReadDevicesXml.
                this.comboBox_SelectDevice.SelectedItem = name;

            }
            finally
            {
                deviceForm.IsChangeFromUser = true;
            }
        }

        private void AddDeviceClick(object sender, System.EventArgs e)
        {
            try
            {
                this.AddDeviceTab();
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex, "", false);
            }
        }

        private void RemoveDeviceClick_old(object sender, System.EventArgs e)
        {
            try
            {
                string capt = "Delete device and points?";
                string text = "Are you sure you want to delete this device and all its points?";
                DialogResult answer = MessageBox.Show(
                    this,
                    text,
                    capt,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.None,
                    MessageBoxDefaultButton.Button2);

                if (answer == DialogResult.Yes)
                {
                    if (this.TabDevices.TabCount == 1)
                    {
                        MessageBox.Show(this, "Cannot delete the only device.", "Last Device");
                        return;
                    }

                    if (this.TabDevices.SelectedIndex == 0)
                    {
                        this.TabDevices.SelectedIndex = 1;
                        this.TabDevices.TabPages.RemoveAt(0);
                    }
                    else
                    {
                        this.TabDevices.SelectedIndex -= 1;
                        this.TabDevices.TabPages.RemoveAt(this.TabDevices.SelectedIndex + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex, "", false);
            }
        }

        /// <summary>
        /// The combo box and the tab pages are kept in step by index, so each removal is done on
        /// both at the same position.
        /// </summary>
        private void RemoveDeviceClick(object sender, System.EventArgs e)
        {
            try
            {
                string capt = "Delete device and points?";
                string text = "Are you sure you want to delete this device and all its points?";
                DialogResult answer = MessageBox.Show(
                    this,
                    text,
                    capt,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.None,
                    MessageBoxDefaultButton.Button2);

                if (answer == DialogResult.Yes)
                {
                    // At least one device must remain, because SelectedDevice and the numbering
                    // read the selected tab.
                    if (this.comboBox_SelectDevice.Items.Count == 1)
                    {
                        MessageBox.Show(this, "Cannot delete the only device.", "Last Device");
                        return;
                    }

                    // The selection moves off the device before it is removed, so a valid device
                    // is still shown. When the first device is removed, index 1 becomes index 0
                    // afterwards.
                    if (this.comboBox_SelectDevice.SelectedIndex == 0)
                    {
                        this.comboBox_SelectDevice.SelectedIndex = 1;
                        this.TabDevices.TabPages.RemoveAt(0);
                        this.comboBox_SelectDevice.Items.RemoveAt(0);
                    }
                    else
                    {
                        // After stepping back one, the removed device sits at SelectedIndex + 1.
                        this.comboBox_SelectDevice.SelectedIndex -= 1;
                        this.TabDevices.TabPages.RemoveAt(this.comboBox_SelectDevice.SelectedIndex + 1);
                        this.comboBox_SelectDevice.Items.RemoveAt(this.comboBox_SelectDevice.SelectedIndex + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex, "", false);
            }
        }

        /// <summary>
        /// Asks only when nothing was saved. Answering No cancels the close and keeps the temp file
        /// and the stream intact.
        /// </summary>
        private void PntEditFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (!this.GparSaved)
                {
                    // warn user about this
                    string capt = "Close without saving?";
                    string text = "Are you sure you want to close without saving?" +
                        Environment.NewLine + "All changes made will be lost.";
                    DialogResult answer = MessageBox.Show(
                        this,
                        text,
                        capt,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.None,
                        MessageBoxDefaultButton.Button2);

                    if (answer == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                // cleanup
                this.GparStream.Close();
                File.Delete(this.GparTempPath);
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex, "", false);
            }
        }

        private void CancelClick(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The source device is captured before AddDeviceTab, because adding the tab changes the
        /// selection to the new device.
        /// </summary>
        private void DuplicateDeviceClick(object sender, System.EventArgs e)
        {
            try
            {
                // get device to duplicate
                DeviceForm deviceToDup = this.SelectedDevice;

                // create new device
                this.AddDeviceTab();

                // duplicate
                DeviceForm newDevice = this.SelectedDevice;
                newDevice.DuplicateDevice(deviceToDup);
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex, "", false);
            }
        }

        private DeviceForm SelectedDevice
        {
            // Each tab holds exactly one DeviceForm as its first control, as built by
            // AddDeviceTab.
            get { return (DeviceForm)this.TabDevices.SelectedTab.Controls[0]; }
        }

        private DeviceForm[] GetDevices()
        {
            DeviceForm[] arDevs = new DeviceForm[this.TabDevices.TabCount];

            for (int i = 0; i < this.TabDevices.TabCount; i++)
            {
                arDevs[i] = (DeviceForm)this.TabDevices.TabPages[i].Controls[0];
            }

            return arDevs;
        }

        /// <summary>
        /// GparExists must run first, because it sets GparPath, GparBakPath and GparTempPath, which
        /// every later step uses.
        /// </summary>
        private void PntEditFormLoad(object sender, System.EventArgs e)
        {
            try
            {
                this.GparSaved = false;
                if (!this.GparExists())
                    this.CreateGparFile();
                // Editing always happens on the .tmp copy, and the live file is only replaced by
                // SaveBtnClick.
                this.CopyGparFile();

                // rock the xml
                this.GparStream = File.Open(GparTempPath, FileMode.OpenOrCreate,
                    FileAccess.ReadWrite, FileShare.Read);
                this.ReadDevicesXml();

                // Selecting the first device fires SelectedIndexChanged, which shows tab 0 and
                // sets its point numbering. This needs at least one DEVICE in the file.
                this.comboBox_SelectDevice.SelectedIndex = 0;

                // Fix print image
                ToolStripButton toolStripButton2 = new ToolStripButton();
                toolStripButton2.Image = Properties.Resources.PrintPng2;
                toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
                toolStripButton2.Click += new EventHandler(this.printPreview_PrintClick);
                ((ToolStrip)this.printPreviewDialog1.Controls[1]).Items.RemoveAt(0);
                ((ToolStrip)this.printPreviewDialog1.Controls[1]).Items.Insert(0, toolStripButton2);

                ElmeVo.Share.WriteLine("GPAR opened for editing.", false, false);
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex, "", false);
            }
        }

        private void SaveBtnClick(object sender, System.EventArgs e)
        {
            try
            {
                // first, move new settings from datagridviews to xml version in temp file
                this.WriteDevicesXml();

                // verify that the xml has actually changed since we last saved it
                string msg;


                // If the bytes are identical, nothing is copied and no init command is sent. The
                // form is marked saved so closing does not ask again.
                if (this.AreFilesEqual(this.GparTempPath, this.GparPath))
                {
                    // panic attack! tell the user that there are no changes!
                    msg = "No changes made.";
                    MessageBox.Show(this, msg, "GPAR Saved");
                    GparSaved = true;
                    this.Close();
                    return;
                }

                // otherwise, do the saving
                // back up the original ... file
                File.Copy(GparPath, GparBakPath, true);

                // duplicate the temp file to be the new one
                GparStream.Flush();
                GparStream.Position = 0;
                using (FileStream gparOut = File.Create(GparPath))
                {
                    GparStream.CopyTo(gparOut);
                }
                // Must be set before Close, otherwise PntEditFormClosing would ask the user to
                // discard changes that were just saved.
                GparSaved = true;

                // confirm with user
                msg = this.GparPath + " has been saved.";
                MessageBox.Show(this, msg, "GPAR Saved");
                // Closing here closes GparStream and deletes the temp file. The log line and the
                // init command still run afterwards, because the handler continues once Close
                // returns.
                this.Close();
                ElmeVo.Share.WriteLine("GPAR saved.", false, true);

                // send the init command
                ElmeVo.Share.SendCmdFile("Init." + ElmeVo.Share.GCMD_extension, null);
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex, "", false);
            }
        }

        private bool AreFilesEqual(string file1, string file2)
        {
            int byte1, byte2;

            if (file1 == file2)
                return true;
            if (!File.Exists(file1))
                return false;
            if (!File.Exists(file2))
                return false;

            FileStream fs1 = new FileStream(file1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            FileStream fs2 = new FileStream(file2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            // Check the file sizes. If they are not the same, the files 
            // are not the same.
            if (fs1.Length != fs2.Length)
            {
                // Close the file
                fs1.Close();
                fs2.Close();

                // Return false to indicate files are different
                return false;
            }

            // Read and compare a byte from each file until either a
            // non-matching set of bytes is found or until the end of
            // file1 is reached.
            do
            {
                // Read one byte from each file.
                byte1 = fs1.ReadByte();
                byte2 = fs2.ReadByte();
            }
            while (byte1 == byte2 && byte1 != -1);

            // Close the files.
            fs1.Close();
            fs2.Close();

            // Return the success of the comparison. "file1byte" is 
            // equal to "file2byte" at this point only if the files are 
            // the same.
            return ((byte1 - byte2) == 0);
        }

        /// <summary>
        /// Determines whether a GPAR file for the current recorder exists.
        /// </summary>
        /// <returns>
        /// <b>true</b> if a GPAR file exists; otherwise <b>false</b>.
        /// </returns>
        public bool GparExists()
        {
            string gparFname = "R" + ElmeVo.Share.RecID.ToString("D2") + ".gpar";
            string gparBakFname = gparFname + ".bak";
            string gparTempFname = gparFname + ".tmp";

            this.GparPath = Path.Combine(ElmeVo.Share.SetupPath, gparFname);
            this.GparBakPath = Path.Combine(ElmeVo.Share.SetupPath, gparBakFname);
            this.GparTempPath = Path.Combine(ElmeVo.Share.SetupPath, gparTempFname);
            this.RecorderID = ElmeVo.Share.RecID;

            if (File.Exists(this.GparPath))
                return true;
            else
                return false;
        }

        private void CopyGparFile()
        {
            try
            {
                File.Copy(this.GparPath, this.GparTempPath, true);
            }
            catch (Exception ex)
            {
                ElmeVo.Share.WriteExceptionMessage(ex, "", false);
            }
        }

        /// <summary>
        /// Creates a new, empty GPAR file for the current recorder.
        /// </summary>
        private void CreateGparFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.GparPath));

            using (XmlWriter xmlw = XmlWriter.Create(this.GparPath, new XmlWriterSettings() { Indent = true }))
            {
                xmlw.WriteStartDocument();

                xmlw.WriteStartElement("DEVICES");
                xmlw.WriteAttributeString("num", "1");
                xmlw.WriteAttributeString("retrans", this.RetransStrings[false]);

                xmlw.WriteStartElement("DEVICE");

                xmlw.WriteStartElement("CBREF");
                xmlw.WriteString("");
                xmlw.WriteEndElement();

                xmlw.WriteStartElement("GOID");
                xmlw.WriteString("");
                xmlw.WriteEndElement();

                xmlw.WriteStartElement("DATSET");
                xmlw.WriteString("");
                xmlw.WriteEndElement();

                xmlw.WriteStartElement("ALLDATA");
                xmlw.WriteAttributeString("num", "1");

                xmlw.WriteStartElement("DA");
                xmlw.WriteAttributeString("type", "");
                xmlw.WriteString("");
                xmlw.WriteEndElement();
                xmlw.WriteEndElement();

                xmlw.WriteEndElement();

                xmlw.WriteEndElement();

                xmlw.WriteEndDocument();
            }

            ElmeVo.Share.WriteLine("New GPAR created at '" + this.GparPath + "'.", false, true);
        }

        private void ReadDevicesXml()
        {
            GooseDevicesCollection devs = new GooseDevicesCollection(this.GparStream);
            // Numbering matches the G labels shown in the grid, which start at G1.
            int nGoosePoints = 1;       // Goose point numbering starts at 1 not 0

            for (int i = 0; i < devs.Length; i++)
            {
                this.AddDeviceTab();

                // have to do cbref and goid before establishing points
                this.SelectedDevice.CbRef = devs[i].CbRef;
                this.SelectedDevice.GoId = devs[i].GoId;
                this.SelectedDevice.DatSet = devs[i].DatSet;
                this.SelectedDevice.IsChangeFromUser = false;        // don't check values on display till done
                this.SelectedDevice.IsSelectionOnly = true;             // so's we don't update point numbering

                try
                {
                    // Each device starts numbering where the previous device stopped. If device 1
                    // holds 3 Status value points, device 2 starts at G4.
                    this.SelectedDevice.StartGoosePoint_i = nGoosePoints;  // so that we can re-evaluate that during add points

                    for (int j = 0; j < devs[i].NumPoints; j++)
                    {
                        // need to extract the start type and run type for analog points
                        // syntax for goose points is one of
                        //      <Ry>Device.Point
                        //      <yR>Device.Point
                        // where:
                        //      <yR> is the start type
                        //      <Ry> is the run type
                        //          y is an Ethernet [E], Serial [S] or No Retrans [N]
                        //          first char can be a '<' to indicate the field is empty
                        // following the bracketed code is the device name and the point name separated by a period
                        //
                        // we need to parse the Name property for these options
                        int istart = devs[i].Points[j].Name.IndexOf('<');
                        int istop = devs[i].Points[j].Name.IndexOf('>');

                        string sfunc = "";
                        string sstart = "NA";
                        string srun = "NA";
                        string spnt = devs[i].Points[j].Name;

                        if (istart == 0 && istop != -1 && istop > istart)
                        {
                            // it's a triage code [<XX>] or empty [<xx>]
                            sfunc = spnt.Substring(istart + 1, istop - istart - 1);

                            // A 2-character code is split into a start character and a run
                            // character. A character not found in its tag table is replaced by
                            // 'x', and "xx" becomes an empty code. For example, "TA" is read as
                            // "AR" first.
                            switch (sfunc.Length)
                            {
                                case 2:
                                    // Triggered Analog (TA) is really meant to be AR
                                    if (sfunc == "TA") { sfunc = "AR"; }   // so's just change it.

                                    int i1;
                                    for (i1 = 0; i1 < PntEditFormGlobleVariable.DfrStartTypeTag.Length; i1++)
                                        if (sfunc[0] == PntEditFormGlobleVariable.DfrStartTypeTag[i1])
                                        {
                                            sstart = PntEditFormGlobleVariable.DfrStartTypeStr[i1];
                                            break;
                                        }

                                    if (i1 >= PntEditFormGlobleVariable.DfrStartTypeTag.Length)
                                        sfunc = "x" + sfunc[1];

                                    for (i1 = 0; i1 < PntEditFormGlobleVariable.SerRunTypeTag.Length; i1++)
                                        if (sfunc[1] == PntEditFormGlobleVariable.SerRunTypeTag[i1])
                                        {
                                            srun = PntEditFormGlobleVariable.SerRunTypeStr[i1];
                                            break;
                                        }

                                    if (i1 >= PntEditFormGlobleVariable.SerRunTypeTag.Length)
                                        sfunc = sfunc[0] + "x";

                                    if (sfunc == "xx")
                                        sfunc = "";

                                    spnt = spnt.Substring(istop + 1);
                                    break;
                                // A bracket of any other length, including "<>", is dropped and
                                // only the text after '>' is kept as the point name.
                                default:
                                    // No bracketed code
                                    sfunc = "";
                                    spnt = spnt.Substring(istop + 1);           // point name is after bracket and cuts off
                                    break;
                            }

                        }

                        // Only Status value points take a G number and advance the counter.
                        // Quality and Timestamp rows get an empty number column.
                        if (devs[i].Points[j].TypeString == "Status value")
                        {
                            this.SelectedDevice.Points.Add(new object[] { string.Format("G{0}", nGoosePoints
                                ), sstart, srun, sfunc, spnt, devs[i].Points[j].TypeString });
                            nGoosePoints++;
                        }
                        else
                            this.SelectedDevice.Points.Add(new object[] { "", sstart, srun, sfunc, spnt, devs[i].Points[j].TypeString });
                    }
                }
                finally
                {
                    // Runs even if a row fails to parse, so the device never stays in load mode
                    // and its grid is still filled.
                    this.SelectedDevice.IsChangeFromUser = true;     // re-enable checking on user display changes
                    this.SelectedDevice.IsSelectionOnly = false;
                    this.SelectedDevice.pushPntsDgv(); // now that all data is loaded, populate the dataGridViews
                }
            }
        }

        private void WriteDevicesXml()
        {
            // open our xml file with X-tra end of file ops, and clear it out
            GparStream.SetLength(0);

            // rock the xml
            using (XmlWriter xmlw = XmlWriter.Create(GparStream, new XmlWriterSettings() { Indent = true }))
            {
                DeviceForm[] devs = this.GetDevices();

                xmlw.WriteStartDocument();

                xmlw.WriteStartElement("DEVICES");
                // "num" is the tab count, so it always matches the number of DEVICE elements
                // written below.
                xmlw.WriteAttributeString("num", this.TabDevices.TabCount.ToString());
                xmlw.WriteAttributeString("retrans", this.RetransStrings[false]);

                for (int i = 0; i < devs.Length; i++)
                {
                    xmlw.WriteStartElement("DEVICE");

                    xmlw.WriteStartElement("CBREF");
                    xmlw.WriteString(devs[i].CbRef);
                    xmlw.WriteEndElement();

                    xmlw.WriteStartElement("GOID");
                    xmlw.WriteString(devs[i].GoId);
                    xmlw.WriteEndElement();

                    xmlw.WriteStartElement("DATSET");
                    xmlw.WriteString(devs[i].DatSet);
                    xmlw.WriteEndElement();

                    xmlw.WriteStartElement("ALLDATA");
                    xmlw.WriteAttributeString("num", devs[i].NumPnts.ToString());

                    foreach (DataGridViewRow r in devs[i].Points)
                    {
                        xmlw.WriteStartElement("DA");
                        // Column 5 holds the display text ("Status value", "Quality",
                        // "Timestamp"), and DaStrings turns it into the stored code (stVal, q, t).
                        // Any other text throws KeyNotFoundException and the save is abandoned.
                        if (r.Cells[5].Value == null)
                            xmlw.WriteAttributeString("type", "");
                        else
                            xmlw.WriteAttributeString("type", this.DaStrings[r.Cells[5].Value.ToString()]);

                        // code the bracketed type into point name field, as <code>Device.Point
                        //  then device name, etc.

                        // remove the coded run/start type for non-anlg points
                        if (r.Cells[3].Value == null)
                            xmlw.WriteString(""); // so we don't get the followin null Write
                        else if (r.Cells[3].Value.ToString() != "")
                            xmlw.WriteString("<" + r.Cells[3].Value.ToString() + ">");
                        else
                            xmlw.WriteString("");   // don't leave a <> in there, so if they touch the type value for lecagy SER modules/stuff off GPAR breaks

                        if (r.Cells[4].Value != null)
                            xmlw.WriteString(r.Cells[4].Value.ToString());

                        xmlw.WriteEndElement();
                    }
                    xmlw.WriteEndElement();

                    xmlw.WriteEndElement();
                }

                xmlw.WriteEndElement();
                xmlw.WriteEndDocument();
            }
        }

        private void comboBox_SelectDevice_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.TabDevices.SelectedIndex = this.comboBox_SelectDevice.SelectedIndex;

            //update GooseCap point number;
            this.UpdateGooseCapPointNumber();

        }

        private void UpdateGooseCapPointNumber()
        {
            //get all device point collection
            DeviceForm[] arDevs = this.GetDevices();

            //calculate new point number for the device goosePoint
            int nGoosePoint = 1;
            for (int i = 0; i < this.comboBox_SelectDevice.SelectedIndex; i++)
            {
                nGoosePoint += arDevs[i].NGooseCapPoint;
            }

            DeviceForm tmpSelectdDevice = arDevs[this.comboBox_SelectDevice.SelectedIndex];

            //update calculated number to the device for gooseCap point.
            tmpSelectdDevice.StartGoosePoint_i = nGoosePoint;
            tmpSelectdDevice.UpdateGooseCapPointNumber();

        }

        private void MenuStrip_Click(object sender, System.EventArgs e)
        {
            this.comboBox_SelectDevice.Focus();
        }

        /// <summary>
        /// Handler of Print Click menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //setting print parameter
            printDocument1.DefaultPageSettings.PaperSize = new System.Drawing.Printing.PaperSize("Letter", 850, 1100);
            // Sizes are in hundredths of an inch, so this is a 8.5 x 11 inch page with half-inch
            // margins.
            printDocument1.DefaultPageSettings.Margins = new Margins(50,50,50,50);
            printDocument1.PrinterSettings.PrintToFile = true;
            printDocument1.PrinterSettings.PrintFileName = "output.pdf";

            //Collect all selected device form.
            this.DevicesForPrint = this.GetDevices();

            ////print preview
            this.CurrentPrintPage = 0;
            printPreviewDialog1.ShowDialog();

        }
        /// <summary>
        /// Handler of print preview print Click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void printPreview_PrintClick(object sender, EventArgs e)
        {
            try
            {
                DialogResult d = printDialog1.ShowDialog();
                if (d == System.Windows.Forms.DialogResult.OK)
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
        /// Printing GOOSE details on PDF.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Print graphic objects
            System.Drawing.Graphics g = e.Graphics;
            //testing
            Font myfont = new Font("Arial", 12);
            SolidBrush b = new SolidBrush(System.Drawing.Color.Black);
            g.DrawString("some text", myfont, b, new PointF(50, 50));
            int x = 50, y = 100, stepsize = 20;
            for (int i = 0; i < this.DevicesForPrint.Length; i++)
            {
                g.DrawString(this.DevicesForPrint[i].GoId, myfont , b, new PointF(x+100, y + i * stepsize));
            }
        }
    }
}
