namespace GooseCap
{
    partial class DeviceForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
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
            this.comboBox_Normal_State = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.comboBox_DFR_Start = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.comboBox_SER_Run = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.textBox_Tag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PntDescString = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DatAttrType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.contextMenuStrip_EditGoosePoints = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.normalStateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dFRStartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.upToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
            this.comboBox_normalState = new System.Windows.Forms.ComboBox();
            this.comboBox_dfrStart = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.DeviceNameStr = new System.Windows.Forms.TextBox();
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
            this.CbRefStr.Location = new System.Drawing.Point(136, 29);
            this.CbRefStr.Name = "CbRefStr";
            this.CbRefStr.Size = new System.Drawing.Size(217, 20);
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
            this.DatSetStr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DatSetStr.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.DatSetStr.Location = new System.Drawing.Point(470, 29);
            this.DatSetStr.Name = "DatSetStr";
            this.DatSetStr.Size = new System.Drawing.Size(227, 20);
            this.DatSetStr.TabIndex = 1;
            // 
            // GoIdStr
            // 
            this.GoIdStr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GoIdStr.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.GoIdStr.Location = new System.Drawing.Point(338, 6);
            this.GoIdStr.Name = "GoIdStr";
            this.GoIdStr.Size = new System.Drawing.Size(140, 20);
            this.GoIdStr.TabIndex = 2;
            // 
            // CbRefLabel
            // 
            this.CbRefLabel.AutoSize = true;
            this.CbRefLabel.Location = new System.Drawing.Point(4, 32);
            this.CbRefLabel.Name = "CbRefLabel";
            this.CbRefLabel.Size = new System.Drawing.Size(126, 13);
            this.CbRefLabel.TabIndex = 3;
            this.CbRefLabel.Text = "Control Block Reference:";
            // 
            // DatSetLabel
            // 
            this.DatSetLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DatSetLabel.AutoSize = true;
            this.DatSetLabel.Location = new System.Drawing.Point(359, 32);
            this.DatSetLabel.Name = "DatSetLabel";
            this.DatSetLabel.Size = new System.Drawing.Size(105, 13);
            this.DatSetLabel.TabIndex = 4;
            this.DatSetLabel.Text = "Data Set Reference:";
            // 
            // GooseIdLabel
            // 
            this.GooseIdLabel.AutoSize = true;
            this.GooseIdLabel.Location = new System.Drawing.Point(270, 9);
            this.GooseIdLabel.Name = "GooseIdLabel";
            this.GooseIdLabel.Size = new System.Drawing.Size(62, 13);
            this.GooseIdLabel.TabIndex = 5;
            this.GooseIdLabel.Text = "GOOSE ID:";
            // 
            // NumEntriesLabel
            // 
            this.NumEntriesLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.NumEntriesLabel.AutoSize = true;
            this.NumEntriesLabel.Location = new System.Drawing.Point(487, 8);
            this.NumEntriesLabel.Name = "NumEntriesLabel";
            this.NumEntriesLabel.Size = new System.Drawing.Size(139, 13);
            this.NumEntriesLabel.TabIndex = 8;
            this.NumEntriesLabel.Text = "Number of Data Set Entries:";
            // 
            // NumPntsUpDown
            // 
            this.NumPntsUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.NumPntsUpDown.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.NumPntsUpDown.Location = new System.Drawing.Point(630, 6);
            this.NumPntsUpDown.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.NumPntsUpDown.Name = "NumPntsUpDown";
            this.NumPntsUpDown.Size = new System.Drawing.Size(65, 20);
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
            this.comboBox_Normal_State,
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
            this.PntsDgv.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.PntsDgv_DataError);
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
            // comboBox_Normal_State
            // 
            this.comboBox_Normal_State.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.comboBox_Normal_State.DefaultCellStyle = dataGridViewCellStyle1;
            this.comboBox_Normal_State.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.comboBox_Normal_State.HeaderText = "Normal State";
            this.comboBox_Normal_State.Name = "comboBox_Normal_State";
            this.comboBox_Normal_State.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.comboBox_Normal_State.Width = 75;
            // 
            // comboBox_DFR_Start
            // 
            this.comboBox_DFR_Start.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.comboBox_DFR_Start.DefaultCellStyle = dataGridViewCellStyle2;
            this.comboBox_DFR_Start.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.comboBox_DFR_Start.HeaderText = "DFR Start";
            this.comboBox_DFR_Start.Name = "comboBox_DFR_Start";
            this.comboBox_DFR_Start.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.comboBox_DFR_Start.Width = 70;
            // 
            // comboBox_SER_Run
            // 
            this.comboBox_SER_Run.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.comboBox_SER_Run.DefaultCellStyle = dataGridViewCellStyle3;
            this.comboBox_SER_Run.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.comboBox_SER_Run.HeaderText = "SER Run";
            this.comboBox_SER_Run.Name = "comboBox_SER_Run";
            this.comboBox_SER_Run.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.comboBox_SER_Run.Width = 70;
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
            this.normalStateToolStripMenuItem,
            this.dFRStartToolStripMenuItem,
            this.sERRunToolStripMenuItem,
            this.dataAttrTypeToolStripMenuItem,
            this.undoToolStripMenuItem,
            this.redoToolStripMenuItem,
            this.toolStripSeparator1,
            this.showEntryNumberToolStripMenuItem,
            this.editRowToolStripMenuItem});
            this.contextMenuStrip_EditGoosePoints.Name = "contextMenuStrip_EditGoosePoints";
            this.contextMenuStrip_EditGoosePoints.Size = new System.Drawing.Size(181, 186);
            // 
            // normalStateToolStripMenuItem
            // 
            this.normalStateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.closeToolStripMenuItem});
            this.normalStateToolStripMenuItem.Name = "normalStateToolStripMenuItem";
            this.normalStateToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.normalStateToolStripMenuItem.Text = "Normal State";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(101, 22);
            this.openToolStripMenuItem.Text = "open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(101, 22);
            this.closeToolStripMenuItem.Text = "close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // dFRStartToolStripMenuItem
            // 
            this.dFRStartToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nAToolStripMenuItem,
            this.upToolStripMenuItem,
            this.downToolStripMenuItem,
            this.bothToolStripMenuItem,
            this.inhibitedToolStripMenuItem});
            this.dFRStartToolStripMenuItem.Name = "dFRStartToolStripMenuItem";
            this.dFRStartToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.dFRStartToolStripMenuItem.Text = "DFR Start";
            // 
            // nAToolStripMenuItem
            // 
            this.nAToolStripMenuItem.Name = "nAToolStripMenuItem";
            this.nAToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.nAToolStripMenuItem.Text = "NA";
            this.nAToolStripMenuItem.Click += new System.EventHandler(this.dfr_NA_ToolStripMenuItem_Click);
            // 
            // upToolStripMenuItem
            // 
            this.upToolStripMenuItem.Name = "upToolStripMenuItem";
            this.upToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.upToolStripMenuItem.Text = "up";
            this.upToolStripMenuItem.Click += new System.EventHandler(this.dfr_Up_ToolStripMenuItem_Click);
            // 
            // downToolStripMenuItem
            // 
            this.downToolStripMenuItem.Name = "downToolStripMenuItem";
            this.downToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.downToolStripMenuItem.Text = "down";
            this.downToolStripMenuItem.Click += new System.EventHandler(this.dfr_Down_ToolStripMenuItem_Click);
            // 
            // bothToolStripMenuItem
            // 
            this.bothToolStripMenuItem.Name = "bothToolStripMenuItem";
            this.bothToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.bothToolStripMenuItem.Text = "both";
            this.bothToolStripMenuItem.Click += new System.EventHandler(this.dfr_Both_ToolStripMenuItem_Click);
            // 
            // inhibitedToolStripMenuItem
            // 
            this.inhibitedToolStripMenuItem.Name = "inhibitedToolStripMenuItem";
            this.inhibitedToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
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
            this.comboBox_serRun.Location = new System.Drawing.Point(195, 0);
            this.comboBox_serRun.Margin = new System.Windows.Forms.Padding(0);
            this.comboBox_serRun.Name = "comboBox_serRun";
            this.comboBox_serRun.Size = new System.Drawing.Size(70, 21);
            this.comboBox_serRun.TabIndex = 12;
            this.comboBox_serRun.SelectedIndexChanged += new System.EventHandler(this.comboBox_serRun_SelectedIndexChanged);
            // 
            // textBox_gooseDescription
            // 
            this.textBox_gooseDescription.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.textBox_gooseDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_gooseDescription.Location = new System.Drawing.Point(305, 0);
            this.textBox_gooseDescription.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_gooseDescription.Name = "textBox_gooseDescription";
            this.textBox_gooseDescription.Size = new System.Drawing.Size(266, 20);
            this.textBox_gooseDescription.TabIndex = 13;
            this.textBox_gooseDescription.TextChanged += new System.EventHandler(this.textBox_gooseDescription_TextChanged);
            this.textBox_gooseDescription.Leave += new System.EventHandler(this.textBox_gooseDescription_Leave);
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
            this.tableLayoutPanel1.ColumnCount = 7;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 75F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel1.Controls.Add(this.comboBox_normalState, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_dfrStart, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_dataType, 6, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_serRun, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBox_gooseDescription, 5, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 55);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(691, 21);
            this.tableLayoutPanel1.TabIndex = 15;
            // 
            // comboBox_normalState
            // 
            this.comboBox_normalState.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBox_normalState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_normalState.FormattingEnabled = true;
            this.comboBox_normalState.Location = new System.Drawing.Point(50, 0);
            this.comboBox_normalState.Margin = new System.Windows.Forms.Padding(0);
            this.comboBox_normalState.Name = "comboBox_normalState";
            this.comboBox_normalState.Size = new System.Drawing.Size(75, 21);
            this.comboBox_normalState.TabIndex = 15;
            this.comboBox_normalState.SelectedIndexChanged += new System.EventHandler(this.comboBox_normalState_SelectedIndexChanged);
            // 
            // comboBox_dfrStart
            // 
            this.comboBox_dfrStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBox_dfrStart.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_dfrStart.FormattingEnabled = true;
            this.comboBox_dfrStart.Location = new System.Drawing.Point(125, 0);
            this.comboBox_dfrStart.Margin = new System.Windows.Forms.Padding(0);
            this.comboBox_dfrStart.Name = "comboBox_dfrStart";
            this.comboBox_dfrStart.Size = new System.Drawing.Size(70, 21);
            this.comboBox_dfrStart.TabIndex = 10;
            this.comboBox_dfrStart.SelectedIndexChanged += new System.EventHandler(this.comboBox_dfrStart_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "Device Name:";
            // 
            // DeviceNameStr
            // 
            this.DeviceNameStr.ContextMenuStrip = this.contextMenuStrip_DeviceForm;
            this.DeviceNameStr.Location = new System.Drawing.Point(85, 6);
            this.DeviceNameStr.Name = "DeviceNameStr";
            this.DeviceNameStr.Size = new System.Drawing.Size(179, 20);
            this.DeviceNameStr.TabIndex = 16;
            this.DeviceNameStr.TextChanged += new System.EventHandler(this.DeviceNameStr_TextChanged);
            // 
            // DeviceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DeviceNameStr);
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

        #endregion

        private System.Windows.Forms.TextBox CbRefStr;
        private System.Windows.Forms.TextBox DatSetStr;
        private System.Windows.Forms.TextBox GoIdStr;
        private System.Windows.Forms.Label CbRefLabel;
        private System.Windows.Forms.Label DatSetLabel;
        private System.Windows.Forms.Label GooseIdLabel;
        private System.Windows.Forms.Label NumEntriesLabel;
        private System.Windows.Forms.NumericUpDown NumPntsUpDown;
        private System.Windows.Forms.DataGridView PntsDgv;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_EditGoosePoints;
        private System.Windows.Forms.ToolStripMenuItem showEntryNumberToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editRowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem insertRowAboveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem insertRowBelowToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem deleteRowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dFRStartToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem upToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sERRunToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bothToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem inhibitedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alarmToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem perpetualToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nAToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nAToolStripMenuItem2;
        private System.Windows.Forms.ComboBox comboBox_serRun;
        private System.Windows.Forms.TextBox textBox_gooseDescription;
        private System.Windows.Forms.ComboBox comboBox_dataType;
        private System.Windows.Forms.ToolStripMenuItem dataAttrTypeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem statusValueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem qualityToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem timestampToolStripMenuItem;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ToolStripMenuItem undoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem redoToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_DeviceForm;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem undoToolStripMenuItem1;
        private System.Windows.Forms.ComboBox comboBox_dfrStart;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox DeviceNameStr;
        private System.Windows.Forms.ComboBox comboBox_normalState;
        private System.Windows.Forms.ToolStripMenuItem normalStateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn textBox_goosei;
        private System.Windows.Forms.DataGridViewComboBoxColumn comboBox_Normal_State;
        private System.Windows.Forms.DataGridViewComboBoxColumn comboBox_DFR_Start;
        private System.Windows.Forms.DataGridViewComboBoxColumn comboBox_SER_Run;
        private System.Windows.Forms.DataGridViewTextBoxColumn textBox_Tag;
        private System.Windows.Forms.DataGridViewTextBoxColumn PntDescString;
        private System.Windows.Forms.DataGridViewComboBoxColumn DatAttrType;
    }
}
