/*
 * Lets the user edit the GOOSE points file of the current recorder through one tab per device. On
 * load it finds or creates the main file, copies it to a temporary file, keeps that temporary file
 * open in GparStream, and builds a DeviceForm tab for each device read from it. A combo box picks
 * the visible tab and works out where that device's G-number sequence begins. Save rewrites the
 * temporary file from the tabs and compares it with the main file byte by byte. If they differ, it
 * backs up the main file and copies the temporary file over it. Closing closes the stream and
 * deletes the temporary file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using Share = SolmeTo.Shared.Share;
using System.Drawing.Printing;

namespace GooseCap
{
    public partial class PntEditForm : Form
    {
        public string GparPath { get; private set; }
        public string GparBakPath { get; private set; }
        public string GparTempPath { get; private set; }
        /// <summary>
        /// Set to true only by SaveBtnClick. PntEditFormClosing reads it to skip the discard
        /// prompt.
        /// </summary>
        public bool GparSaved { get; private set; }
        public int RecorderID { get; private set; }
        /// <summary>
        /// Opened over the temporary file during load and held for the life of the form.
        /// WriteDevicesXml truncates and rewrites it in place, and PntEditFormClosing closes it.
        /// </summary>
        private Stream GparStream;

        // For Print Preview
        private DeviceForm[] DevicesForPrint;
        /// <summary>
        /// Reset to zero each time the print preview is opened.
        /// </summary>
        private int CurrentPrintPage;

        #region XML Attributes
        /// <summary>
        /// Maps the display text in point column 6 to the DA "type" attribute written out. A cell
        /// text that is not one of these keys makes the indexer throw, and SaveBtnClick catches and
        /// reports that.
        /// </summary>
        private readonly Dictionary<string, string> DaStrings = new Dictionary<string, string>
        {
            { "", "" },
            { "Status value", "stVal" },
            { "Quality", "q" },
            { "Timestamp", "t" }
        };

        /// <summary>
        /// Maps to the "retrans" attribute of DEVICES. WriteDevicesXml always writes the false
        /// entry, "nocap".
        /// </summary>
        private readonly Dictionary<bool, string> RetransStrings = new Dictionary<bool, string>
        {
            { true, "cap" },
            { false, "nocap" }
        };
        #endregion

        #region Window
        /// <summary>
        /// Private, so the form is only reached through Instance. deviceNumber starts the tab
        /// labels at "Device 1".
        /// </summary>
        private PntEditForm()
        {
            InitializeComponent();
            deviceNumber = 0;
        }

        private static PntEditForm OpenPntsForm;
        /// <summary>
        /// Builds the form lazily and clears the cached field when the form closes, so the next
        /// access creates a new form rather than returning the closed one.
        /// </summary>
        public static PntEditForm Instance
        {
            get
            {
                if (OpenPntsForm == null)
                {
                    OpenPntsForm = new PntEditForm();
                    OpenPntsForm.FormClosed += (object a, FormClosedEventArgs b) =>
                    {
                        OpenPntsForm = null;
                    };
                }
                return OpenPntsForm;
            }
        }

        /// <summary>
        /// Counts tabs ever added and is never decremented, so labels keep climbing. For example,
        /// add three devices, remove one, and the next is "Device 4".
        /// </summary>
        private int deviceNumber;
        /// <summary>
        /// Adds an empty DeviceForm on a new tab, adds a matching combo item, and selects it.
        /// IsChangeFromUser stays false during this and is restored in the finally block even if
        /// adding throws.
        /// </summary>
        private void AddDeviceTab()
        {
            string newTab = "Device " + (deviceNumber + 1);
            deviceNumber++;

            // make new (empty) device
            DeviceForm dev = new DeviceForm(this) { Dock = DockStyle.Fill };
            dev.IsChangeFromUser = false;
            try
            {
                // add the device
                dev.DeviceNumber = newTab;
                TabPage tabPage = new TabPage(newTab) { UseVisualStyleBackColor = true, Padding = new Padding(3) };
                tabPage.Controls.Add(dev);
                TabDevices.TabPages.Add(tabPage);

                // Add tab strings
                comboBox_SelectDevice.Items.Add(newTab);
                // Selecting the new item raises SelectedIndexChanged, which switches TabDevices to
                // the new tab. ReadDevicesXml and DuplicateDeviceClick rely on SelectedDevice
                // being the new device after this call.
                comboBox_SelectDevice.SelectedItem = newTab;
            }

            finally
            {
                dev.IsChangeFromUser = true;
            }
        }

        private void AddDeviceClick(object sender, EventArgs e)
        {
            try
            {
                AddDeviceTab();
            }
            catch (Exception f)
            {
                Share.WriteExceptionMessage(f);
            }
        }

        private void RemoveDeviceClick(object sender, EventArgs e)
        {
            try
            {
                string caption = "Delete device and points?";
                string message = "Are you sure you want to delete this device and all its points?";
                // The default button is No, so pressing Enter keeps the device.
                DialogResult result = MessageBox.Show(this, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    // At least one device tab must always remain.
                    if (comboBox_SelectDevice.Items.Count == 1)
                    {
                        MessageBox.Show(this, "Cannot delete the only device.", "Last Device");
                        return;
                    }
                    // remove current tab
                    if (comboBox_SelectDevice.SelectedIndex == 0)
                    {
                        // Selection moves to the next device before anything is removed, so the
                        // view switches to a remaining tab first.
                        comboBox_SelectDevice.SelectedIndex = 1;
                        TabDevices.TabPages.RemoveAt(0);
                        comboBox_SelectDevice.Items.RemoveAt(0);
                    }
                    else
                    {
                        // Selects the previous device, then removes the one after it, which is the
                        // device that was selected. For example, deleting index 2 selects 1, then
                        // removes tab and item 2.
                        comboBox_SelectDevice.SelectedIndex -= 1;
                        TabDevices.TabPages.RemoveAt(comboBox_SelectDevice.SelectedIndex + 1);
                        comboBox_SelectDevice.Items.RemoveAt(comboBox_SelectDevice.SelectedIndex + 1);
                    }
                }
            }
            catch (Exception f)
            {
                Share.WriteExceptionMessage(f);
            }
        }

        private void PntEditFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // check save
                if (!GparSaved)
                {
                    string caption = "Close without saving?";
                    string message = "Are you sure you want to close without saving?" + Environment.NewLine + "All changes made will be lost.";
                    DialogResult result = MessageBox.Show(this, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.No)
                    {
                        // Answering No cancels the close, so the stream stays open and the
                        // temporary file is kept.
                        e.Cancel = true;
                        return;
                    }
                }

                // close the file
                GparStream.Close();

                // delete the temp file
                Share.DeleteFileWithRetry(GparTempPath, 10, 50);
            }
            catch (Exception f)
            {
                Share.WriteExceptionMessage(f);
            }
        }

        private void CancelClick(object sender, EventArgs e)
        {
            // Goes through PntEditFormClosing, which asks for confirmation when nothing was saved.
            Close();
        }

        /// <summary>
        /// The source is captured before AddDeviceTab because adding a tab changes which device is
        /// selected.
        /// </summary>
        private void DuplicateDeviceClick(object sender, EventArgs e)
        {
            try
            {
                // get original
                DeviceForm srcDev = SelectedDevice;

                // add empty device
                AddDeviceTab();

                // copy Device settings & pnts from the original
                DeviceForm dstDev = SelectedDevice;
                dstDev.DuplicateDevice(srcDev);
            }
            catch (Exception f)
            {
                Share.WriteExceptionMessage(f);
            }
        }
        #endregion

        private DeviceForm SelectedDevice
        {
            // Every tab page holds exactly one DeviceForm at Controls[0], as AddDeviceTab builds
            // it.
            get { return (DeviceForm)TabDevices.SelectedTab.Controls[0]; }
        }

        /// <summary>
        /// Returns devices in tab order. This matches combo order because both lists are appended
        /// together and removed at the same index.
        /// </summary>
        private DeviceForm[] GetDevices()
        {
            DeviceForm[] Devs = new DeviceForm[TabDevices.TabCount];
            for (int i = 0; i < TabDevices.TabCount; i++)
            {
                Devs[i] = (DeviceForm)TabDevices.TabPages[i].Controls[0];
            }
            return Devs;
        }

        // Called when this component is first created
        private void PntEditFormLoad(object sender, EventArgs e)
        {
            try
            {
                GparSaved = false;
                // GparExists must run first because it sets the paths that CreateGparFile,
                // CopyGparFile and the open call below use.
                if (!GparExists())
                    CreateGparFile();
                CopyGparFile();
                // Opened for reading and writing while other handles may only read. OpenOrCreate
                // still yields a stream if the copy above failed.
                GparStream = Share.OpenFileWithRetry(GparTempPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 10, 50);
                ReadDevicesXml();
                // Shows the first device, numbered from G1. If no device was read, this assignment
                // throws and the catch below reports it.
                comboBox_SelectDevice.SelectedIndex = 0;

                // Add print icon to print preview dialog
                ToolStripButton tsbPrint = new ToolStripButton();
                // This button replaces the first button on the preview dialog's toolbar, so
                // printing from the preview goes through printPreview_PrintClick and its print
                // dialog.
                tsbPrint.Image = Properties.Resources.PrintPng2;
                tsbPrint.DisplayStyle = ToolStripItemDisplayStyle.Image;
                tsbPrint.Click += new EventHandler(printPreview_PrintClick);
                ((ToolStrip)printPreviewDialog1.Controls[1]).Items.RemoveAt(0);
                ((ToolStrip)printPreviewDialog1.Controls[1]).Items.Insert(0, tsbPrint);
                Share.WriteLine("GPAR opened for editing.", false, false);
            }
            catch (Exception f)
            {
                Share.WriteExceptionMessage(f);
            }
        }

        private void SaveBtnClick(object sender, EventArgs e)
        {
            try
            {
                // The temporary file is written first so it can be compared with the saved file.
                WriteDevicesXml();

                string msg;
                // if the points file has not changed, skip the save
                if (AreFilesEqual(GparTempPath, GparPath))
                {
                    // Nothing changed, so the form is marked saved and closed, with no backup,
                    // copy or Init command.
                    msg = "No changes made.";
                    MessageBox.Show(this, msg, "GPAR Saved");
                    GparSaved = true;
                    Close();
                    return;
                }

                // copy new points file
                Share.CopyFileWithRetry(GparPath, GparBakPath, true, 10, 50);
                // The main file is first copied to the .bak path, replacing any earlier backup,
                // and then overwritten by the temporary file.
                Share.CopyFileWithRetry(GparTempPath, GparPath, true, 10, 50);

                GparSaved = true;
                msg = GparPath + " has been saved.";
                MessageBox.Show(this, msg, "GPAR Saved");
                Close();
                Share.WriteLine("GPAR saved.", false, true);
                // Sent only after a save that actually changed the file.
                Share.SendCmdFile("Init.gcmd");
            }
            catch (Exception f)
            {
                Share.WriteExceptionMessage(f);
            }
        }

        /// <summary>
        /// Identical path strings count as equal, and a missing file or a length mismatch counts as
        /// unequal. Otherwise it reads both streams in step until bytes differ or both reach -1 at
        /// the end. Equal files end with -1 minus -1, giving 0; a mismatch such as 65 against 66
        /// gives a nonzero result and false.
        /// </summary>
        private bool AreFilesEqual(string file1, string file2)
        {
            if (file1 == file2)
                return true;
            if (!File.Exists(file1))
                return false;
            if (!File.Exists(file2))
                return false;
            int byte1, byte2;

            // open the streams
            FileStream fs1 = Share.OpenFileWithRetry(file1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 10, 50);
            // Sharing ReadWrite lets these read handles open the temporary file while GparStream
            // still holds it for writing.
            FileStream fs2 = Share.OpenFileWithRetry(file2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 10, 50);

            // check they are the same length
            if (fs1.Length != fs2.Length)
            {
                fs1.Close();
                fs2.Close();
                return false;
            }

            // read the bytes and check they match
            do
            {
                byte1 = fs1.ReadByte();
                byte2 = fs2.ReadByte();
            } while ((byte1 == byte2) && (byte1 != -1));
            fs1.Close();
            fs2.Close();
            return byte1 - byte2 == 0;
        }
        #region Gpar File
        /// <summary>
        /// Rebuilds all three paths from Share.RecID and Share.SetupPath on each call, and reports
        /// only whether the main file exists.
        /// </summary>
        public bool GparExists()
        {
            string gparFileName;
            string gparBakFileName;
            string gparTempFileName;
            // D2 pads to at least two digits. RecID 7 gives "R07.gpar", "R07.gpar.bak" and
            // "R07.gpar.tmp"; RecID 123 gives "R123.gpar".
            gparFileName = "R" + Share.RecID.ToString("D2") + ".gpar";
            gparBakFileName = gparFileName + ".bak";
            gparTempFileName = gparFileName + ".tmp";

            GparPath = System.IO.Path.Combine(Share.SetupPath, gparFileName);
            GparBakPath = System.IO.Path.Combine(Share.SetupPath, gparBakFileName);
            GparTempPath = System.IO.Path.Combine(Share.SetupPath, gparTempFileName);
            RecorderID = Share.RecID;

            if (File.Exists(GparPath))
                return true;
            else
                return false;
        }

        // copy the gpar file to the temp gpar file
        void CopyGparFile()
        {
            try
            {
                // Overwrite is on, so a temporary file left from an earlier session is replaced.
                Share.CopyFileWithRetry(GparPath, GparTempPath, true, 10, 50);
            }
            catch (Exception e)
            {
                // The error is reported, not rethrown, so loading continues.
                Share.WriteExceptionMessage(e);
            }
        }

        // create an empty gpar file
        private void CreateGparFile()
        {
            // Creates the setup directory if needed. It then writes a skeleton with one blank
            // device holding one blank DA, in the same layout WriteDevicesXml produces, so a new
            // file loads as one empty device tab.
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(GparPath));
            using (Stream stream = Share.OpenFileWithRetry(GparPath, FileMode.Create, FileAccess.Write, FileShare.Read, 10, 50))
            using (XmlWriter xwriter = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
            {
                xwriter.WriteStartDocument();
                xwriter.WriteStartElement("DEVICES");
                xwriter.WriteAttributeString("num", "1");
                xwriter.WriteAttributeString("retrans", "nocap");
                xwriter.WriteStartElement("DEVICE");
                xwriter.WriteAttributeString("Name", "");
                xwriter.WriteStartElement("CBREF");
                xwriter.WriteString("");
                xwriter.WriteEndElement();
                xwriter.WriteStartElement("GOID");
                xwriter.WriteString("");
                xwriter.WriteEndElement();
                xwriter.WriteStartElement("DATSET");
                xwriter.WriteString("");
                xwriter.WriteEndElement();
                xwriter.WriteStartElement("ALLDATA");
                xwriter.WriteAttributeString("num", "1");
                xwriter.WriteStartElement("DA");
                xwriter.WriteAttributeString("type", "");
                xwriter.WriteString("");
                xwriter.WriteEndElement();
                xwriter.WriteEndElement();
                xwriter.WriteEndElement();
                xwriter.WriteEndElement();
                xwriter.WriteEndDocument();
            }
            Share.WriteLine("New GPAR created at '" + GparPath + "'.", false, true);
        }
        #endregion
        #region Xml Input
        // read the temporary gpar file
        private void ReadDevicesXml()
        {
            // Parses from GparStream, which has only just been opened, so reading starts at the
            // beginning of the file.
            GooseDevicesCollection XmlDevices = new GooseDevicesCollection(GparStream);

            // restore device information
            int StartGoosePoint_i = 1;
            // StartGoosePoint_i runs across all devices, so G-numbers continue from one device to
            // the next. If device 1 has three numbered points, G1 to G3, device 2 starts at G4.
            for (int i = 0; i < XmlDevices.Length; i++)
            {
                AddDeviceTab();
                SelectedDevice.DeviceName = XmlDevices[i].DeviceName;
                SelectedDevice.CbRef = XmlDevices[i].CbRef;
                SelectedDevice.GoId = XmlDevices[i].GoId;
                SelectedDevice.DatSet = XmlDevices[i].DatSet;
                // Change handling is switched off while rows are filled. The finally block
                // restores it and pushes the rows to the grid even if filling throws.
                SelectedDevice.IsChangeFromUser = false;
                SelectedDevice.IsSelectionOnly = true;
                try
                {
                    SelectedDevice.StartGoosePoint_i = StartGoosePoint_i;
                    int NGooseCapPoints = 0;
                    for (int j = 0; j < XmlDevices[i].NumPoints; j++)
                    {
                        // A caption tag is a "<..>" prefix on the stored point name.
                        int iCptStart = XmlDevices[i].Points[j].Name.IndexOf('<');
                        int iCptEnd = XmlDevices[i].Points[j].Name.IndexOf('>');

                        string CaptName = "";
                        string NormalState = PntEditFmGlobleVar.DefaultNormalStateType;
                        string DfrStart = PntEditFmGlobleVar.DefaultDfrStartType;
                        string SerRun = PntEditFmGlobleVar.DefaultSerRunType;
                        string PointName = XmlDevices[i].Points[j].Name;

                        // Only a tag that starts at the very first character and has a closing '>'
                        // after it is parsed.
                        if (iCptStart == 0 && iCptEnd != -1 && iCptEnd > iCptStart)
                        {
                            CaptName = PointName.Substring(iCptStart + 1, iCptEnd - iCptStart - 1);
                            // For a two-character tag, "TA" is first rewritten to "AR". If
                            // ProcessDfrStartTypeTag accepts the first character, it may update
                            // the normal state and DFR start, and that character becomes 'X'. A
                            // second character found in SerRunTypeTag sets SerRun; otherwise it
                            // becomes 'X'.
                            if (CaptName.Length == 2)
                            {
                                if (CaptName == "TA")
                                    CaptName = "AR";

                                if (PntEditFmGlobleVar.ProcessDfrStartTypeTag(CaptName[0], ref NormalState, ref DfrStart))
                                    CaptName = "X" + CaptName[1].ToString();

                                int k = 0;
                                for (; k < PntEditFmGlobleVar.SerRunTypeTag.Length; k++)
                                {
                                    if (CaptName[1] == PntEditFmGlobleVar.SerRunTypeTag[k])
                                    {
                                        SerRun = PntEditFmGlobleVar.SerRunTypeStr[k];
                                        break;
                                    }
                                }
                                if (k >= PntEditFmGlobleVar.SerRunTypeTag.Length)
                                    CaptName = CaptName[0].ToString() + "X";

                                // "XX" means the first character was consumed and the second
                                // matched no tag, so no caption remains.
                                if (CaptName == "XX")
                                    CaptName = "";
                                PointName = PointName.Substring(iCptEnd + 1);
                            }
                            else
                            {
                                // A tag of any other length is dropped, but it is still stripped
                                // from the name.
                                CaptName = "";
                                PointName = PointName.Substring(iCptEnd + 1);
                            }
                        }

                        // Only status-value points with a remaining caption other than "xX" get a
                        // G-number. The others get an empty first column. The row columns are:
                        // number, normal state, DFR start, SER run, caption, name, type.
                        if (XmlDevices[i].Points[j].TypeString == "Status value" && CaptName != "" && CaptName != "xX")
                        {
                            SelectedDevice.Points.Add(new object[] { String.Format("G{0}", StartGoosePoint_i),
                                NormalState, DfrStart, SerRun, CaptName, PointName, XmlDevices[i].Points[j].TypeString });
                            StartGoosePoint_i++;
                            NGooseCapPoints++;
                        }
                        else
                        {
                            SelectedDevice.Points.Add(new object[] { "",
                                NormalState, DfrStart, SerRun, CaptName, PointName, XmlDevices[i].Points[j].TypeString });
                        }
                    }

                    // This count lets UpdateGooseCapPointNumber offset the numbering of later
                    // devices.
                    SelectedDevice.SetNGooseCapPoint(NGooseCapPoints);
                }
                finally
                {
                    SelectedDevice.IsChangeFromUser = true;
                    SelectedDevice.IsSelectionOnly = false;
                    SelectedDevice.pushPntsDgv();
                }
            }
        }
        #endregion
        #region Xml Output
        // Write to the temporary gpar file
        private void WriteDevicesXml()
        {
            // clear this file, but keep GparStream open
            GparStream.SetLength(0);

            // XmlWriter leaves the stream open when disposed by default, so GparStream survives
            // for later saves and the final close.
            using (XmlWriter xwriter = XmlWriter.Create(GparStream, new XmlWriterSettings { Indent = true }))
            {
                DeviceForm[] Devices = GetDevices();
                xwriter.WriteStartDocument();
                xwriter.WriteStartElement("DEVICES");
                // The device count comes from the tabs, and each ALLDATA count comes from the
                // device's NumPnts.
                xwriter.WriteAttributeString("num", TabDevices.TabCount.ToString());
                xwriter.WriteAttributeString("retrans", RetransStrings[false]);
                for (int i = 0; i < Devices.Length; i++)
                {
                    xwriter.WriteStartElement("DEVICE");
                    xwriter.WriteAttributeString("Name", Devices[i].DeviceName);
                    xwriter.WriteStartElement("CBREF");
                    xwriter.WriteString(Devices[i].CbRef);
                    xwriter.WriteEndElement();
                    xwriter.WriteStartElement("GOID");
                    xwriter.WriteString(Devices[i].GoId);
                    xwriter.WriteEndElement();
                    xwriter.WriteStartElement("DATSET");
                    xwriter.WriteString(Devices[i].DatSet);
                    xwriter.WriteEndElement();
                    xwriter.WriteStartElement("ALLDATA");
                    xwriter.WriteAttributeString("num", Devices[i].NumPnts.ToString());
                    // Each row becomes a DA element. Its text is "<caption>" when the caption is
                    // non-empty, followed by the name; for example, caption "AR" and name "Brk1"
                    // give "<AR>Brk1", the form ReadDevicesXml parses back.
                    foreach (DataGridViewRow point in Devices[i].Points)
                    {
                        xwriter.WriteStartElement("DA");
                        if (point.Cells[6].Value == null)
                            xwriter.WriteAttributeString("type", "");
                        else
                            xwriter.WriteAttributeString("type", DaStrings[point.Cells[6].Value.ToString()]);

                        if (point.Cells[4].Value == null)
                            xwriter.WriteString("");
                        else if (point.Cells[4].Value.ToString() != "")
                            xwriter.WriteString("<" + point.Cells[4].Value.ToString() + ">");
                        else
                            xwriter.WriteString("");

                        if (point.Cells[5].Value != null)
                            xwriter.WriteString(point.Cells[5].Value.ToString());

                        xwriter.WriteEndElement();
                    }
                    xwriter.WriteEndElement();
                    xwriter.WriteEndElement();
                }
                xwriter.WriteEndElement();
                xwriter.WriteEndDocument();
            }
        }
        #endregion

        #region Device Tabs
        private void comboBox_SelectDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo box drives which tab is shown.
            TabDevices.SelectedIndex = comboBox_SelectDevice.SelectedIndex;
            UpdateGooseCapPointNumber();
        }

        /// <summary>
        /// Only the selected device is renumbered. Its start is 1 plus the numbered-point counts of
        /// every device before it; devices with 3 and 5 such points make the third device start at
        /// G9.
        /// </summary>
        private void UpdateGooseCapPointNumber()
        {
            DeviceForm[] Tabs = GetDevices();
            int StartGoosePoint_i = 1;
            for (int i = 0; i < comboBox_SelectDevice.SelectedIndex; i++)
            {
                StartGoosePoint_i += Tabs[i].NGooseCapPoint;
            }
            Tabs[comboBox_SelectDevice.SelectedIndex].StartGoosePoint_i = StartGoosePoint_i;
            Tabs[comboBox_SelectDevice.SelectedIndex].UpdateGooseCapPointNumber();
        }
        #endregion
        #region Print
        private void MenuStrip_Click(object sender, EventArgs e)
        {
            // to avoid exceptions from dropdown button
            comboBox_SelectDevice.Focus();
        }
        /// <summary>
        /// Sizes are in hundredths of an inch: 850 by 1100 is an 8.5 by 11 inch page with half-inch
        /// margins. The device list is captured here for the PrintPage handler.
        /// </summary>
        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            printDocument1.DefaultPageSettings.PaperSize = new PaperSize("Letter", 850, 1100);
            printDocument1.DefaultPageSettings.Margins = new Margins(50, 50, 50, 50);
            printDocument1.PrinterSettings.PrintToFile = true;
            printDocument1.PrinterSettings.PrintFileName = "output.pdf";
            DevicesForPrint = GetDevices();
            CurrentPrintPage = 0;
            printPreviewDialog1.ShowDialog();
        }

        // Print preview button: Print
        private void printPreview_PrintClick(object sender, EventArgs e)
        {
            try
            {
                // Prints only when the user confirms the dialog. Any exception is shown in a
                // message box.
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
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics graphics = e.Graphics;
            Font font = new Font("Arial", 12);
            SolidBrush brush = new SolidBrush(Color.Black);
            graphics.DrawString("some text", font, brush, new PointF(50, 50));

            int x = 50;
            int y = 100;
            int spacing = 20;
            for (int i = 0; i < DevicesForPrint.Length; i++)
            {
                graphics.DrawString(DevicesForPrint[i].GoId, font, brush, new PointF(x + 100, y + i * spacing));
            }

        }
        #endregion
    }
}
