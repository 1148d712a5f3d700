/*
 * Edits one device's GOOSE settings: header text fields bound through properties, plus a grid of
 * data-set entries with normal state, DFR start, SER run, tag, description and data attribute
 * type. Changes reach the grid by direct cell edits, by the right-click menu, or by the row of
 * filter controls above the grid. Each of these writes into the rows listed in selectedRows_i,
 * then calls UpdateGooseCapPointNumber to rebuild tags, G numbers and read-only states, then calls
 * pushPntsDgv to save a string snapshot on a circular undo stack. The IsChangeFromUser and
 * IsSelectionOnly flags are shared by all handlers and decide when a write is only for display and
 * when it is recorded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GooseCap;
using GooseCap.Properties;

namespace GooseCap
{
    public partial class DeviceForm : UserControl
    {
        /// <summary>
        /// Owner form whose device selector entry is renamed in DeviceNameStr_TextChanged.
        /// </summary>
        private readonly PntEditForm ParentForm_PntEdit;
        /// <summary>
        /// Grid indexes of the selected rows, sorted ascending, rebuilt by PntsDgv_SelectionChanged
        /// and PntsDgv_CellMouseClick; the mass-change and insert/delete handlers read it, and it
        /// stays null until the first selection.
        /// </summary>
        private int[] selectedRows_i;
        private const int STACK_SIZE = 11;                  //undo/redo depth; circular stack entries limit: 10 + current entry
        /// <summary>
        /// Each slot holds one snapshot as rows by columns of cell strings, and the slots are used
        /// in a ring indexed by currentPosition.
        /// </summary>
        private string[][][] UndoStack = new string[STACK_SIZE][][]; //pos - current stack position; number - current deepth; max - max allowable depth   
        /// <summary>
        /// Slot of the snapshot now shown. It starts at 0, so the first push writes slot 1; after
        /// 12 pushes it is 12 % 11 = 1 again and the oldest snapshot has been overwritten.
        /// </summary>
        private int currentPosition = 0;
        /// <summary>
        /// Count of snapshots that undo can still reach, including the current one, capped at
        /// STACK_SIZE; undo needs at least 2, so at most 10 steps back are possible.
        /// </summary>
        private int numberOfSaves = 0;
        /// <summary>
        /// Number of snapshots ahead of currentPosition that redo can restore; each undo adds one
        /// and every push resets it to 0.
        /// </summary>
        private int maxRedo = 0;
        public bool IsChangeFromUser;   // to perform pushPntsDgv when change by user
        public bool IsSelectionOnly;        // to do Selection only, not change text

        /// <summary>
        /// Prefix of the parent's selector text, which is built as number, ": " and device name.
        /// </summary>
        public string DeviceNumber { get; set; } = "";
        /// <summary>
        /// First G number given out; with 5 here and three tagged status-value rows, those rows
        /// show G5, G6 and G7.
        /// </summary>
        public int StartGoosePoint_i { get; set; } = 1;
        public int NGooseCapPoint { get; private set; } = 0;        // for each device, set in UpdateGooseCapPointNumber

        #region Constructor / Destructor

        /// <summary>
        /// Column item lists are filled here so that cell values set later match combo items. The
        /// filter combos are filled only on Load. Undo and redo start disabled because no snapshot
        /// exists yet.
        /// </summary>
        public DeviceForm(PntEditForm parentForm)
        {
            InitializeComponent();
            
            ParentForm_PntEdit = parentForm;      

            SetDataGridViewComboBoxList();

            IsChangeFromUser = true;
            IsSelectionOnly = false;

            undoToolStripMenuItem.Enabled = false;
            redoToolStripMenuItem.Enabled = false;
        }

        #endregion Constructor / Destructor

        #region Properties

        public string CbRef
        {
            get { return CbRefStr.Text; }
            set { CbRefStr.Text = value; }
        }

        public string DeviceName
        {
            get { return DeviceNameStr.Text; }
            set { DeviceNameStr.Text = value; }
        }

        #endregion Properties

        #region Public Methods

        public void SetNGooseCapPoint(int n)
        {
            //for use in UpdateGooseCapPointNumber
            NGooseCapPoint = n;
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Fills the grid's combo columns from the shared string tables; the Data Attr. Type column
        /// already has its three items from the designer.
        /// </summary>
        private void SetDataGridViewComboBoxList()
        {
            for (int i = 0; i < PntEditFmGlobleVar.NormalStateTypeStr.Length; i++)
                this.comboBox_Normal_State.Items.Add(PntEditFmGlobleVar.NormalStateTypeStr[i]);
            for (int i = 0; i < PntEditFmGlobleVar.DfrStartTypeStr.Length; i++)
                this.comboBox_DFR_Start.Items.Add(PntEditFmGlobleVar.DfrStartTypeStr[i]);
            for (int i = 0; i < PntEditFmGlobleVar.SerRunTypeStr.Length; i++)
                this.comboBox_SER_Run.Items.Add(PntEditFmGlobleVar.SerRunTypeStr[i]);
        }
        /// <summary>
        /// Fills the four filter combos from the same tables the enums index into, so a
        /// SelectedIndex cast to an enum names the matching string.
        /// </summary>
        private void SetComboBoxList()
        {
            for (int i = 0; i < PntEditFmGlobleVar.NormalStateTypeStr.Length; i++)
                this.comboBox_normalState.Items.Add(PntEditFmGlobleVar.NormalStateTypeStr[i]);
            for (int i = 0; i < PntEditFmGlobleVar.DfrStartTypeStr.Length; i++)
                this.comboBox_dfrStart.Items.Add(PntEditFmGlobleVar.DfrStartTypeStr[i]);
            for (int i = 0; i < PntEditFmGlobleVar.SerRunTypeStr.Length; i++)
                this.comboBox_serRun.Items.Add(PntEditFmGlobleVar.SerRunTypeStr[i]);
            for (int i = 0; i < PntEditFmGlobleVar.DataTypeStr.Length; i++)
                this.comboBox_dataType.Items.Add(PntEditFmGlobleVar.DataTypeStr[i]);

            // The flag makes the four SelectedIndexChanged handlers return early, so these initial
            // selections do not rewrite any rows.
            IsSelectionOnly = true;
            this.comboBox_normalState.SelectedIndex = 1;
            this.comboBox_dfrStart.SelectedIndex = 0;
            this.comboBox_serRun.SelectedIndex = 0;
            this.comboBox_dataType.SelectedIndex = 0;
            IsSelectionOnly = false;
        }
        #endregion Private Methods

        public string DatSet
        {
            get { return DatSetStr.Text; }
            set { DatSetStr.Text = value; }
        }

        public string GoId
        {
            get { return GoIdStr.Text; }
            set { GoIdStr.Text = value; }
        }

        /// <summary>
        /// Setting this raises NumPntsValChanged, which resizes the grid; NumericUpDown rejects
        /// values outside 0 to 500 with an ArgumentOutOfRangeException.
        /// </summary>
        public int NumPnts
        {
            get { return (int) NumPntsUpDown.Value; }
            set { NumPntsUpDown.Value = (decimal) value; }
        }

        /// <summary>
        /// Exposes the live row collection; DuplicateDevice reads another device's cells through
        /// it.
        /// </summary>
        public DataGridViewRowCollection Points
        {
            get { return PntsDgv.Rows; }
        }

        #region User Interface (UI)

        /// <summary>
        /// Fills the filter combos, then sets the grid's row count to the current up-down value
        /// once.
        /// </summary>
        private void DeviceFormLoad(object sender, EventArgs e)
        {
            SetComboBoxList();
            NumPntsValChanged(sender, e);
        }

        /// <summary>
        /// Changing RowCount adds or removes rows at the end and raises PntsRowsAdded or
        /// PntsRowsRemoved, which write the same count back to the up-down.
        /// </summary>
        private void NumPntsValChanged(object sender, EventArgs e)
        {
            // Change number of entries
            PntsDgv.RowCount = (int) NumPntsUpDown.Value;

            // Column 6 width depends on whether the vertical scrollbar shows, which can change
            // with the row count.
            updateDataTypeWidth();
        }

        /// <summary>
        /// New rows get default states, an empty tag and description, and "Status value" only while
        /// IsChangeFromUser is set. Rows added by an insert or by a snapshot restore also pass
        /// through here, and a restore then overwrites these defaults.
        /// </summary>
        private void PntsRowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            if (IsChangeFromUser)
            {
                for (int i=0; i < e.RowCount; i++)
                {
                    PntsDgv[1, e.RowIndex + i].Value = PntEditFmGlobleVar.DefaultNormalStateType;
                    PntsDgv[2, e.RowIndex + i].Value = PntEditFmGlobleVar.DefaultDfrStartType;
                    PntsDgv[3, e.RowIndex + i].Value = PntEditFmGlobleVar.DefaultSerRunType;
                    PntsDgv[4, e.RowIndex + i].Value = "";
                    PntsDgv[5, e.RowIndex + i].Value = "";
                    PntsDgv[6, e.RowIndex + i].Value = "Status value";
                }
            }
            // Keeps the up-down equal to the grid row count after inserts that bypass
            // NumPntsValChanged.
            NumPntsUpDown.Value = (Decimal) PntsDgv.RowCount;
        }

        /// <summary>
        /// Removal shifts the rows below, so G numbers and tags are rebuilt for the remaining rows.
        /// </summary>
        private void PntsRowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // Mono clears the rows while it disposes the grid; then there is nothing to renumber.
            if (Disposing) return;
            NumPntsUpDown.Value = (Decimal)PntsDgv.RowCount;
            UpdateGooseCapPointNumber();
        }

        #region Updage Goose Tag

        /// <summary>
        /// Makes the first tag character from the DFR start column, keeping the second character of
        /// the tag passed in. Columns 1 and 2 of row i must hold values.
        /// </summary>
        private string FillTagChar1(int i, string tag)
        {
            if (tag.Length != 2)
                tag = "XX";

            int dfr_num = Array.IndexOf(PntEditFmGlobleVar.DfrStartTypeStr, PntsDgv[2, i].Value.ToString());
            int nm_num = Array.IndexOf(PntEditFmGlobleVar.NormalStateTypeStr, PntsDgv[1, i].Value.ToString());
            if (nm_num == 0)    // case of Normal Open,
                dfr_num += PntEditFmGlobleVar.DfrStartTypeStr.Length;
            // Rows with normal state index 0 read the second half of DfrStartTypeTag. For example,
            // DFR index 2 with normal state index 0 reads entry 2 + DfrStartTypeStr.Length, and
            // with any other normal state it reads entry 2. An index outside the table, including
            // -1 for an unknown string, gives 'X'.
            if (dfr_num >= 0 && dfr_num < PntEditFmGlobleVar.DfrStartTypeTag.Length)
                return PntEditFmGlobleVar.DfrStartTypeTag[dfr_num] + tag[1].ToString();
            else
                return "X" + tag[1].ToString();
        }

        /// <summary>
        /// Makes the second tag character from the SER run column and keeps the first; an unmatched
        /// or out-of-range index gives 'X'.
        /// </summary>
        private string FillTagChar2(int i, string tag)
        {
            if (tag.Length != 2)
                tag = "XX";

            int ser_num = Array.IndexOf(PntEditFmGlobleVar.SerRunTypeStr, PntsDgv[3, i].Value.ToString());
            if (ser_num >= 0 && ser_num < PntEditFmGlobleVar.SerRunTypeTag.Length)
                return tag[0].ToString() + PntEditFmGlobleVar.SerRunTypeTag[ser_num];
            else
                return tag[0].ToString() + "X";
        }

        /// <summary>
        /// Builds the two-character tag for row i. "XX" means neither lookup matched, so it is
        /// stored as empty and the row then gets no G number.
        /// </summary>
        private void UpdateGooseTag(int i)
        {
            string tag = "XX";
            tag = FillTagChar1(i, tag);
            tag = FillTagChar2(i, tag);

            //if empty, set to empty
            if (tag == "XX")
                tag = "";

            PntsDgv[4, i].Value = tag;
        }

        #endregion Update Goose Tag

        /// <summary>
        /// Walks rows 0 to NumPnts-1, so the up-down must equal the grid row count and column 6
        /// must hold a value in every row. Status-value rows get a fresh tag and, when the tag is
        /// non-empty, the next consecutive G number. Other rows are reset and locked.
        /// NGooseCapPoint ends as the number of rows that got a G number.
        /// </summary>
        public void UpdateGooseCapPointNumber()
        {
            NGooseCapPoint = 0;
            for (int i = 0; i < NumPnts; i++)
            {
                // The literal must match the Data Attr. Type column item and the default written
                // in PntsRowsAdded.
                if (PntsDgv[6, i].Value.ToString() == "Status value")        // status value
                {
                    UpdateGooseTag(i);


                    //updata dsDcB name & fill G#
                    if (PntsDgv[4, i] != null && PntsDgv[4, i].Value.ToString() != "" && PntsDgv[4, i].Value.ToString() != "xX")
                    {
                        // Numbers are handed out in row order, so inserting a tagged row shifts
                        // every later G number up by one.
                        PntsDgv[0, i].Value = string.Format("G{0}", StartGoosePoint_i + NGooseCapPoint);
                        NGooseCapPoint++;
                    }
                    else
                        PntsDgv[0, i].Value = "";

                    // set read-only state
                    PntsDgv[1, i].ReadOnly = false;
                    PntsDgv[2, i].ReadOnly = false;
                    PntsDgv[3, i].ReadOnly = false;
                }
                else
                {
                    // Quality and timestamp rows keep only default states and no tag or G number,
                    // and the state cells are locked so those defaults stay in place.
                    PntsDgv[0, i].Value = "";
                    PntsDgv[1, i].Value = PntEditFmGlobleVar.DefaultNormalStateType;
                    PntsDgv[2, i].Value = PntEditFmGlobleVar.DefaultDfrStartType;
                    PntsDgv[3, i].Value = PntEditFmGlobleVar.DefaultSerRunType;
                    PntsDgv[4, i].Value = "";

                    // set read-only state
                    PntsDgv[1, i].ReadOnly = true;
                    PntsDgv[2, i].ReadOnly = true;
                    PntsDgv[3, i].ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Setting the up-down first resizes this grid to the source's row count, so every cell
        /// index copied below exists. Each cell's value object is assigned across as it is;
        /// read-only flags are not copied.
        /// </summary>
        public void DuplicateDevice(DeviceForm source)
        {
            //Overwrite current device with others content     //set function
            CbRefStr.Text = source.CbRef;
            DatSetStr.Text = source.DatSet;
            GoIdStr.Text = source.GoId;
            DeviceNameStr.Text = source.DeviceName;
            NumPntsUpDown.Value = source.NumPnts;

            for (int i = 0; i < source.Points.Count; i++)
            {
                for (int j = 0; j < source.Points[i].Cells.Count; j++)
                {
                    PntsDgv[j, i].Value = source.Points[i].Cells[j].Value;
                }
            }

            // Rebuilds tags, G numbers and read-only states for the copied rows.
            UpdateGooseCapPointNumber();
        }
        #endregion User Interface (UI)

        private void DeviceNameStr_TextChanged(object sender, EventArgs e)
        {
            // Overwrites whichever selector entry is selected in the parent, so this control must
            // be the device shown for that entry; DeviceNumber "3" and name "Relay" give "3:
            // Relay".
            ParentForm_PntEdit.comboBox_SelectDevice.Items[ParentForm_PntEdit.comboBox_SelectDevice.SelectedIndex] = (DeviceNumber + ": " + DeviceNameStr.Text);
        }

        #region Mass Adjustment
        /// <summary>
        /// The enum value is used as an index into NormalStateTypeStr, so enum order must match
        /// that array. With no selection, the method still rebuilds numbering and pushes a
        /// snapshot.
        /// </summary>
        private void massChangeNormal(PntEditFmGlobleVar.NormalStateType t)
        {
            if (selectedRows_i != null && !(selectedRows_i.Length < 1))
                for (int i = selectedRows_i.Length - 1; i >= 0; i--)
                {
                    PntsDgv[1, selectedRows_i[i]].Value = PntEditFmGlobleVar.NormalStateTypeStr[(int) t];
                }
            UpdateGooseCapPointNumber();
            pushPntsDgv();
        }
        private void massChangeDfr(PntEditFmGlobleVar.DfrStartType t)
        {
            if (selectedRows_i != null && !(selectedRows_i.Length < 1))
                for (int i = selectedRows_i.Length - 1; i >= 0; i--)
                {
                    PntsDgv[2, selectedRows_i[i]].Value = PntEditFmGlobleVar.DfrStartTypeStr[(int)t];
                }
            UpdateGooseCapPointNumber();
            pushPntsDgv();

        }
        private void massChangeSer(PntEditFmGlobleVar.SerRunType t)
        {
            if (selectedRows_i != null && !(selectedRows_i.Length < 1))
                for (int i = selectedRows_i.Length - 1; i >= 0; i--)
                {
                    PntsDgv[3, selectedRows_i[i]].Value = PntEditFmGlobleVar.SerRunTypeStr[(int)t];
                }
            UpdateGooseCapPointNumber();
            pushPntsDgv();
           
        }

        /// <summary>
        /// This method does no rebuild and no push, because a description does not affect tags; the
        /// text box's Leave handler records the snapshot once instead of on every keystroke.
        /// </summary>
        private void massChangeGooseDesc(string s)
        {
            if (selectedRows_i != null && !(selectedRows_i.Length < 1))
                for (int i = selectedRows_i.Length - 1; i >= 0; i--)
                {
                    PntsDgv[5, selectedRows_i[i]].Value = s;
                }
        }

        /// <summary>
        /// A data type change can lock or unlock the state cells and change which rows are
        /// numbered, so a rebuild follows.
        /// </summary>
        private void massChangeDataType(PntEditFmGlobleVar.DataType t)
        {
            if (selectedRows_i != null && !(selectedRows_i.Length < 1))
                for (int i = selectedRows_i.Length - 1; i >= 0; i--)
                {
                    PntsDgv[6, selectedRows_i[i]].Value = PntEditFmGlobleVar.DataTypeStr[(int)t];
                }
            UpdateGooseCapPointNumber();
            pushPntsDgv();
        }
        #endregion Mass Adjustment

        /// <summary>
        /// Copies every cell as a string (null becomes "") into the next ring slot. When the ring
        /// is full, the new snapshot overwrites the oldest one.
        /// </summary>
        public void pushPntsDgv()
        {
            // Programmatic fills and display-only updates of the filter controls must not create
            // undo steps.
            if (!IsChangeFromUser || IsSelectionOnly)
                return;

            string[][] snapShot = new string[PntsDgv.Rows.Count][];
            for (int i = 0; i < PntsDgv.Rows.Count; i++)
            {
                snapShot[i] = new string[PntsDgv.Columns.Count];

                for (int j = 0; j < PntsDgv.Columns.Count; j++)
                {
                    if (PntsDgv[j, i].Value != null)
                        snapShot[i][j] = PntsDgv[j, i].Value.ToString();
                    else
                        snapShot[i][j] = "";
                }
            }
            // Wraps around the ring: from slot 10 the next slot is (10 + 1) % 11 = 0.
            currentPosition = (currentPosition + 1) % STACK_SIZE;
            UndoStack[currentPosition] = snapShot;
            numberOfSaves = Math.Min(numberOfSaves + 1, STACK_SIZE);

            // Undo restores the previous snapshot, so it is enabled only once two snapshots exist.
            if (numberOfSaves > 1)
                undoToolStripMenuItem.Enabled = true;
            // A new edit after an undo drops the redo path.
            maxRedo = 0;
            redoToolStripMenuItem.Enabled = false;
        }

        /// <summary>
        /// Rebuilds the grid from a snapshot. Clear and each Add raise the row-removed and
        /// row-added handlers, which keep the up-down in step; the added rows' defaults are then
        /// overwritten. The restored strings match the combo items, and the snapshot itself is not
        /// pushed again.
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
                // Steps one slot back with wraparound: from slot 0, (0 + 11 - 1) % 11 = 10.
                currentPosition = ((currentPosition + STACK_SIZE - 1) % STACK_SIZE);
                numberOfSaves--;
                maxRedo++;

                if (numberOfSaves <= 1)
                    undoToolStripMenuItem.Enabled = false;
                redoToolStripMenuItem.Enabled = true;

                string[][] snapShot = UndoStack[currentPosition];

                UpdateDataGridView(snapShot);
            }
            else
                undoToolStripMenuItem.Enabled = false;
        }

        private void redoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (maxRedo > 0)
            {
                // Steps forward to the slot that the last undo left; this is valid only while
                // maxRedo counts undone steps that no new push has replaced.
                currentPosition = (currentPosition + 1) % STACK_SIZE;
                numberOfSaves++;
                maxRedo--;

                if (maxRedo < 1)
                    redoToolStripMenuItem.Enabled = false;
                undoToolStripMenuItem.Enabled = true;

                string[][] snapShot = UndoStack[currentPosition];

                UpdateDataGridView(snapShot);
            }
            else
                redoToolStripMenuItem.Enabled = false;
        }

        /// <summary>
        /// Inserts above the lowest selected row (selectedRows_i is sorted). The new row gets
        /// defaults through PntsRowsAdded, and the selection then moves to it. With no selection,
        /// raising the up-down appends a row at the end.
        /// </summary>
        private void insertRowAboveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (selectedRows_i!= null && !(selectedRows_i.Length < 1))
            {
                PntsDgv.Rows.Insert(selectedRows_i[0], new object[] { });
                selectedRows_i = new int[] { selectedRows_i[0] };    //reset selectedRows_i[] to size 1

                //   ================ clean up row selection
                PntsDgv.ClearSelection();
                PntsDgv.Rows[selectedRows_i[0]].Selected = true;
                //   ================ clean up row selection
            }
            else
                NumPntsUpDown.Value++;
                
        }

        /// <summary>
        /// Inserts below the highest selected row and selects the new row; with no selection, a row
        /// is appended through the up-down.
        /// </summary>
        private void insertRowBelowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (selectedRows_i!= null && !(selectedRows_i.Length < 1))
            {
                PntsDgv.Rows.Insert(selectedRows_i[selectedRows_i.Length - 1] + 1, new object[] { });
                selectedRows_i = new int[] { selectedRows_i[selectedRows_i.Length - 1] + 1 };  //reset selectedRows_i[] to size 1

                //   ================ clean up row selection
                PntsDgv.ClearSelection();
                PntsDgv.Rows[selectedRows_i[0]].Selected = true;
                //   ================ clean up row selection
            }
            else
            {
                NumPntsUpDown.Value++;
            }
                 
        }

        /// <summary>
        /// Removes rows from the highest index down, so earlier removals do not shift rows still to
        /// be removed; for selected rows 2 and 5, row 5 goes first. Each removal renumbers through
        /// PntsRowsRemoved.
        /// </summary>
        private void deleteRowsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (selectedRows_i != null && !(selectedRows_i.Length < 1))
                for (int i = selectedRows_i.Length - 1; i >= 0; i--)
                {
                    PntsDgv.Rows.Remove(PntsDgv.Rows[selectedRows_i[i]]);
                }
        }

        /// <summary>
        /// The filter panel's first column grows or shrinks by the header width (40), so the filter
        /// controls stay above their grid columns; for example, 50 becomes 90 when the headers
        /// show.
        /// </summary>
        private void showEntryNumberToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (PntsDgv.RowHeadersVisible)
            {
                PntsDgv.RowHeadersVisible = false;
                showEntryNumberToolStripMenuItem.Text = "Show Entry Number";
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
        /// Each of these menu handlers applies one enum value to the rows in selectedRows_i through
        /// the matching mass-change method.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeNormal(PntEditFmGlobleVar.NormalStateType.Open);
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeNormal(PntEditFmGlobleVar.NormalStateType.Close);
        }

        private void dfr_NA_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFmGlobleVar.DfrStartType.NA);
        }

        private void dfr_Up_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFmGlobleVar.DfrStartType.Up);
        }

        private void dfr_Down_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFmGlobleVar.DfrStartType.Down);
        }

        private void dfr_Both_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFmGlobleVar.DfrStartType.Both);
        }

        private void dfr_Inhibited_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDfr(PntEditFmGlobleVar.DfrStartType.Inhibited);
        }

        private void ser_NA_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeSer(PntEditFmGlobleVar.SerRunType.NA);
        }

        private void ser_Run_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeSer(PntEditFmGlobleVar.SerRunType.Run);
        }

        private void ser_Alarm_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeSer(PntEditFmGlobleVar.SerRunType.Alarm);
        }

        private void ser_Perpetual_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeSer(PntEditFmGlobleVar.SerRunType.Perpetual);
        }

        private void dataType_StatusValue_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDataType(PntEditFmGlobleVar.DataType.stVal);
        }

        private void dataType_quality_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDataType(PntEditFmGlobleVar.DataType.q);
        }

        private void dataType_timestamp_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            massChangeDataType(PntEditFmGlobleVar.DataType.t);
        }

        /// <summary>
        /// The clipboard handlers act on the text box the menu was opened over, found through
        /// SourceControl. The grid's text editing control is also a TextBox and gets this menu in
        /// PntsDgv_EditingControlShowing; any other control is ignored.
        /// </summary>
        private void undoToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem tsmi && tsmi.Owner is ContextMenuStrip cms)
            {
                Control c = cms.SourceControl;
                if (c is TextBox txtBox)
                {
                    txtBox.Undo();
                }
            }
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {

            if (sender is ToolStripMenuItem tsmi && tsmi.Owner is ContextMenuStrip cms)
            {
                Control c = cms.SourceControl;
                if (c is TextBox txtBox)
                {
                    txtBox.Focus();
                    txtBox.SelectAll();
                }
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem tsmi && tsmi.Owner is ContextMenuStrip cms)
            {
                Control c = cms.SourceControl;
                if (c is TextBox txtBox)
                {
                    txtBox.Copy();
                }
            }
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem tsmi && tsmi.Owner is ContextMenuStrip cms)
            {
                Control c = cms.SourceControl;
                if (c is TextBox txtBox)
                {
                    txtBox.Cut();
                }
            }
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem tsmi && tsmi.Owner is ContextMenuStrip cms)
            {
                Control c = cms.SourceControl;
                if (c is TextBox txtBox)
                {
                    txtBox.Paste();
                }
            }
        }

        /// <summary>
        /// Right click only. A click inside the current selection keeps that multi-row selection; a
        /// click outside it reduces the selection to the clicked row, so the menu acts on the row
        /// under the cursor.
        /// </summary>
        private void PntsDgv_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)  //only right click pop-up menu when cell content is selected
                return;

            // Column-header clicks report row -1, which cannot be selected or indexed.
            if (e.RowIndex < 0)     //to avoid 1st row ("") error message (when selecting multiple rows)
                return;

            bool isRightClickAfterMultiRowSel = false;
            DataGridViewSelectedRowCollection selectedRows = PntsDgv.SelectedRows;
            selectedRows_i = new int[selectedRows.Count]; //used to solve error of pop-up menu in rows other than selected row range

            for (int i = 0; i < selectedRows.Count; i++)
            {
                selectedRows_i[i] = selectedRows[i].Index;
                if (selectedRows_i[i] == e.RowIndex)
                    isRightClickAfterMultiRowSel = true;
            }

            Array.Sort(selectedRows_i);

            if (!isRightClickAfterMultiRowSel)
            {
                PntsDgv.ClearSelection();
                PntsDgv.Rows[e.RowIndex].Selected = true;
                selectedRows_i = new int[] { e.RowIndex };
            }

            Point p = PntsDgv.PointToClient(Cursor.Position);
            contextMenuStrip_EditGoosePoints.Show(PntsDgv, p);
        }

        /// <summary>
        /// Description edits (column 5) only need a snapshot. Edits in other columns can change
        /// tags and locking, so numbering is rebuilt first.
        /// </summary>
        private void PntsDgv_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 5)
            {
                pushPntsDgv();      //here we want to record everytime we make a change text description, not everytime we leave the cell
            }
            else
            {
                UpdateGooseCapPointNumber();
                pushPntsDgv();
            }
        }

        /// <summary>
        /// Stores the sorted selection and shows the values of the highest selected row in the
        /// filter controls; with rows 3 and 7 selected, row 7 is shown.
        /// </summary>
        private void PntsDgv_SelectionChanged(object sender, EventArgs e)    //to update comboBox and textBox when change goose entry selection
        {
            DataGridViewSelectedRowCollection s = PntsDgv.SelectedRows;
            if (s.Count < 1)    //when sorting rows, row selection will change and floow as below, need a filter
                return;

            selectedRows_i = new int[s.Count];
            int i = 0;
            for (; i < s.Count; i++)
            {
                selectedRows_i[i] = s[i].Index;
            }
            Array.Sort(selectedRows_i);

            // After the loop, i equals the count, so i - 1 is the last slot of the sorted array,
            // which holds the highest row index.
            i--;
            i = selectedRows_i[i];

            // Writing to the filter controls raises their change handlers. The flag turns those
            // writes into display only. A row just added may still have null cells (Mono raises
            // this before the row's values are set); they show as no selection.
            IsSelectionOnly = true;
            try
            {
                comboBox_normalState.SelectedItem = PntsDgv[1, i].Value?.ToString();
                comboBox_dfrStart.SelectedItem = PntsDgv[2, i].Value?.ToString();
                comboBox_serRun.SelectedItem = PntsDgv[3, i].Value?.ToString();
                comboBox_dataType.SelectedItem = PntsDgv[6, i].Value?.ToString();
                textBox_gooseDescription.Text = PntsDgv[5, i].Value?.ToString();
            }
            finally
            {
                IsSelectionOnly = false;
            }
        }

        /// <summary>
        /// Draws the 1-based entry number centred in the header area, so row index 0 shows "1".
        /// </summary>
        private void PntsDgv_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)        //place the number on the left bottom of the goose grid to indicate point number
        {
            if (!PntsDgv.RowHeadersVisible)
                return;
            var grid = sender as DataGridView;
            var rowIdx = (e.RowIndex + 1).ToString();
            var centerFormat = new StringFormat()
            {
                // center the text
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };
            var headerBounds = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, grid.RowHeadersWidth, e.RowBounds.Height);
            e.Graphics.DrawString(rowIdx, this.Font, SystemBrushes.ControlText, headerBounds, centerFormat);

        }

        private void PntsDgv_SizeChanged(object sender, EventArgs e)
        {
            updateDataTypeWidth();
        }
        /// <summary>
        /// Narrows the data type column from 120 to 103 while the grid's vertical scrollbar is
        /// visible.
        /// </summary>
        private void updateDataTypeWidth()
        {
            VScrollBar vBar = PntsDgv.Controls.OfType<VScrollBar>().First();
            if (vBar.Visible)
            {
                PntsDgv.Columns[6].Width = 103;
            }
            else
            {
                PntsDgv.Columns[6].Width = 120;
            }
        }

        /// <summary>
        /// Gives cell editors the clipboard menu so the text handlers above can find the editing
        /// text box.
        /// </summary>
        private void PntsDgv_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)  //pop-up menu when editting text or goose description
        {
            e.Control.ContextMenuStrip = contextMenuStrip_DeviceForm;
        }

        /// <summary>
        /// The selected index is cast straight to the enum, which relies on SetComboBoxList filling
        /// this combo in enum order.
        /// </summary>
        private void comboBox_normalState_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsSelectionOnly)
                return;
            massChangeNormal((PntEditFmGlobleVar.NormalStateType)comboBox_normalState.SelectedIndex);
        }

        private void comboBox_dfrStart_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsSelectionOnly)
                return;
            massChangeDfr((PntEditFmGlobleVar.DfrStartType)comboBox_dfrStart.SelectedIndex);
        }

        private void comboBox_serRun_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsSelectionOnly)
                return;
            massChangeSer((PntEditFmGlobleVar.SerRunType)comboBox_serRun.SelectedIndex);
        }

        /// <summary>
        /// Every keystroke copies the text into all selected rows without a snapshot; the Leave
        /// handler below records it.
        /// </summary>
        private void textBox_gooseDescription_TextChanged(object sender, EventArgs e)
        {
            if (IsSelectionOnly)
                return;
            massChangeGooseDesc(textBox_gooseDescription.Text);
        }

        private void textBox_gooseDescription_Leave(object sender, EventArgs e)
        {
            pushPntsDgv();
        }

        private void comboBox_dataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsSelectionOnly)
                return;
            massChangeDataType((PntEditFmGlobleVar.DataType)comboBox_dataType.SelectedIndex);
        }


        /// <summary>
        /// Handling this event replaces the grid's default error dialog with a message box that
        /// shows the exception text.
        /// </summary>
        private void PntsDgv_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            MessageBox.Show(
            "Data entry error: " + e.Exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
