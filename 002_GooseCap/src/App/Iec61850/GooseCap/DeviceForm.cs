/*
 * A Windows Forms user control for editing one GOOSE control block. It holds three header text
 * boxes, an entry-count spinner and a six-column grid of data set entries. Grid edits,
 * context-menu mass changes and the filter row of combo boxes feed into UpdateGooseCapPointNumber,
 * which rebuilds each row's two-character tag and G-number. pushPntsDgv then records a string
 * snapshot of the grid into an 11-slot ring buffer that the Undo and Redo items walk through. Two
 * public flags gate re-entry: IsChangeFromUser controls default-filling of new rows and
 * snapshotting, and IsSelectionOnly silences the filter-row handlers while code sets those
 * controls itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace App.Iec61850.GooseCap
{
    //
    // Summary:
    //     Represents a Windows control that displays data in a table format, and send data
    //     inforation out.
    public class DeviceForm : UserControl
    {
        /// <summary>
        /// Owning editor; only GoIdStr_TextChanged uses it, to relabel the selected entry of its
        /// device combo box.
        /// </summary>
        private readonly PntEditForm ParentForm_PntEdit;

        /// <summary>
        /// Ring buffer of grid snapshots, one string per cell; currentPosition marks the state now
        /// shown, and slots are reused modulo STACK_SIZE.
        /// </summary>
        private string[][][] UndoStack = new string[STACK_SIZE][][];
        /// <summary>
        /// Starts at 0, so the first pushPntsDgv writes slot 1; undo and redo move it with
        /// wrap-around.
        /// </summary>
        private int currentPosition = 0;
        /// <summary>
        /// Number of states that can be stepped back through, capped at STACK_SIZE. Undo needs at
        /// least 2, because the oldest kept state is the one returned to, not undone.
        /// </summary>
        private int numberOfSaves = 0;
        /// <summary>
        /// Redo steps available, raised by each undo; any new push resets it to 0, so redo history
        /// is dropped once a fresh edit is recorded.
        /// </summary>
        private int maxRedo = 0;

        /// <summary>
        /// Grid row indices that mass changes, inserts and deletes act on, kept sorted ascending;
        /// null until the first selection change or right-click.
        /// </summary>
        private int[] selectedRows_i;

        /// <summary>
        /// Prefix of this device's label in the parent combo box, written as "DeviceNumber: GoId".
        /// </summary>
        public string DeviceNumber { get; set; } = "";

        /// <summary>
        /// Number given to the first tagged status row; with the default 1 that row shows "G1".
        /// </summary>
        public int StartGoosePoint_i { get; set; } = 1;

        /// <summary>
        /// Count of rows that received a G-number in the last UpdateGooseCapPointNumber pass.
        /// </summary>
        public int NGooseCapPoint { get; private set; } = 0;

        /// <summary>
        /// Element 0 of DfrStartTypeStr, read once in the constructor and written into both the DFR
        /// and SER cells of each new row.
        /// </summary>
        private readonly string DefaultTriggerType;

        /// <summary>
        /// With one slot holding the baseline state, 11 slots allow at most 10 consecutive undos.
        /// </summary>
        private const int STACK_SIZE = 11;
        /// <summary>
        /// While true, new rows get default cell values and pushPntsDgv records snapshots; when
        /// cleared, rows can be rebuilt without either side effect.
        /// </summary>
        public bool IsChangeFromUser;
        /// <summary>
        /// Raised while code sets the filter-row controls, so their change handlers return instead
        /// of mass-changing the selection; pushPntsDgv also skips snapshots while it is set.
        /// </summary>
        public bool IsSelectionOnly;

        public DeviceForm(PntEditForm parentForm)
        {
            // Must run first: the column and menu objects used below are created here.
            InitializeComponent();
            ParentForm_PntEdit = parentForm;
            SetDataGridViewComboBoxList();
            // Throws if DfrStartTypeStr is empty, since element 0 is read unconditionally.
            DefaultTriggerType = PntEditFormGlobleVariable.DfrStartTypeStr[0];
            IsChangeFromUser = true;
            IsSelectionOnly = false;
            // No snapshot exists yet, so both history items start disabled until pushPntsDgv and
            // undo enable them.
            undoToolStripMenuItem.Enabled = false;
            redoToolStripMenuItem.Enabled = false;
        }

        public string CbRef
        {
            get => CbRefStr.Text;
            set => CbRefStr.Text = value;
        }

        /// <summary>
        /// Loads the grid's DFR and SER combo-box columns from the shared string arrays; a combo
        /// cell's value must be one of these items to display, so tag lookups in FillTagChar1/2
        /// compare against the same arrays.
        /// </summary>
        private void SetDataGridViewComboBoxList()
        {
            for (int i = 0; i < PntEditFormGlobleVariable.DfrStartTypeStr.Length; i++)
                comboBox_DFR_Start.Items.Add(PntEditFormGlobleVariable.DfrStartTypeStr[i]);

            for (int i = 0; i < PntEditFormGlobleVariable.SerRunTypeStr.Length; i++)
                comboBox_SER_Run.Items.Add(PntEditFormGlobleVariable.SerRunTypeStr[i]);
        }

        /// <summary>
        /// Loads the three filter-row combos above the grid and selects item 0 in each.
        /// IsSelectionOnly is held true around the selections so the SelectedIndexChanged handlers
        /// return at once instead of applying item 0 to selected rows.
        /// </summary>
        private void SetComboBoxList()
        {
            for (var i = 0; i < PntEditFormGlobleVariable.DfrStartTypeStr.Length; i++)
                comboBox_dfrStart.Items.Add(PntEditFormGlobleVariable.DfrStartTypeStr[i]);

            for (var i = 0; i < PntEditFormGlobleVariable.SerRunTypeStr.Length; i++)
                comboBox_serRun.Items.Add(PntEditFormGlobleVariable.SerRunTypeStr[i]);

            // These items come from DataTypeStr, while the grid's data type column keeps the
            // designer list; massChangeDataType writes DataTypeStr text into that column, so the
            // two lists must agree.
            for (var i = 0; i < PntEditFormGlobleVariable.DataTypeStr.Length; i++)
                comboBox_dataType.Items.Add(PntEditFormGlobleVariable.DataTypeStr[i]);

            IsSelectionOnly = true;
            comboBox_dfrStart.SelectedIndex = 0;
            comboBox_serRun.SelectedIndex = 0;
            comboBox_dataType.SelectedIndex = 0;
            IsSelectionOnly = false;
        }

        public string DatSet
        {
            get => DatSetStr.Text;
            set => DatSetStr.Text = value;
        }

        public string GoId
        {
            get => GoIdStr.Text;
            set => GoIdStr.Text = value;
        }

        /// <summary>
        /// Reading truncates the spinner's decimal to int; setting it resizes the grid through
        /// NumPntsValChanged when the value differs.
        /// </summary>
        public int NumPnts
        {
            get => (int)NumPntsUpDown.Value;
            set => NumPntsUpDown.Value = value;
        }

        /// <summary>
        /// Exposes the live row collection; DuplicateDevice reads another control's cells through
        /// it.
        /// </summary>
        public DataGridViewRowCollection Points => PntsDgv.Rows; // read only

        /// <summary>
        /// Items are added without clearing, so SetComboBoxList must run only once per control;
        /// Load gives that, as it fires before the control is first shown.
        /// </summary>
        private void DeviceFormLoad(object sender, EventArgs e) // This function is called every time a new device is created.
        {
            SetComboBoxList();
            NumPntsValChanged(sender, e); // Fill out default number of points
        }

        //________________________Device Information_______________________________
        private void NumPntsValChanged(object sender, EventArgs e)
        {
            // Setting RowCount adds or removes rows at the end, which raises PntsRowsAdded or
            // PntsRowsRemoved; they write the same count back to the spinner, which raises no new
            // ValueChanged, so there is no loop.
            PntsDgv.RowCount = (int)NumPntsUpDown.Value;
            // Scrollbar visibility depends on row count, so the data type column width is
            // rechecked after every resize.
            updateDataTypeWidth();
        }

        //______________________GOOSE Cap Table Informtion__________________________
        //
        // Summary:
        //     Occurs when one or more rows have been added to the System.Windows.Forms.DataGridView
        //     control.
        //
        // Parameters:
        //   sender:
        //     The source of the event.
        //
        //   e:
        //     A System.Windows.Forms.DataGridViewRowsAddedEventArgs that contains the event
        //     data.
        private void PntsRowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Defaults are filled only for user-driven changes. Example: one row inserted at index
            // 3 gives e.RowIndex 3 and e.RowCount 1, so only row 3 gets the default DFR and SER
            // text, empty tag and description, and "Status value".
            if (IsChangeFromUser) // Fill out the default value when the row(points) will be added to Data Set.
            {
                for (int i = 0; i < e.RowCount; i++)
                {
                    PntsDgv[1, e.RowIndex + i].Value = DefaultTriggerType;
                    PntsDgv[2, e.RowIndex + i].Value = DefaultTriggerType;
                    PntsDgv[3, e.RowIndex + i].Value = "";
                    PntsDgv[4, e.RowIndex + i].Value = "";
                    PntsDgv[5, e.RowIndex + i].Value = "Status value";
                }
            }

            // Keeps the spinner equal to the real row count, which UpdateGooseCapPointNumber
            // relies on because it loops to NumPnts.
            NumPntsUpDown.Value = PntsDgv.RowCount;
        }

        //
        // Summary:
        //     Occurs when one or more rows have been removed from the System.Windows.Forms.DataGridView
        //     control.
        //
        // Parameters:
        //   sender:
        //     The source of the event.
        //
        //   e:
        //     A System.Windows.Forms.DataGridViewRowsRemovedEventArgs that contains the event
        //     data.
        private void PntsRowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // Removal shifts later rows up, so G-numbers are rebuilt straight away.
            NumPntsUpDown.Value = PntsDgv.Rows.Count;
            UpdateGooseCapPointNumber();
        }

        //______________________Additional Functions______________________________
        private string FillTagChar1(int i, string tag)
        {
            // Any input not exactly two characters is reset to "xx", so tag[1] below is always
            // readable.
            if (tag.Length != 2)
                tag = "xx";

            // Array.IndexOf gives -1 when the cell text is not in the list; the bounds check also
            // covers a tag array shorter than the text array. Column 1 must hold a value, because
            // ToString is called on it.
            int n = Array.IndexOf(PntEditFormGlobleVariable.DfrStartTypeStr, PntsDgv[1, i].Value.ToString());
            if (n >= 0 && n < PntEditFormGlobleVariable.DfrStartTypeTag.Length)
            {
                // Replaces only the first character. Example: cell text at index 2 of
                // DfrStartTypeStr gives DfrStartTypeTag[2] followed by the unchanged second
                // character.
                return PntEditFormGlobleVariable.DfrStartTypeTag[n].ToString() + tag[1].ToString();
            }
            else
            {
                return "x" + tag[1].ToString();
            }
        }

        private string FillTagChar2(int i, string tag)
        {
            if (tag.Length != 2)
                tag = "xx";

            // Same lookup as FillTagChar1, on the SER column (2) against SerRunTypeStr and
            // SerRunTypeTag, changing only the second character.
            int n = Array.IndexOf(PntEditFormGlobleVariable.SerRunTypeStr, PntsDgv[2, i].Value.ToString());
            if (n >= 0 && n < PntEditFormGlobleVariable.SerRunTypeTag.Length)
            {
                return tag[0].ToString() + PntEditFormGlobleVariable.SerRunTypeTag[n].ToString();
            }
            else
            {
                return tag[0].ToString() + "x";
            }
        }

        private void UpdateGooseTag(int i) // row number(i) is requiered to be checked before.
        {
            // Starts as "xx" so each helper can overwrite its own character; any unmatched side
            // stays "x".
            string tag = "xx";

            tag = FillTagChar1(i, tag);
            tag = FillTagChar2(i, tag);

            // Only when both columns are unmatched does the tag become empty, marking the row as
            // untagged; a DFR match with no SER match still keeps a non-empty tag ending in "x".
            if (tag == "xx")
                tag = "";

            PntsDgv[3, i].Value = tag; // Column called "Tag"
        }

        /// <summary>
        /// Walks rows 0 to NumPnts-1 and numbers tagged "Status value" rows consecutively from
        /// StartGoosePoint_i. Example: StartGoosePoint_i 5 with rows status-tagged, quality,
        /// status-untagged, status-tagged gives G5, "", "", G6 and NGooseCapPoint 2. Column 5 must
        /// be non-null in every row.
        /// </summary>
        public void UpdateGooseCapPointNumber()
        {
            NGooseCapPoint = 0;
            for (int i = 0; i < NumPnts; i++)
            {
                if (PntsDgv[5, i].Value.ToString() == "Status value")
                {
                    // The tag is rebuilt before the check below, so a changed DFR or SER cell is
                    // reflected in the numbering in the same pass.
                    UpdateGooseTag(i);

                    if (PntsDgv[3, i] != null && PntsDgv[3, i].Value.ToString() != "") // tags are not empty
                    {
                        // The G-number counts only tagged rows, so untagged and non-status rows
                        // leave no gaps.
                        PntsDgv[0, i].Value = string.Format("G{0}", StartGoosePoint_i + NGooseCapPoint);
                        NGooseCapPoint++;
                    }
                    else
                        PntsDgv[0, i].Value = "";

                    // Unlocks the DFR and SER cells again for a row switched back to "Status
                    // value" after being locked below.
                    PntsDgv[1, i].ReadOnly = false;
                    PntsDgv[2, i].ReadOnly = false;
                }
                else
                {
                    // Quality and timestamp rows take no tag or G-number; their DFR and SER cells
                    // are forced to "NA" and made read-only.
                    PntsDgv[0, i].Value = "";
                    PntsDgv[1, i].Value = "NA";
                    PntsDgv[2, i].Value = "NA";
                    PntsDgv[3, i].Value = "";
                    PntsDgv[1, i].ReadOnly = true;
                    PntsDgv[2, i].ReadOnly = true;
                }
            }
        }


        //
        // Summary:
        //     Duplicating Data Set settings and values to the current DeviceForm
        //
        // Parameters:
        //   source:
        //     The source user control which contants Data Set settings and values.
        public void DuplicateDevice(DeviceForm source)
        {
            CbRefStr.Text = source.CbRef;
            DatSetStr.Text = source.DatSet;
            GoIdStr.Text = source.GoId;
            // Set before copying cells: a changed spinner value resizes this grid through
            // NumPntsValChanged, so every target row exists before the cell loop runs.
            NumPntsUpDown.Value = source.NumPnts;

            // Copies cell values by row and column position, which assumes both grids share the
            // same column layout; no undo snapshot is recorded.
            for (int i = 0; i < source.Points.Count; i++)
            {
                for (int j = 0; j < source.Points[i].Cells.Count; j++)
                {
                    PntsDgv[j, i].Value = source.Points[i].Cells[j].Value;
                }
            }

            // Renumbers with this control's StartGoosePoint_i, so G-numbers can differ from the
            // source's.
            UpdateGooseCapPointNumber();
        }

        private void GoIdStr_TextChanged(object sender, EventArgs e)
        {
            // Relabels whichever device is currently selected in the parent, so it assumes this
            // control belongs to that device. Example: DeviceNumber "3" and GoId "ABC" give "3:
            // ABC". A SelectedIndex of -1 would make the indexer throw.
            ParentForm_PntEdit.comboBox_SelectDevice.Items[ParentForm_PntEdit.comboBox_SelectDevice.SelectedIndex] = DeviceNumber + ": " + GoIdStr.Text;
        }

        //_______________________________Mass Change__________________________________
        private void massChangeDfr(PntEditFormGlobleVariable.DfrStartType t)
        {
            // With no cached selection nothing is written, but renumbering and a snapshot still
            // follow.
            if (!(selectedRows_i == null || selectedRows_i.Length < 1))
            {
                for (var j = selectedRows_i.Length - 1; j >= 0; j--)
                {
                    // The enum value indexes DfrStartTypeStr directly, so enum order must match
                    // array order.
                    PntsDgv[1, selectedRows_i[j]].Value = PntEditFormGlobleVariable.DfrStartTypeStr[(int)t];
                }
            }

            UpdateGooseCapPointNumber();
            pushPntsDgv();
        }

        /// <summary>
        /// Same pattern as massChangeDfr, for the SER column (2) and SerRunTypeStr.
        /// </summary>
        private void massChangeSer(PntEditFormGlobleVariable.SerRunType t)
        {

            if (!(selectedRows_i == null || selectedRows_i.Length < 1))
            {
                for (var j = selectedRows_i.Length - 1; j >= 0; j--)
                {
                    PntsDgv[2, selectedRows_i[j]].Value = PntEditFormGlobleVariable.SerRunTypeStr[(int)t];
                }
            }

            UpdateGooseCapPointNumber();
            pushPntsDgv();
        }

        /// <summary>
        /// Column 4 does not affect tags, so no renumbering is needed before the snapshot.
        /// </summary>
        private void massChangeGooseDesc(string s)
        {
            if (!(selectedRows_i == null || selectedRows_i.Length < 1))
            {
                for (var j = selectedRows_i.Length - 1; j >= 0; j--)
                {
                    PntsDgv[4, selectedRows_i[j]].Value = s;
                }
            }

            pushPntsDgv();
        }

        /// <summary>
        /// Column 5 decides whether a row is tagged at all, so renumbering must follow before the
        /// snapshot.
        /// </summary>
        private void massChangeDataType(PntEditFormGlobleVariable.DataType t)
        {
            if (!(selectedRows_i == null || selectedRows_i.Length < 1))
            {
                for (var j = selectedRows_i.Length - 1; j >= 0; j--)
                {
                    PntsDgv[5, selectedRows_i[j]].Value = PntEditFormGlobleVariable.DataTypeStr[(int)t];
                }
            }

            UpdateGooseCapPointNumber();
            pushPntsDgv();
        }

        /// <summary>
        /// Records every cell as a string (null becomes "") in the next ring slot, overwriting the
        /// oldest state once the ring is full. Example: from position 0, the first push fills slot
        /// 1 with numberOfSaves 1, and the second fills slot 2, raises numberOfSaves to 2 and
        /// enables undo.
        /// </summary>
        public void pushPntsDgv()
        {
            if (!IsChangeFromUser || IsSelectionOnly)
                return;

            string[][] snapshot = new string[PntsDgv.Rows.Count][];
            for (int i = 0; i < PntsDgv.Rows.Count; i++)
            {
                snapshot[i] = new string[PntsDgv.Columns.Count];
                for (int j = 0; j < PntsDgv.Columns.Count; j++)
                {
                    if (PntsDgv[j, i].Value != null)
                        snapshot[i][j] = PntsDgv[j, i].Value.ToString();
                    else
                        snapshot[i][j] = "";
                }
            }

            currentPosition = (currentPosition + 1) % STACK_SIZE;
            UndoStack[currentPosition] = snapshot;

            // Capped at STACK_SIZE, so after eleven or more pushes undo reaches back at most 10
            // steps.
            numberOfSaves = Math.Min(numberOfSaves + 1, STACK_SIZE);

            if (numberOfSaves > 1)
                undoToolStripMenuItem.Enabled = true;

            // A new edit after undoing discards the redo path, since the slots ahead may now be
            // overwritten.
            maxRedo = 0;
            redoToolStripMenuItem.Enabled = false;
        }

        /// <summary>
        /// Rebuilds the grid from a snapshot. Each Rows.Add raises PntsRowsAdded, which may write
        /// defaults that the inner loop then overwrites, and keeps the spinner in step. No snapshot
        /// is pushed here, so restoring does not clear redo history.
        /// </summary>
        private void UpdateDataGridView(string[][] snapShot)
        {
            PntsDgv.Rows.Clear();
            for (int i = 0; i < snapShot.Length; i++)
            {
                PntsDgv.Rows.Add();
                for (int j = 0; j < snapShot[i].Length; j++)
                {
                    PntsDgv[j, i].Value = snapShot[i][j];
                }
            }

            UpdateGooseCapPointNumber();
        }

        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (numberOfSaves > 1)
            {
                // Adding STACK_SIZE keeps the operand non-negative, because C# % keeps the sign:
                // from position 0, (0 + 11 - 1) % 11 = 10, where 0 - 1 would give -1.
                currentPosition = (currentPosition + STACK_SIZE - 1) % STACK_SIZE; // "-1" makes a division problem, so it changed to "+ STACK_SIZE - 1"
                numberOfSaves--;
                maxRedo++;

                if (numberOfSaves <= 1)
                    undoToolStripMenuItem.Enabled = false;

                redoToolStripMenuItem.Enabled = true;

                // Restored cells receive strings, since snapshots store cell text only.
                var snapshot = UndoStack[currentPosition];
                UpdateDataGridView(snapshot);
            }
            else
                undoToolStripMenuItem.Enabled = false;
        }

        /// <summary>
        /// maxRedo counts only steps undone since the last push, so moving forward never passes the
        /// newest recorded state.
        /// </summary>
        private void redoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (maxRedo > 0)
            {
                currentPosition = (currentPosition + 1) % STACK_SIZE;
                numberOfSaves++;
                maxRedo--;

                if (maxRedo < 1)
                {
                    redoToolStripMenuItem.Enabled = false;
                }

                undoToolStripMenuItem.Enabled = true;

                var snapshot = UndoStack[currentPosition];
                UpdateDataGridView(snapshot);
            }
            else
                redoToolStripMenuItem.Enabled = false;
        }

        /// <summary>
        /// Inserts a blank row at the top selected index, pushing the selection down, then selects
        /// only the new row. ClearSelection raises SelectionChanged with no rows, which returns
        /// early; setting Selected raises it again to re-cache and sync the filter row. With no
        /// selection, a row is appended by raising the spinner. No snapshot is pushed.
        /// </summary>
        private void insertRowAboveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!(selectedRows_i == null || selectedRows_i.Length < 1))
            {
                // Insert an empty row above the selection.
                PntsDgv.Rows.Insert(selectedRows_i[0]);
                selectedRows_i = new int[] { selectedRows_i[0] };
                PntsDgv.ClearSelection();
                PntsDgv.Rows[selectedRows_i[0]].Selected = true;
            }
            else
                NumPntsUpDown.Value++;
        }

        /// <summary>
        /// Inserts after the last selected row. Example: selection 2 and 5 inserts at 6 and leaves
        /// row 6 as the only selection.
        /// </summary>
        private void insertRowBelowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!(selectedRows_i == null || selectedRows_i.Length < 1))
            {
                // Insert an empty row below the selection.
                PntsDgv.Rows.Insert(selectedRows_i[selectedRows_i.Length - 1] + 1);
                selectedRows_i = new int[] { selectedRows_i[selectedRows_i.Length - 1] + 1 };
                PntsDgv.ClearSelection();
                PntsDgv.Rows[selectedRows_i[0]].Selected = true;

            }
            else
            {
                NumPntsUpDown.Value++;
            }
        }

        /// <summary>
        /// Removes from the highest index down so earlier removals do not shift later targets.
        /// Example: selection 2 and 5 removes 5, then 2. Each removal raises PntsRowsRemoved, which
        /// renumbers.
        /// </summary>
        private void deleteRowsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!(selectedRows_i == null || selectedRows_i.Length < 1))
            {
                for (var j = selectedRows_i.Length - 1; j >= 0; j--)
                {
                    PntsDgv.Rows.Remove(PntsDgv.Rows[selectedRows_i[j]]);
                }
            }
        }

        private void showEntryNumberToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (PntsDgv.RowHeadersVisible)
            {
                PntsDgv.RowHeadersVisible = false;
                showEntryNumberToolStripMenuItem.Text = "Show Entry Number";
                // Widens or narrows the first filter-row column by the header width. The
                // filter-row columns (50, 80, 80, 40, fill, 120) mirror the grid columns, so this
                // keeps the combos aligned above their grid columns.
                tableLayoutPanel1.ColumnStyles[0].Width -= PntsDgv.RowHeadersWidth;
            }
            else
            {
                PntsDgv.RowHeadersVisible = true;
                showEntryNumberToolStripMenuItem.Text = "Hide Entry Number";
                tableLayoutPanel1.ColumnStyles[0].Width += PntsDgv.RowHeadersWidth;
            }
        }

        /// <summary>
        /// Each DFR, SER and data type menu handler below passes one fixed enum member to the
        /// matching mass change, which applies it to every cached selected row.
        /// </summary>
        private void dfr_NA_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFormGlobleVariable.DfrStartType.NA);
        }

        private void dfr_Abnormal_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFormGlobleVariable.DfrStartType.Abnormal);
        }

        private void dfr_Normal_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFormGlobleVariable.DfrStartType.Normal);
        }

        private void dfr_Both_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFormGlobleVariable.DfrStartType.Both);
        }

        private void dfr_Inhibited_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFormGlobleVariable.DfrStartType.Inhibited);
        }

        private void ser_NA_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeSer(PntEditFormGlobleVariable.SerRunType.NA);
        }

        private void ser_Run_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeSer(PntEditFormGlobleVariable.SerRunType.Run);
        }

        private void ser_Alarm_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeSer(PntEditFormGlobleVariable.SerRunType.Alarm);
        }

        private void ser_Perpetual_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeSer(PntEditFormGlobleVariable.SerRunType.Perpetual);
        }

        private void dataType_StatusValue_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDataType(PntEditFormGlobleVariable.DataType.stVal);
        }

        private void dataType_quality_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDataType(PntEditFormGlobleVariable.DataType.q);
        }

        private void dataType_timestamp_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDataType(PntEditFormGlobleVariable.DataType.t);
        }

        private void undoToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // SourceControl is the control whose right-click opened the menu. Grid cell editors
            // get this menu through PntsDgv_EditingControlShowing, and a text cell's editor
            // derives from TextBox, so these actions work there too. The spinner also uses this
            // menu, but it is not a TextBox, so nothing happens for it.
            if (sender is ToolStripMenuItem menuItem && menuItem.Owner is ContextMenuStrip owner)
            {
                Control sourceControl = owner.SourceControl;
                if (sourceControl is TextBox textBox)
                {
                    textBox.Undo();
                }
            }
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem && menuItem.Owner is ContextMenuStrip owner)
            {
                Control sourceControl = owner.SourceControl;
                if (sourceControl is TextBox textBox)
                {
                    // Focus first so the selection is visible and later keyboard input goes to
                    // this box.
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem && menuItem.Owner is ContextMenuStrip owner)
            {
                Control sourceControl = owner.SourceControl;
                if (sourceControl is TextBox textBox)
                {
                    textBox.Copy();
                }
            }
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem && menuItem.Owner is ContextMenuStrip owner)
            {
                Control sourceControl = owner.SourceControl;
                if (sourceControl is TextBox textBox)
                {
                    textBox.Cut();
                }
            }
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem && menuItem.Owner is ContextMenuStrip owner)
            {
                Control sourceControl = owner.SourceControl;
                if (sourceControl is TextBox textBox)
                {
                    textBox.Paste();
                }
            }
        }

        //_________________________DataGridView Event____________________________
        private void PntsDgv_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Left clicks keep normal grid behaviour; only other buttons open the edit menu.
            if (e.Button == MouseButtons.Left)
                return;

            // Row index -1 is the column header row, which has no row to act on.
            if (e.RowIndex < 0)
                return;

            bool rowSelect = false;
            DataGridViewSelectedRowCollection r = PntsDgv.SelectedRows;
            selectedRows_i = new int[r.Count];
            for (var i = 0; i < r.Count; i++)
            {
                selectedRows_i[i] = r[i].Index;
                if (selectedRows_i[i] == e.RowIndex)
                    rowSelect = true;
            }
            Array.Sort(selectedRows_i);

            // A right-click inside the current selection keeps all of it; one outside replaces it
            // with the clicked row. Example: with rows 2 to 4 selected, right-clicking row 3 acts
            // on 2, 3 and 4, while right-clicking row 7 acts on 7 alone.
            if (rowSelect == false)
            {
                PntsDgv.ClearSelection();
                PntsDgv.Rows[e.RowIndex].Selected = true;
                selectedRows_i = new int[] { e.RowIndex };
            }

            // Show takes coordinates relative to the grid, so the screen cursor position is
            // converted first.
            Point p = PntsDgv.PointToClient(Cursor.Position);
            contextMenuStrip_EditGoosePoints.Show(PntsDgv, p);
        }

        private void PntsDgv_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // A description edit cannot change tags, so it is only snapshotted; any other column
            // is renumbered first so the snapshot holds the updated tags and G-numbers.
            if (e.ColumnIndex == 4)
            {
                pushPntsDgv();
            }
            else
            {
                UpdateGooseCapPointNumber();
                pushPntsDgv();
            }
        }

        private void PntsDgv_SelectionChanged(object sender, EventArgs e)
        {
            var noselect = PntsDgv.SelectedRows; // noselect변수는 데이터화면에서 selection이 일어난 record index값들이 들어가게 됨
            // ClearSelection and similar calls raise this with nothing selected; returning keeps
            // the last cached selection.
            if (noselect.Count < 1)
                return;

            selectedRows_i = new int[noselect.Count];
            var i = 0;
            for (; i < noselect.Count; i++)
            {
                selectedRows_i[i] = noselect[i].Index;
            }

            Array.Sort(selectedRows_i);

            // After the loop i equals the count, so i-1 addresses the last element of the sorted
            // array, the highest selected row. Example: selection 7, 2, 4 sorts to 2, 4, 7 and
            // syncs the filter row to row 7.
            i--;
            i = selectedRows_i[i];

            // Setting the filter controls would otherwise fire their change handlers and
            // mass-apply these same values; finally restores the flag even if a null cell makes
            // ToString throw.
            IsSelectionOnly = true;
            try
            {
                comboBox_dfrStart.SelectedItem = PntsDgv[1, i].Value.ToString();
                comboBox_serRun.SelectedItem = PntsDgv[2, i].Value.ToString();
                comboBox_dataType.SelectedItem = PntsDgv[5, i].Value.ToString();
                textBox_gooseDescription.Text = PntsDgv[4, i].Value.ToString();
            }
            finally
            {
                IsSelectionOnly = false;
            }
        }

        private void PntsDgv_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            // Row numbers are drawn only while headers are shown through the menu toggle.
            if (!PntsDgv.RowHeadersVisible)
                return;

            var dgv = sender as DataGridView;

            // Displayed numbers are 1-based, so row index 0 shows "1".
            string rowIdx = (e.RowIndex + 1).ToString();

            var centerFormat = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };

            Rectangle headerBounds = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, dgv.RowHeadersWidth, e.RowBounds.Height);
            e.Graphics.DrawString(rowIdx, this.Font, SystemBrushes.ControlText, headerBounds, centerFormat);
        }

        private void PntsDgv_SizeChanged(object sender, EventArgs e)
        {
            updateDataTypeWidth();
        }

        /// <summary>
        /// The data type column is 120 wide, matching the designer and filter-row widths; it
        /// shrinks by 17 pixels while the vertical scrollbar is shown. First() throws if the grid
        /// has no VScrollBar child.
        /// </summary>
        private void updateDataTypeWidth()
        {
            // find the vertical scrollbar in the DataGridView
            VScrollBar vScrollBar = PntsDgv.Controls.OfType<VScrollBar>().First();

            // check if the vertical scrollbar is visible
            if (vScrollBar.Visible)
            {
                PntsDgv.Columns[5].Width = 103; // Column called "Data Attr. Type"            
            }
            else
            {
                PntsDgv.Columns[5].Width = 120; // Column called "Data Attr. Type"   
            }
        }

        private void PntsDgv_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Gives a cell being edited the text menu (undo, select all, cut, copy, paste) instead
            // of the grid's edit menu.
            e.Control.ContextMenuStrip = contextMenuStrip_DeviceForm;
        }

        //_______________________________combo box Event______________________________________
        private void comboBox_dfrStart_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns when code is syncing this combo; otherwise the selected index is cast
            // straight to the enum, so combo item order must match enum order.
            if (IsSelectionOnly) return;

            massChangeDfr((PntEditFormGlobleVariable.DfrStartType)comboBox_dfrStart.SelectedIndex);
        }
        private void comboBox_serRun_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same guard and cast as the DFR combo, for SerRunType.
            if (IsSelectionOnly) return;

            massChangeSer((PntEditFormGlobleVariable.SerRunType)comboBox_serRun.SelectedIndex);

        }

        private void textBox_gooseDescription_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke rewrites the description of every selected row and pushes its own
            // snapshot, so each character typed is a separate undo step.
            if (IsSelectionOnly) return;

            massChangeGooseDesc(textBox_gooseDescription.Text);
        }

        private void comboBox_dataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same guard and cast as the DFR combo, for DataType; changing it renumbers because
            // column 5 decides tagging.
            if (IsSelectionOnly) return;

            massChangeDataType((PntEditFormGlobleVariable.DataType)comboBox_dataType.SelectedIndex);
        }

        /// <summary>
        ///  Cleanup any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns both context menus, which were created with it, so disposing it
            // releases them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.CbRefStr = new System.Windows.Forms.TextBox();
            this.contextMenuStrip_DeviceForm = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.undoToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DatSetStr = new System.Windows.Forms.TextBox();
            this.GoIdStr = new System.Windows.Forms.TextBox();
            this.CbRefLabel = new System.Windows.Forms.Label();
            this.DatSetLabel = new System.Windows.Forms.Label();
            this.GooseIdLabel = new System.Windows.Forms.Label();
            this.NumEntriesLabel = new System.Windows.Forms.Label();
            this.NumPntsUpDown = new System.Windows.Forms.NumericUpDown();
            this.PntsDgv = new System.Windows.Forms.DataGridView();
            this.textBox_goosei = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.comboBox_DFR_Start = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.comboBox_SER_Run = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.textBox_Tag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PntDescString = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DatAttrType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.contextMenuStrip_EditGoosePoints = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dFRStartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.abnormalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.normalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bothToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inhibitedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sERRunToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nAToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.runToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alarmToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.perpetualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataAttrTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.qualityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timestampToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.redoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.showEntryNumberToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertRowAboveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertRowBelowToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteRowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.comboBox_serRun = new System.Windows.Forms.ComboBox();
            this.textBox_gooseDescription = new System.Windows.Forms.TextBox();
            this.comboBox_dataType = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.comboBox_dfrStart = new System.Windows.Forms.ComboBox();
            this.contextMenuStrip_DeviceForm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NumPntsUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PntsDgv)).BeginInit();
            this.contextMenuStrip_EditGoosePoints.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // CbRefStr
            // 
            this.CbRefStr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.CbRefStr.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.CbRefStr.Location = new System.Drawing.Point(135, 3);
            this.CbRefStr.Name = "CbRefStr";
            this.CbRefStr.Size = new System.Drawing.Size(259, 20);
            this.CbRefStr.TabIndex = 0;
            // 
            // contextMenuStrip_DeviceForm
            // 
            this.contextMenuStrip_DeviceForm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoToolStripMenuItem1,
            this.selectAllToolStripMenuItem,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem});
            this.contextMenuStrip_DeviceForm.Name = "contextMenuStrip_MainForm";
            this.contextMenuStrip_DeviceForm.Size = new System.Drawing.Size(123, 114);
            // 
            // undoToolStripMenuItem1
            // 
            this.undoToolStripMenuItem1.Name = "undoToolStripMenuItem1";
            this.undoToolStripMenuItem1.Size = new System.Drawing.Size(122, 22);
            this.undoToolStripMenuItem1.Text = "Undo";
            this.undoToolStripMenuItem1.Click += new System.EventHandler(this.undoToolStripMenuItem1_Click);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(122, 22);
            this.selectAllToolStripMenuItem.Text = "Select All";
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.Size = new System.Drawing.Size(122, 22);
            this.cutToolStripMenuItem.Text = "Cut";
            this.cutToolStripMenuItem.Click += new System.EventHandler(this.cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(122, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(122, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // DatSetStr
            // 
            this.DatSetStr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DatSetStr.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.DatSetStr.Location = new System.Drawing.Point(135, 29);
            this.DatSetStr.Name = "DatSetStr";
            this.DatSetStr.Size = new System.Drawing.Size(259, 20);
            this.DatSetStr.TabIndex = 1;
            // 
            // GoIdStr
            // 
            this.GoIdStr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.GoIdStr.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.GoIdStr.Location = new System.Drawing.Point(468, 3);
            this.GoIdStr.Name = "GoIdStr";
            this.GoIdStr.Size = new System.Drawing.Size(229, 20);
            this.GoIdStr.TabIndex = 2;
            this.GoIdStr.TextChanged += new System.EventHandler(this.GoIdStr_TextChanged);
            // 
            // CbRefLabel
            // 
            this.CbRefLabel.AutoSize = true;
            this.CbRefLabel.Location = new System.Drawing.Point(3, 6);
            this.CbRefLabel.Name = "CbRefLabel";
            this.CbRefLabel.Size = new System.Drawing.Size(126, 13);
            this.CbRefLabel.TabIndex = 3;
            this.CbRefLabel.Text = "Control Block Reference:";
            // 
            // DatSetLabel
            // 
            this.DatSetLabel.AutoSize = true;
            this.DatSetLabel.Location = new System.Drawing.Point(24, 32);
            this.DatSetLabel.Name = "DatSetLabel";
            this.DatSetLabel.Size = new System.Drawing.Size(105, 13);
            this.DatSetLabel.TabIndex = 4;
            this.DatSetLabel.Text = "Data Set Reference:";
            // 
            // GooseIdLabel
            // 
            this.GooseIdLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.GooseIdLabel.AutoSize = true;
            this.GooseIdLabel.Location = new System.Drawing.Point(400, 6);
            this.GooseIdLabel.Name = "GooseIdLabel";
            this.GooseIdLabel.Size = new System.Drawing.Size(62, 13);
            this.GooseIdLabel.TabIndex = 5;
            this.GooseIdLabel.Text = "GOOSE ID:";
            // 
            // NumEntriesLabel
            // 
            this.NumEntriesLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.NumEntriesLabel.AutoSize = true;
            this.NumEntriesLabel.Location = new System.Drawing.Point(400, 32);
            this.NumEntriesLabel.Name = "NumEntriesLabel";
            this.NumEntriesLabel.Size = new System.Drawing.Size(139, 13);
            this.NumEntriesLabel.TabIndex = 8;
            this.NumEntriesLabel.Text = "Number of Data Set Entries:";
            // 
            // NumPntsUpDown
            // 
            this.NumPntsUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.NumPntsUpDown.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.NumPntsUpDown.Location = new System.Drawing.Point(545, 29);
            this.NumPntsUpDown.Name = "NumPntsUpDown";
            this.NumPntsUpDown.Size = new System.Drawing.Size(152, 20);
            this.NumPntsUpDown.TabIndex = 9;
            this.NumPntsUpDown.ValueChanged += new System.EventHandler(this.NumPntsValChanged);
            // 
            // PntsDgv
            // 
            this.PntsDgv.AllowUserToAddRows = false;
            this.PntsDgv.AllowUserToResizeRows = false;
            this.PntsDgv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PntsDgv.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.PntsDgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.PntsDgv.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.textBox_goosei,
            this.comboBox_DFR_Start,
            this.comboBox_SER_Run,
            this.textBox_Tag,
            this.PntDescString,
            this.DatAttrType});
            this.PntsDgv.Location = new System.Drawing.Point(6, 82);
            this.PntsDgv.Name = "PntsDgv";
            this.PntsDgv.RowHeadersVisible = false;
            this.PntsDgv.RowHeadersWidth = 40;
            this.PntsDgv.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.PntsDgv.Size = new System.Drawing.Size(691, 215);
            this.PntsDgv.TabIndex = 6;
            this.PntsDgv.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.PntsDgv_CellEndEdit);
            this.PntsDgv.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.PntsDgv_CellMouseClick);
            this.PntsDgv.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.PntsDgv_EditingControlShowing);
            this.PntsDgv.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.PntsDgv_RowPostPaint);
            this.PntsDgv.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.PntsRowsAdded);
            this.PntsDgv.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.PntsRowsRemoved);
            this.PntsDgv.SelectionChanged += new System.EventHandler(this.PntsDgv_SelectionChanged);
            this.PntsDgv.SizeChanged += new System.EventHandler(this.PntsDgv_SizeChanged);
            // 
            // textBox_goosei
            // 
            this.textBox_goosei.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.textBox_goosei.HeaderText = "G#";
            this.textBox_goosei.MaxInputLength = 10;
            this.textBox_goosei.Name = "textBox_goosei";
            this.textBox_goosei.ReadOnly = true;
            this.textBox_goosei.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.textBox_goosei.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.textBox_goosei.Width = 50;
            // 
            // comboBox_DFR_Start
            // 
            this.comboBox_DFR_Start.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.comboBox_DFR_Start.DefaultCellStyle = dataGridViewCellStyle1;
            this.comboBox_DFR_Start.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.comboBox_DFR_Start.HeaderText = "DFR Start";
            this.comboBox_DFR_Start.Name = "comboBox_DFR_Start";
            this.comboBox_DFR_Start.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.comboBox_DFR_Start.Width = 80;
            // 
            // comboBox_SER_Run
            // 
            this.comboBox_SER_Run.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.comboBox_SER_Run.DefaultCellStyle = dataGridViewCellStyle2;
            this.comboBox_SER_Run.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.comboBox_SER_Run.HeaderText = "SER Run";
            this.comboBox_SER_Run.Name = "comboBox_SER_Run";
            this.comboBox_SER_Run.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.comboBox_SER_Run.Width = 80;
            // 
            // textBox_Tag
            // 
            this.textBox_Tag.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.textBox_Tag.HeaderText = "Tag";
            this.textBox_Tag.MaxInputLength = 10;
            this.textBox_Tag.Name = "textBox_Tag";
            this.textBox_Tag.ReadOnly = true;
            this.textBox_Tag.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.textBox_Tag.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.textBox_Tag.Width = 40;
            // 
            // PntDescString
            // 
            this.PntDescString.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.PntDescString.HeaderText = "GOOSE Entry Description";
            this.PntDescString.Name = "PntDescString";
            this.PntDescString.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.PntDescString.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // DatAttrType
            // 
            this.DatAttrType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.DatAttrType.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.DatAttrType.HeaderText = "Data Attr. Type";
            this.DatAttrType.Items.AddRange(new object[] {
            "Status value",
            "Quality",
            "Timestamp"});
            this.DatAttrType.Name = "DatAttrType";
            this.DatAttrType.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.DatAttrType.Width = 120;
            // 
            // contextMenuStrip_EditGoosePoints
            // 
            this.contextMenuStrip_EditGoosePoints.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dFRStartToolStripMenuItem,
            this.sERRunToolStripMenuItem,
            this.dataAttrTypeToolStripMenuItem,
            this.undoToolStripMenuItem,
            this.redoToolStripMenuItem,
            this.toolStripSeparator1,
            this.showEntryNumberToolStripMenuItem,
            this.editRowToolStripMenuItem});
            this.contextMenuStrip_EditGoosePoints.Name = "contextMenuStrip_EditGoosePoints";
            this.contextMenuStrip_EditGoosePoints.Size = new System.Drawing.Size(181, 164);
            // 
            // dFRStartToolStripMenuItem
            // 
            this.dFRStartToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nAToolStripMenuItem,
            this.abnormalToolStripMenuItem,
            this.normalToolStripMenuItem,
            this.bothToolStripMenuItem,
            this.inhibitedToolStripMenuItem});
            this.dFRStartToolStripMenuItem.Name = "dFRStartToolStripMenuItem";
            this.dFRStartToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.dFRStartToolStripMenuItem.Text = "DFR Start";
            // 
            // nAToolStripMenuItem
            // 
            this.nAToolStripMenuItem.Name = "nAToolStripMenuItem";
            this.nAToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.nAToolStripMenuItem.Text = "NA";
            this.nAToolStripMenuItem.Click += new System.EventHandler(this.dfr_NA_ToolStripMenuItem_Click);
            // 
            // abnormalToolStripMenuItem
            // 
            this.abnormalToolStripMenuItem.Name = "abnormalToolStripMenuItem";
            this.abnormalToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.abnormalToolStripMenuItem.Text = "abnormal";
            this.abnormalToolStripMenuItem.Click += new System.EventHandler(this.dfr_Abnormal_ToolStripMenuItem_Click);
            // 
            // normalToolStripMenuItem
            // 
            this.normalToolStripMenuItem.Name = "normalToolStripMenuItem";
            this.normalToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.normalToolStripMenuItem.Text = "normal";
            this.normalToolStripMenuItem.Click += new System.EventHandler(this.dfr_Normal_ToolStripMenuItem_Click);
            // 
            // bothToolStripMenuItem
            // 
            this.bothToolStripMenuItem.Name = "bothToolStripMenuItem";
            this.bothToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.bothToolStripMenuItem.Text = "both";
            this.bothToolStripMenuItem.Click += new System.EventHandler(this.dfr_Both_ToolStripMenuItem_Click);
            // 
            // inhibitedToolStripMenuItem
            // 
            this.inhibitedToolStripMenuItem.Name = "inhibitedToolStripMenuItem";
            this.inhibitedToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.inhibitedToolStripMenuItem.Text = "inhibited";
            this.inhibitedToolStripMenuItem.Click += new System.EventHandler(this.dfr_Inhibited_ToolStripMenuItem_Click);
            // 
            // sERRunToolStripMenuItem
            // 
            this.sERRunToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nAToolStripMenuItem2,
            this.runToolStripMenuItem,
            this.alarmToolStripMenuItem,
            this.perpetualToolStripMenuItem});
            this.sERRunToolStripMenuItem.Name = "sERRunToolStripMenuItem";
            this.sERRunToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.sERRunToolStripMenuItem.Text = "SER Run";
            // 
            // nAToolStripMenuItem2
            // 
            this.nAToolStripMenuItem2.Name = "nAToolStripMenuItem2";
            this.nAToolStripMenuItem2.Size = new System.Drawing.Size(124, 22);
            this.nAToolStripMenuItem2.Text = "NA";
            this.nAToolStripMenuItem2.Click += new System.EventHandler(this.ser_NA_ToolStripMenuItem_Click);
            // 
            // runToolStripMenuItem
            // 
            this.runToolStripMenuItem.Name = "runToolStripMenuItem";
            this.runToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.runToolStripMenuItem.Text = "Run";
            this.runToolStripMenuItem.Click += new System.EventHandler(this.ser_Run_ToolStripMenuItem_Click);
            // 
            // alarmToolStripMenuItem
            // 
            this.alarmToolStripMenuItem.Name = "alarmToolStripMenuItem";
            this.alarmToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.alarmToolStripMenuItem.Text = "Alarm";
            this.alarmToolStripMenuItem.Click += new System.EventHandler(this.ser_Alarm_ToolStripMenuItem_Click);
            // 
            // perpetualToolStripMenuItem
            // 
            this.perpetualToolStripMenuItem.Name = "perpetualToolStripMenuItem";
            this.perpetualToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.perpetualToolStripMenuItem.Text = "Perpetual";
            this.perpetualToolStripMenuItem.Click += new System.EventHandler(this.ser_Perpetual_ToolStripMenuItem_Click);
            // 
            // dataAttrTypeToolStripMenuItem
            // 
            this.dataAttrTypeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusValueToolStripMenuItem,
            this.qualityToolStripMenuItem,
            this.timestampToolStripMenuItem});
            this.dataAttrTypeToolStripMenuItem.Name = "dataAttrTypeToolStripMenuItem";
            this.dataAttrTypeToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.dataAttrTypeToolStripMenuItem.Text = "Data Attr. Type";
            // 
            // statusValueToolStripMenuItem
            // 
            this.statusValueToolStripMenuItem.Name = "statusValueToolStripMenuItem";
            this.statusValueToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.statusValueToolStripMenuItem.Text = "Status value";
            this.statusValueToolStripMenuItem.Click += new System.EventHandler(this.dataType_StatusValue_ToolStripMenuItem_Click);
            // 
            // qualityToolStripMenuItem
            // 
            this.qualityToolStripMenuItem.Name = "qualityToolStripMenuItem";
            this.qualityToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.qualityToolStripMenuItem.Text = "Quality";
            this.qualityToolStripMenuItem.Click += new System.EventHandler(this.dataType_quality_ToolStripMenuItem_Click);
            // 
            // timestampToolStripMenuItem
            // 
            this.timestampToolStripMenuItem.Name = "timestampToolStripMenuItem";
            this.timestampToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.timestampToolStripMenuItem.Text = "Timestamp";
            this.timestampToolStripMenuItem.Click += new System.EventHandler(this.dataType_timestamp_ToolStripMenuItem_Click);
            // 
            // undoToolStripMenuItem
            // 
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.undoToolStripMenuItem.Text = "Undo";
            this.undoToolStripMenuItem.Click += new System.EventHandler(this.undoToolStripMenuItem_Click);
            // 
            // redoToolStripMenuItem
            // 
            this.redoToolStripMenuItem.Name = "redoToolStripMenuItem";
            this.redoToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.redoToolStripMenuItem.Text = "Redo";
            this.redoToolStripMenuItem.Click += new System.EventHandler(this.redoToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(177, 6);
            // 
            // showEntryNumberToolStripMenuItem
            // 
            this.showEntryNumberToolStripMenuItem.Name = "showEntryNumberToolStripMenuItem";
            this.showEntryNumberToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.showEntryNumberToolStripMenuItem.Text = "Show Entry Number";
            this.showEntryNumberToolStripMenuItem.Click += new System.EventHandler(this.showEntryNumberToolStripMenuItem_Click);
            // 
            // editRowToolStripMenuItem
            // 
            this.editRowToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.insertRowAboveToolStripMenuItem,
            this.insertRowBelowToolStripMenuItem1,
            this.deleteRowsToolStripMenuItem});
            this.editRowToolStripMenuItem.Name = "editRowToolStripMenuItem";
            this.editRowToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.editRowToolStripMenuItem.Text = "Edit Row(s)";
            // 
            // insertRowAboveToolStripMenuItem
            // 
            this.insertRowAboveToolStripMenuItem.Name = "insertRowAboveToolStripMenuItem";
            this.insertRowAboveToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.insertRowAboveToolStripMenuItem.Text = "Insert Row Above";
            this.insertRowAboveToolStripMenuItem.Click += new System.EventHandler(this.insertRowAboveToolStripMenuItem_Click);
            // 
            // insertRowBelowToolStripMenuItem1
            // 
            this.insertRowBelowToolStripMenuItem1.Name = "insertRowBelowToolStripMenuItem1";
            this.insertRowBelowToolStripMenuItem1.Size = new System.Drawing.Size(166, 22);
            this.insertRowBelowToolStripMenuItem1.Text = "Insert Row Below";
            this.insertRowBelowToolStripMenuItem1.Click += new System.EventHandler(this.insertRowBelowToolStripMenuItem_Click);
            // 
            // deleteRowsToolStripMenuItem
            // 
            this.deleteRowsToolStripMenuItem.Name = "deleteRowsToolStripMenuItem";
            this.deleteRowsToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.deleteRowsToolStripMenuItem.Text = "Delete Row(s)";
            this.deleteRowsToolStripMenuItem.Click += new System.EventHandler(this.deleteRowsToolStripMenuItem_Click);
            // 
            // comboBox_serRun
            // 
            this.comboBox_serRun.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBox_serRun.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_serRun.FormattingEnabled = true;
            this.comboBox_serRun.Location = new System.Drawing.Point(130, 0);
            this.comboBox_serRun.Margin = new System.Windows.Forms.Padding(0);
            this.comboBox_serRun.Name = "comboBox_serRun";
            this.comboBox_serRun.Size = new System.Drawing.Size(80, 21);
            this.comboBox_serRun.TabIndex = 12;
            this.comboBox_serRun.SelectedIndexChanged += new System.EventHandler(this.comboBox_serRun_SelectedIndexChanged);
            // 
            // textBox_gooseDescription
            // 
            this.textBox_gooseDescription.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.textBox_gooseDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_gooseDescription.Location = new System.Drawing.Point(250, 0);
            this.textBox_gooseDescription.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_gooseDescription.Name = "textBox_gooseDescription";
            this.textBox_gooseDescription.Size = new System.Drawing.Size(321, 20);
            this.textBox_gooseDescription.TabIndex = 13;
            this.textBox_gooseDescription.TextChanged += new System.EventHandler(this.textBox_gooseDescription_TextChanged);
            // 
            // comboBox_dataType
            // 
            this.comboBox_dataType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBox_dataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_dataType.FormattingEnabled = true;
            this.comboBox_dataType.Location = new System.Drawing.Point(571, 0);
            this.comboBox_dataType.Margin = new System.Windows.Forms.Padding(0);
            this.comboBox_dataType.Name = "comboBox_dataType";
            this.comboBox_dataType.Size = new System.Drawing.Size(120, 21);
            this.comboBox_dataType.TabIndex = 14;
            this.comboBox_dataType.SelectedIndexChanged += new System.EventHandler(this.comboBox_dataType_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 6;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.comboBox_dfrStart, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_dataType, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_serRun, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBox_gooseDescription, 4, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 55);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(691, 21);
            this.tableLayoutPanel1.TabIndex = 15;
            // 
            // comboBox_dfrStart
            // 
            this.comboBox_dfrStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBox_dfrStart.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_dfrStart.FormattingEnabled = true;
            this.comboBox_dfrStart.Location = new System.Drawing.Point(50, 0);
            this.comboBox_dfrStart.Margin = new System.Windows.Forms.Padding(0);
            this.comboBox_dfrStart.Name = "comboBox_dfrStart";
            this.comboBox_dfrStart.Size = new System.Drawing.Size(80, 21);
            this.comboBox_dfrStart.TabIndex = 10;
            this.comboBox_dfrStart.SelectedIndexChanged += new System.EventHandler(this.comboBox_dfrStart_SelectedIndexChanged);
            // 
            // DeviceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.NumPntsUpDown);
            this.Controls.Add(this.NumEntriesLabel);
            this.Controls.Add(this.PntsDgv);
            this.Controls.Add(this.GooseIdLabel);
            this.Controls.Add(this.DatSetLabel);
            this.Controls.Add(this.CbRefLabel);
            this.Controls.Add(this.GoIdStr);
            this.Controls.Add(this.DatSetStr);
            this.Controls.Add(this.CbRefStr);
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.Name = "DeviceForm";
            this.Size = new System.Drawing.Size(700, 300);
            this.Load += new System.EventHandler(this.DeviceFormLoad);
            this.contextMenuStrip_DeviceForm.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.NumPntsUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PntsDgv)).EndInit();
            this.contextMenuStrip_EditGoosePoints.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Container that owns both context menus; disposed in Dispose.
        /// </summary>
        private IContainer components = null;
        private TextBox CbRefStr;
        private TextBox DatSetStr;
        private TextBox GoIdStr;
        private Label CbRefLabel;
        private Label DatSetLabel;
        private Label GooseIdLabel;
        private Label NumEntriesLabel;
        private NumericUpDown NumPntsUpDown;
        /// <summary>
        /// Code addresses columns by position: 0 G#, 1 DFR Start, 2 SER Run, 3 Tag, 4 description,
        /// 5 data attr type; reordering the columns breaks every indexed access above.
        /// </summary>
        private DataGridView PntsDgv;
        /// <summary>
        /// Edit menu for grid rows; shown by PntsDgv_CellMouseClick, and its items act on
        /// selectedRows_i.
        /// </summary>
        private ContextMenuStrip contextMenuStrip_EditGoosePoints;
        private ToolStripMenuItem showEntryNumberToolStripMenuItem;
        private ToolStripMenuItem editRowToolStripMenuItem;
        private ToolStripMenuItem insertRowAboveToolStripMenuItem;
        private ToolStripMenuItem insertRowBelowToolStripMenuItem1;
        private ToolStripMenuItem deleteRowsToolStripMenuItem;
        private ToolStripMenuItem dFRStartToolStripMenuItem;
        private ToolStripMenuItem abnormalToolStripMenuItem;
        private ToolStripMenuItem normalToolStripMenuItem;
        private ToolStripMenuItem sERRunToolStripMenuItem;
        private ToolStripMenuItem bothToolStripMenuItem;
        private ToolStripMenuItem inhibitedToolStripMenuItem;
        private ToolStripMenuItem runToolStripMenuItem;
        private ToolStripMenuItem alarmToolStripMenuItem;
        private ToolStripMenuItem perpetualToolStripMenuItem;
        private ToolStripMenuItem nAToolStripMenuItem;
        private ToolStripMenuItem nAToolStripMenuItem2;
        private ComboBox comboBox_serRun;
        private TextBox textBox_gooseDescription;
        private ComboBox comboBox_dataType;
        private ToolStripMenuItem dataAttrTypeToolStripMenuItem;
        private ToolStripMenuItem statusValueToolStripMenuItem;
        private ToolStripMenuItem qualityToolStripMenuItem;
        private ToolStripMenuItem timestampToolStripMenuItem;
        /// <summary>
        /// Filter row above the grid, whose column widths follow the grid's columns; the row-header
        /// toggle resizes its first column.
        /// </summary>
        private TableLayoutPanel tableLayoutPanel1;
        private ToolStripMenuItem undoToolStripMenuItem;
        private ToolStripMenuItem redoToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Text-editing menu shared by the header boxes, the spinner, the description box and grid
        /// cell editors.
        /// </summary>
        private ContextMenuStrip contextMenuStrip_DeviceForm;
        private ToolStripMenuItem selectAllToolStripMenuItem;
        private ToolStripMenuItem cutToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem undoToolStripMenuItem1;
        private ComboBox comboBox_dfrStart;
        private DataGridViewTextBoxColumn textBox_goosei;
        private DataGridViewComboBoxColumn comboBox_DFR_Start;
        private DataGridViewComboBoxColumn comboBox_SER_Run;
        private DataGridViewTextBoxColumn textBox_Tag;
        private DataGridViewTextBoxColumn PntDescString;
        private DataGridViewComboBoxColumn DatAttrType;
        #endregion
    }
}
