namespace GooseCap
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.CapStatusStrip = new System.Windows.Forms.StatusStrip();
            this.IsRunningLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_Heart = new System.Windows.Forms.ToolStripStatusLabel();
            this.StartStopButton = new System.Windows.Forms.Button();
            this.CapMsgBox = new System.Windows.Forms.TextBox();
            this.contextMenuStrip_MainForm = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.logFrameInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.GoMsgsSplitContainer = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button_cancelStatusCounter_Max = new System.Windows.Forms.Button();
            this.button_saveStatusCounter_Max = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.tabControl_GoDeviceStatus = new System.Windows.Forms.TabControl();
            this.tabPage_GoDeviceStatus_TextBox = new System.Windows.Forms.TabPage();
            this.ReceivedMsgBox = new System.Windows.Forms.TextBox();
            this.tabPage_GoDeviceStatus_DataGridView = new System.Windows.Forms.TabPage();
            this.dataGridView_GoDeviceStatus = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DevListCBox = new System.Windows.Forms.ComboBox();
            this.MenuStrip = new System.Windows.Forms.MenuStrip();
            this.FileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Reinitialize = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Close = new System.Windows.Forms.ToolStripMenuItem();
            this.EditMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditGoPntsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_ClearStatusLog = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_ClearCaptureLog = new System.Windows.Forms.ToolStripMenuItem();
            this.OptionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuCheckbox_RecordInitialFrame = new System.Windows.Forms.ToolStripMenuItem();
            this.menuCheckbox_LogFrameInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.setCheckingIntervalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer_500ms = new System.Windows.Forms.Timer(this.components);
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.CapStatusStrip.SuspendLayout();
            this.contextMenuStrip_MainForm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GoMsgsSplitContainer)).BeginInit();
            this.GoMsgsSplitContainer.Panel1.SuspendLayout();
            this.GoMsgsSplitContainer.Panel2.SuspendLayout();
            this.GoMsgsSplitContainer.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.tabControl_GoDeviceStatus.SuspendLayout();
            this.tabPage_GoDeviceStatus_TextBox.SuspendLayout();
            this.tabPage_GoDeviceStatus_DataGridView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_GoDeviceStatus)).BeginInit();
            this.MenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // CapStatusStrip
            // 
            this.CapStatusStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.CapStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.IsRunningLabel,
            this.toolStripStatusLabel_Heart,
            this.toolStripStatusLabel1});
            this.CapStatusStrip.Location = new System.Drawing.Point(0, 424);
            this.CapStatusStrip.Name = "CapStatusStrip";
            this.CapStatusStrip.Size = new System.Drawing.Size(584, 32);
            this.CapStatusStrip.TabIndex = 0;
            this.CapStatusStrip.Text = "statusStrip1";
            // 
            // IsRunningLabel
            // 
            this.IsRunningLabel.AutoSize = false;
            this.IsRunningLabel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.IsRunningLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.IsRunningLabel.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.IsRunningLabel.Name = "IsRunningLabel";
            this.IsRunningLabel.Size = new System.Drawing.Size(80, 27);
            this.IsRunningLabel.Text = "STOPPED";
            // 
            // toolStripStatusLabel_Heart
            // 
            this.toolStripStatusLabel_Heart.AutoSize = false;
            this.toolStripStatusLabel_Heart.Name = "toolStripStatusLabel_Heart";
            this.toolStripStatusLabel_Heart.Size = new System.Drawing.Size(12, 27);
            this.toolStripStatusLabel_Heart.Text = "*";
            // 
            // StartStopButton
            // 
            this.StartStopButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.StartStopButton.Enabled = false;
            this.StartStopButton.Location = new System.Drawing.Point(497, 26);
            this.StartStopButton.Name = "StartStopButton";
            this.StartStopButton.Size = new System.Drawing.Size(75, 23);
            this.StartStopButton.TabIndex = 1;
            this.StartStopButton.Text = "Start";
            this.StartStopButton.UseVisualStyleBackColor = true;
            this.StartStopButton.Click += new System.EventHandler(this.StartStopClick);
            // 
            // CapMsgBox
            // 
            this.CapMsgBox.BackColor = System.Drawing.SystemColors.Control;
            this.CapMsgBox.ContextMenuStrip = this.contextMenuStrip_MainForm;
            this.CapMsgBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CapMsgBox.Location = new System.Drawing.Point(0, 0);
            this.CapMsgBox.Multiline = true;
            this.CapMsgBox.Name = "CapMsgBox";
            this.CapMsgBox.ReadOnly = true;
            this.CapMsgBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.CapMsgBox.Size = new System.Drawing.Size(560, 120);
            this.CapMsgBox.TabIndex = 6;
            // 
            // contextMenuStrip_MainForm
            // 
            this.contextMenuStrip_MainForm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAllToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.toolStripSeparator2,
            this.clearToolStripMenuItem,
            this.toolStripSeparator1,
            this.logFrameInfoToolStripMenuItem});
            this.contextMenuStrip_MainForm.Name = "contextMenuStrip_MainForm";
            this.contextMenuStrip_MainForm.Size = new System.Drawing.Size(155, 104);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.selectAllToolStripMenuItem.Text = "Select All";
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(151, 6);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.clearToolStripMenuItem.Text = "Clear";
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(151, 6);
            // 
            // logFrameInfoToolStripMenuItem
            // 
            this.logFrameInfoToolStripMenuItem.CheckOnClick = true;
            this.logFrameInfoToolStripMenuItem.Name = "logFrameInfoToolStripMenuItem";
            this.logFrameInfoToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.logFrameInfoToolStripMenuItem.Text = "Log Frame Info";
            this.logFrameInfoToolStripMenuItem.CheckedChanged += new System.EventHandler(this.logFrameInfoToolStripMenuItem_CheckedChanged);
            // 
            // GoMsgsSplitContainer
            // 
            this.GoMsgsSplitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GoMsgsSplitContainer.Location = new System.Drawing.Point(12, 54);
            this.GoMsgsSplitContainer.Name = "GoMsgsSplitContainer";
            this.GoMsgsSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // GoMsgsSplitContainer.Panel1
            // 
            this.GoMsgsSplitContainer.Panel1.Controls.Add(this.panel1);
            this.GoMsgsSplitContainer.Panel1.Controls.Add(this.CapMsgBox);
            // 
            // GoMsgsSplitContainer.Panel2
            // 
            this.GoMsgsSplitContainer.Panel2.Controls.Add(this.tabControl_GoDeviceStatus);
            this.GoMsgsSplitContainer.Size = new System.Drawing.Size(560, 367);
            this.GoMsgsSplitContainer.SplitterDistance = 120;
            this.GoMsgsSplitContainer.TabIndex = 7;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.Controls.Add(this.button_cancelStatusCounter_Max);
            this.panel1.Controls.Add(this.button_saveStatusCounter_Max);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.numericUpDown1);
            this.panel1.Location = new System.Drawing.Point(246, 13);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(281, 78);
            this.panel1.TabIndex = 7;
            this.panel1.Visible = false;
            // 
            // button_cancelStatusCounter_Max
            // 
            this.button_cancelStatusCounter_Max.Location = new System.Drawing.Point(203, 48);
            this.button_cancelStatusCounter_Max.Name = "button_cancelStatusCounter_Max";
            this.button_cancelStatusCounter_Max.Size = new System.Drawing.Size(75, 23);
            this.button_cancelStatusCounter_Max.TabIndex = 4;
            this.button_cancelStatusCounter_Max.Text = "Cancel";
            this.button_cancelStatusCounter_Max.UseVisualStyleBackColor = true;
            this.button_cancelStatusCounter_Max.Click += new System.EventHandler(this.button_cancelStatusCounter_Max_Click);
            // 
            // button_saveStatusCounter_Max
            // 
            this.button_saveStatusCounter_Max.Location = new System.Drawing.Point(122, 48);
            this.button_saveStatusCounter_Max.Name = "button_saveStatusCounter_Max";
            this.button_saveStatusCounter_Max.Size = new System.Drawing.Size(75, 23);
            this.button_saveStatusCounter_Max.TabIndex = 3;
            this.button_saveStatusCounter_Max.Text = "Save";
            this.button_saveStatusCounter_Max.UseVisualStyleBackColor = true;
            this.button_saveStatusCounter_Max.Click += new System.EventHandler(this.button_saveStatusCounter_Max_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(275, 39);
            this.label1.TabIndex = 1;
            this.label1.Text = "Set how often to check Goose device status in seconds.\r\nThis only affects the ref" +
    "resh rate of the \'Device Status\'.\r\nThis doesn\'t affect Goose message capture.";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(21, 48);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.ReadOnly = true;
            this.numericUpDown1.Size = new System.Drawing.Size(46, 20);
            this.numericUpDown1.TabIndex = 2;
            this.numericUpDown1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // tabControl_GoDeviceStatus
            // 
            this.tabControl_GoDeviceStatus.Controls.Add(this.tabPage_GoDeviceStatus_TextBox);
            this.tabControl_GoDeviceStatus.Controls.Add(this.tabPage_GoDeviceStatus_DataGridView);
            this.tabControl_GoDeviceStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl_GoDeviceStatus.Location = new System.Drawing.Point(0, 0);
            this.tabControl_GoDeviceStatus.Name = "tabControl_GoDeviceStatus";
            this.tabControl_GoDeviceStatus.SelectedIndex = 0;
            this.tabControl_GoDeviceStatus.Size = new System.Drawing.Size(560, 243);
            this.tabControl_GoDeviceStatus.TabIndex = 0;
            // 
            // tabPage_GoDeviceStatus_TextBox
            // 
            this.tabPage_GoDeviceStatus_TextBox.Controls.Add(this.ReceivedMsgBox);
            this.tabPage_GoDeviceStatus_TextBox.Location = new System.Drawing.Point(4, 22);
            this.tabPage_GoDeviceStatus_TextBox.Name = "tabPage_GoDeviceStatus_TextBox";
            this.tabPage_GoDeviceStatus_TextBox.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_GoDeviceStatus_TextBox.Size = new System.Drawing.Size(552, 217);
            this.tabPage_GoDeviceStatus_TextBox.TabIndex = 0;
            this.tabPage_GoDeviceStatus_TextBox.Text = "Capture Log";
            this.tabPage_GoDeviceStatus_TextBox.UseVisualStyleBackColor = true;
            // 
            // ReceivedMsgBox
            // 
            this.ReceivedMsgBox.BackColor = System.Drawing.SystemColors.Control;
            this.ReceivedMsgBox.ContextMenuStrip = this.contextMenuStrip_MainForm;
            this.ReceivedMsgBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ReceivedMsgBox.Location = new System.Drawing.Point(3, 3);
            this.ReceivedMsgBox.Multiline = true;
            this.ReceivedMsgBox.Name = "ReceivedMsgBox";
            this.ReceivedMsgBox.ReadOnly = true;
            this.ReceivedMsgBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.ReceivedMsgBox.Size = new System.Drawing.Size(546, 211);
            this.ReceivedMsgBox.TabIndex = 7;
            // 
            // tabPage_GoDeviceStatus_DataGridView
            // 
            this.tabPage_GoDeviceStatus_DataGridView.Controls.Add(this.dataGridView_GoDeviceStatus);
            this.tabPage_GoDeviceStatus_DataGridView.Location = new System.Drawing.Point(4, 22);
            this.tabPage_GoDeviceStatus_DataGridView.Name = "tabPage_GoDeviceStatus_DataGridView";
            this.tabPage_GoDeviceStatus_DataGridView.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_GoDeviceStatus_DataGridView.Size = new System.Drawing.Size(552, 217);
            this.tabPage_GoDeviceStatus_DataGridView.TabIndex = 1;
            this.tabPage_GoDeviceStatus_DataGridView.Text = "Device Status";
            this.tabPage_GoDeviceStatus_DataGridView.UseVisualStyleBackColor = true;
            // 
            // dataGridView_GoDeviceStatus
            // 
            this.dataGridView_GoDeviceStatus.AllowUserToAddRows = false;
            this.dataGridView_GoDeviceStatus.AllowUserToDeleteRows = false;
            this.dataGridView_GoDeviceStatus.AllowUserToResizeColumns = false;
            this.dataGridView_GoDeviceStatus.AllowUserToResizeRows = false;
            this.dataGridView_GoDeviceStatus.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.dataGridView_GoDeviceStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView_GoDeviceStatus.CausesValidation = false;
            this.dataGridView_GoDeviceStatus.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dataGridView_GoDeviceStatus.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_GoDeviceStatus.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2});
            this.dataGridView_GoDeviceStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView_GoDeviceStatus.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView_GoDeviceStatus.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.dataGridView_GoDeviceStatus.Location = new System.Drawing.Point(3, 3);
            this.dataGridView_GoDeviceStatus.Name = "dataGridView_GoDeviceStatus";
            this.dataGridView_GoDeviceStatus.ReadOnly = true;
            this.dataGridView_GoDeviceStatus.RowHeadersVisible = false;
            this.dataGridView_GoDeviceStatus.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridView_GoDeviceStatus.ShowCellErrors = false;
            this.dataGridView_GoDeviceStatus.ShowCellToolTips = false;
            this.dataGridView_GoDeviceStatus.ShowRowErrors = false;
            this.dataGridView_GoDeviceStatus.Size = new System.Drawing.Size(546, 211);
            this.dataGridView_GoDeviceStatus.TabIndex = 0;
            this.dataGridView_GoDeviceStatus.TabStop = false;
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Column1.HeaderText = "Device GO ID";
            this.Column1.MaxInputLength = 500;
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column1.Width = 80;
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Column2.HeaderText = "Device Status";
            this.Column2.MaxInputLength = 20;
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // DevListCBox
            // 
            this.DevListCBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DevListCBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DevListCBox.FormattingEnabled = true;
            this.DevListCBox.Location = new System.Drawing.Point(12, 27);
            this.DevListCBox.Name = "DevListCBox";
            this.DevListCBox.Size = new System.Drawing.Size(479, 21);
            this.DevListCBox.TabIndex = 8;
            this.DevListCBox.SelectedIndexChanged += new System.EventHandler(this.SelectedDeviceChanged);
            // 
            // MenuStrip
            // 
            this.MenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.MenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FileMenuItem,
            this.EditMenuItem,
            this.OptionsMenuItem});
            this.MenuStrip.Location = new System.Drawing.Point(0, 0);
            this.MenuStrip.Name = "MenuStrip";
            this.MenuStrip.Padding = new System.Windows.Forms.Padding(4, 1, 0, 1);
            this.MenuStrip.Size = new System.Drawing.Size(584, 24);
            this.MenuStrip.TabIndex = 9;
            this.MenuStrip.Text = "menuStrip1";
            // 
            // FileMenuItem
            // 
            this.FileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Reinitialize,
            this.toolStripMenuItem_Close});
            this.FileMenuItem.Name = "FileMenuItem";
            this.FileMenuItem.Size = new System.Drawing.Size(37, 22);
            this.FileMenuItem.Text = "File";
            // 
            // toolStripMenuItem_Reinitialize
            // 
            this.toolStripMenuItem_Reinitialize.Name = "toolStripMenuItem_Reinitialize";
            this.toolStripMenuItem_Reinitialize.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem_Reinitialize.Text = "Reinitialize";
            this.toolStripMenuItem_Reinitialize.Click += new System.EventHandler(this.toolStripMenuItem_Reinitialize_Click);
            // 
            // toolStripMenuItem_Close
            // 
            this.toolStripMenuItem_Close.Name = "toolStripMenuItem_Close";
            this.toolStripMenuItem_Close.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem_Close.Text = "Close";
            this.toolStripMenuItem_Close.Click += new System.EventHandler(this.toolStripMenuItem_Close_Click);
            // 
            // EditMenuItem
            // 
            this.EditMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.EditGoPntsMenuItem,
            this.toolStripMenuItem_ClearStatusLog,
            this.toolStripMenuItem_ClearCaptureLog});
            this.EditMenuItem.Name = "EditMenuItem";
            this.EditMenuItem.Size = new System.Drawing.Size(39, 22);
            this.EditMenuItem.Text = "Edit";
            // 
            // EditGoPntsMenuItem
            // 
            this.EditGoPntsMenuItem.Name = "EditGoPntsMenuItem";
            this.EditGoPntsMenuItem.Size = new System.Drawing.Size(171, 22);
            this.EditGoPntsMenuItem.Text = "Edit GOOSE Points";
            this.EditGoPntsMenuItem.Click += new System.EventHandler(this.EditGoPntsClick);
            // 
            // toolStripMenuItem_ClearStatusLog
            // 
            this.toolStripMenuItem_ClearStatusLog.Name = "toolStripMenuItem_ClearStatusLog";
            this.toolStripMenuItem_ClearStatusLog.Size = new System.Drawing.Size(171, 22);
            this.toolStripMenuItem_ClearStatusLog.Text = "Clear Status Log";
            this.toolStripMenuItem_ClearStatusLog.Click += new System.EventHandler(this.toolStripMenuItem_ClearStatusLog_Click);
            // 
            // toolStripMenuItem_ClearCaptureLog
            // 
            this.toolStripMenuItem_ClearCaptureLog.Name = "toolStripMenuItem_ClearCaptureLog";
            this.toolStripMenuItem_ClearCaptureLog.Size = new System.Drawing.Size(171, 22);
            this.toolStripMenuItem_ClearCaptureLog.Text = "Clear Capture Log";
            this.toolStripMenuItem_ClearCaptureLog.Click += new System.EventHandler(this.toolStripMenuItem_ClearCaptureLog_Click);
            // 
            // OptionsMenuItem
            // 
            this.OptionsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuCheckbox_RecordInitialFrame,
            this.menuCheckbox_LogFrameInfo,
            this.setCheckingIntervalToolStripMenuItem});
            this.OptionsMenuItem.Name = "OptionsMenuItem";
            this.OptionsMenuItem.Size = new System.Drawing.Size(61, 22);
            this.OptionsMenuItem.Text = "Options";
            // 
            // menuCheckbox_RecordInitialFrame
            // 
            this.menuCheckbox_RecordInitialFrame.CheckOnClick = true;
            this.menuCheckbox_RecordInitialFrame.Name = "menuCheckbox_RecordInitialFrame";
            this.menuCheckbox_RecordInitialFrame.Size = new System.Drawing.Size(185, 22);
            this.menuCheckbox_RecordInitialFrame.Text = "Record Initial Frame";
            // 
            // menuCheckbox_LogFrameInfo
            // 
            this.menuCheckbox_LogFrameInfo.CheckOnClick = true;
            this.menuCheckbox_LogFrameInfo.Name = "menuCheckbox_LogFrameInfo";
            this.menuCheckbox_LogFrameInfo.Size = new System.Drawing.Size(185, 22);
            this.menuCheckbox_LogFrameInfo.Text = "Log Frame Info";
            this.menuCheckbox_LogFrameInfo.CheckedChanged += new System.EventHandler(this.menuCheckbox_LogFrameInfo_CheckedChanged);
            // 
            // setCheckingIntervalToolStripMenuItem
            // 
            this.setCheckingIntervalToolStripMenuItem.Name = "setCheckingIntervalToolStripMenuItem";
            this.setCheckingIntervalToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.setCheckingIntervalToolStripMenuItem.Text = "Set Checking Interval";
            this.setCheckingIntervalToolStripMenuItem.Click += new System.EventHandler(this.setCheckingIntervalToolStripMenuItem_Click);
            // 
            // timer_500ms
            // 
            this.timer_500ms.Interval = 500;
            this.timer_500ms.Tick += new System.EventHandler(this.timer_500ms_Tick);
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(66, 27);
            this.toolStripStatusLabel1.Text = "FIFO Usage";
            this.toolStripStatusLabel1.Visible = false;
            // 
            // MainForm
            // 
            this.AcceptButton = this.StartStopButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 456);
            this.Controls.Add(this.DevListCBox);
            this.Controls.Add(this.StartStopButton);
            this.Controls.Add(this.CapStatusStrip);
            this.Controls.Add(this.MenuStrip);
            this.Controls.Add(this.GoMsgsSplitContainer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.MenuStrip;
            this.MinimumSize = new System.Drawing.Size(396, 448);
            this.Name = "MainForm";
            this.Text = "Goose Capture";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormClosing);
            this.Load += new System.EventHandler(this.MainFormLoad);
            this.CapStatusStrip.ResumeLayout(false);
            this.CapStatusStrip.PerformLayout();
            this.contextMenuStrip_MainForm.ResumeLayout(false);
            this.GoMsgsSplitContainer.Panel1.ResumeLayout(false);
            this.GoMsgsSplitContainer.Panel1.PerformLayout();
            this.GoMsgsSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GoMsgsSplitContainer)).EndInit();
            this.GoMsgsSplitContainer.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.tabControl_GoDeviceStatus.ResumeLayout(false);
            this.tabPage_GoDeviceStatus_TextBox.ResumeLayout(false);
            this.tabPage_GoDeviceStatus_TextBox.PerformLayout();
            this.tabPage_GoDeviceStatus_DataGridView.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_GoDeviceStatus)).EndInit();
            this.MenuStrip.ResumeLayout(false);
            this.MenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip CapStatusStrip;
        private System.Windows.Forms.ToolStripStatusLabel IsRunningLabel;
        private System.Windows.Forms.Button StartStopButton;
        private System.Windows.Forms.TextBox CapMsgBox;
        private System.Windows.Forms.SplitContainer GoMsgsSplitContainer;
        private System.Windows.Forms.ComboBox DevListCBox;
        private System.Windows.Forms.MenuStrip MenuStrip;
        private System.Windows.Forms.ToolStripMenuItem FileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditGoPntsMenuItem;
        private System.Windows.Forms.TextBox ReceivedMsgBox;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Close;
        private System.Windows.Forms.ToolStripMenuItem OptionsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem menuCheckbox_RecordInitialFrame;
        private System.Windows.Forms.Timer timer_500ms;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ClearCaptureLog;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ClearStatusLog;
        private System.Windows.Forms.ToolStripMenuItem menuCheckbox_LogFrameInfo;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_Heart;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Reinitialize;
        private System.Windows.Forms.TabControl tabControl_GoDeviceStatus;
        private System.Windows.Forms.TabPage tabPage_GoDeviceStatus_TextBox;
        private System.Windows.Forms.TabPage tabPage_GoDeviceStatus_DataGridView;
        private System.Windows.Forms.DataGridView dataGridView_GoDeviceStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_MainForm;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem logFrameInfoToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem setCheckingIntervalToolStripMenuItem;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Button button_saveStatusCounter_Max;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button button_cancelStatusCounter_Max;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
    }
}
