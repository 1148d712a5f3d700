using System;
using System.Windows.Forms;

namespace SelreNia
{
  partial class MainForm
  {
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    ///  Clean up any resources being used.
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

    #region Windows Form Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.openFileDialog_SelectSCD = new System.Windows.Forms.OpenFileDialog();
      this.textBox_ScdFileDir = new System.Windows.Forms.TextBox();
      this.button_Start = new System.Windows.Forms.Button();
      this.textBox_Msg = new System.Windows.Forms.TextBox();
      this.button_ClearLog = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      this.checkedListBox_IedName = new System.Windows.Forms.CheckedListBox();
      this.menuStrip1 = new System.Windows.Forms.MenuStrip();
      this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.checkBox_SelGooseTransMethod = new System.Windows.Forms.ToolStripMenuItem();
      this.statusStrip_MainForm = new System.Windows.Forms.StatusStrip();
      this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
      this.label2 = new System.Windows.Forms.Label();
      this.comboBox_TranslateFor = new System.Windows.Forms.ComboBox();
      this.button_SelectSCD = new System.Windows.Forms.Button();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.timer_GetTcmd = new System.Windows.Forms.Timer(this.components);
      this.tableLayoutPanel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.menuStrip1.SuspendLayout();
      this.tableLayoutPanel3.SuspendLayout();
      this.SuspendLayout();
      // 
      // textBox_ScdFileDir
      // 
      this.textBox_ScdFileDir.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tableLayoutPanel1.SetColumnSpan(this.textBox_ScdFileDir, 2);
      this.textBox_ScdFileDir.Dock = System.Windows.Forms.DockStyle.Fill;
      this.textBox_ScdFileDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.textBox_ScdFileDir.Location = new System.Drawing.Point(6, 28);
      this.textBox_ScdFileDir.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
      this.textBox_ScdFileDir.Name = "textBox_ScdFileDir";
      this.textBox_ScdFileDir.ReadOnly = true;
      this.textBox_ScdFileDir.Size = new System.Drawing.Size(501, 20);
      this.textBox_ScdFileDir.TabIndex = 1;
      this.textBox_ScdFileDir.Text = "Please select an SCD File";
      // 
      // button_Start
      // 
      this.button_Start.Dock = System.Windows.Forms.DockStyle.Fill;
      this.button_Start.Location = new System.Drawing.Point(3, 382);
      this.button_Start.Name = "button_Start";
      this.button_Start.Size = new System.Drawing.Size(63, 23);
      this.button_Start.TabIndex = 3;
      this.button_Start.Text = "Start";
      this.button_Start.UseVisualStyleBackColor = true;
      this.button_Start.Click += new System.EventHandler(this.button_Start_Click);
      // 
      // textBox_Msg
      // 
      this.textBox_Msg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.textBox_Msg.Cursor = System.Windows.Forms.Cursors.IBeam;
      this.textBox_Msg.Dock = System.Windows.Forms.DockStyle.Fill;
      this.textBox_Msg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.textBox_Msg.Location = new System.Drawing.Point(0, 0);
      this.textBox_Msg.Margin = new System.Windows.Forms.Padding(0);
      this.textBox_Msg.Multiline = true;
      this.textBox_Msg.Name = "textBox_Msg";
      this.textBox_Msg.ReadOnly = true;
      this.textBox_Msg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.textBox_Msg.Size = new System.Drawing.Size(593, 198);
      this.textBox_Msg.TabIndex = 4;
      // 
      // button_ClearLog
      // 
      this.button_ClearLog.Dock = System.Windows.Forms.DockStyle.Fill;
      this.button_ClearLog.Location = new System.Drawing.Point(516, 382);
      this.button_ClearLog.Name = "button_ClearLog";
      this.button_ClearLog.Size = new System.Drawing.Size(63, 23);
      this.button_ClearLog.TabIndex = 5;
      this.button_ClearLog.Text = "Clear Log";
      this.button_ClearLog.UseVisualStyleBackColor = true;
      this.button_ClearLog.Click += new System.EventHandler(this.button_ClearLog_Click);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.BackColor = System.Drawing.SystemColors.Control;
      this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.label1.Location = new System.Drawing.Point(1, 1);
      this.label1.Margin = new System.Windows.Forms.Padding(0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(63, 116);
      this.label1.TabIndex = 6;
      this.label1.Text = "Select IED Name(s):";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.ColumnCount = 4;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 69F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 69F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 17F));
      this.tableLayoutPanel1.Controls.Add(this.button_ClearLog, 2, 3);
      this.tableLayoutPanel1.Controls.Add(this.textBox_ScdFileDir, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.button_Start, 0, 3);
      this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 2);
      this.tableLayoutPanel1.Controls.Add(this.menuStrip1, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.statusStrip_MainForm, 3, 3);
      this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 1, 3);
      this.tableLayoutPanel1.Controls.Add(this.button_SelectSCD, 2, 1);
      this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 4;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 29F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 29F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableLayoutPanel1.Size = new System.Drawing.Size(599, 408);
      this.tableLayoutPanel1.TabIndex = 7;
      // 
      // splitContainer1
      // 
      this.splitContainer1.BackColor = System.Drawing.SystemColors.Control;
      this.tableLayoutPanel1.SetColumnSpan(this.splitContainer1, 4);
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(3, 56);
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel2);
      this.splitContainer1.Panel1MinSize = 65;
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.textBox_Msg);
      this.splitContainer1.Panel2MinSize = 65;
      this.splitContainer1.Size = new System.Drawing.Size(593, 320);
      this.splitContainer1.SplitterDistance = 118;
      this.splitContainer1.TabIndex = 6;
      // 
      // tableLayoutPanel2
      // 
      this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tableLayoutPanel2.BackColor = System.Drawing.SystemColors.Window;
      this.tableLayoutPanel2.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
      this.tableLayoutPanel2.ColumnCount = 2;
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 63F));
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableLayoutPanel2.Controls.Add(this.checkedListBox_IedName, 1, 0);
      this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
      this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      this.tableLayoutPanel2.RowCount = 1;
      this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel2.Size = new System.Drawing.Size(593, 118);
      this.tableLayoutPanel2.TabIndex = 0;
      // 
      // checkedListBox_IedName
      // 
      this.checkedListBox_IedName.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.checkedListBox_IedName.CheckOnClick = true;
      this.checkedListBox_IedName.Dock = System.Windows.Forms.DockStyle.Fill;
      this.checkedListBox_IedName.FormattingEnabled = true;
      this.checkedListBox_IedName.HorizontalScrollbar = true;
      this.checkedListBox_IedName.Location = new System.Drawing.Point(70, 4);
      this.checkedListBox_IedName.Margin = new System.Windows.Forms.Padding(5, 3, 0, 3);
      this.checkedListBox_IedName.Name = "checkedListBox_IedName";
      this.checkedListBox_IedName.Size = new System.Drawing.Size(522, 110);
      this.checkedListBox_IedName.TabIndex = 7;
      // 
      // menuStrip1
      // 
      this.tableLayoutPanel1.SetColumnSpan(this.menuStrip1, 4);
      this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(2, 2, 0, 0);
      this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.optionsToolStripMenuItem});
      this.menuStrip1.Location = new System.Drawing.Point(0, 0);
      this.menuStrip1.Name = "menuStrip1";
      this.menuStrip1.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
      this.menuStrip1.Size = new System.Drawing.Size(599, 24);
      this.menuStrip1.TabIndex = 10;
      this.menuStrip1.Text = "menuStrip1";
      // 
      // fileToolStripMenuItem
      // 
      this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem});
      this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
      this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 24);
      this.fileToolStripMenuItem.Text = "File";
      // 
      // openToolStripMenuItem
      // 
      this.openToolStripMenuItem.Name = "openToolStripMenuItem";
      this.openToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
      this.openToolStripMenuItem.Text = "Select SCD";
      this.openToolStripMenuItem.Click += new System.EventHandler(this.button_SelectSCD_Click);
      // 
      // optionsToolStripMenuItem
      // 
      this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.checkBox_SelGooseTransMethod});
      this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
      this.optionsToolStripMenuItem.Size = new System.Drawing.Size(61, 24);
      this.optionsToolStripMenuItem.Text = "Options";
      // 
      // checkBox_SelGooseTransMethod
      // 
      this.checkBox_SelGooseTransMethod.CheckOnClick = true;
      this.checkBox_SelGooseTransMethod.Name = "checkBox_SelGooseTransMethod";
      this.checkBox_SelGooseTransMethod.Size = new System.Drawing.Size(222, 22);
      this.checkBox_SelGooseTransMethod.Text = "Use as SEL Goose Subscriber";
      this.checkBox_SelGooseTransMethod.CheckedChanged += new System.EventHandler(this.checkBox_SelGooseTransMethod_CheckedChanged);
      // 
      // statusStrip_MainForm
      // 
      this.statusStrip_MainForm.Dock = System.Windows.Forms.DockStyle.Fill;
      this.statusStrip_MainForm.Location = new System.Drawing.Point(582, 379);
      this.statusStrip_MainForm.Name = "statusStrip_MainForm";
      this.statusStrip_MainForm.Size = new System.Drawing.Size(17, 29);
      this.statusStrip_MainForm.TabIndex = 7;
      this.statusStrip_MainForm.Text = "statusStrip1";
      // 
      // tableLayoutPanel3
      // 
      this.tableLayoutPanel3.ColumnCount = 2;
      this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
      this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel3.Controls.Add(this.label2, 0, 0);
      this.tableLayoutPanel3.Controls.Add(this.comboBox_TranslateFor, 1, 0);
      this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel3.Location = new System.Drawing.Point(69, 379);
      this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
      this.tableLayoutPanel3.Name = "tableLayoutPanel3";
      this.tableLayoutPanel3.RowCount = 1;
      this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel3.Size = new System.Drawing.Size(444, 29);
      this.tableLayoutPanel3.TabIndex = 8;
      // 
      // label2
      // 
      this.label2.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(25, 8);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(72, 13);
      this.label2.TabIndex = 0;
      this.label2.Text = "Translate For:";
      // 
      // comboBox_TranslateFor
      // 
      this.comboBox_TranslateFor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBox_TranslateFor.FormattingEnabled = true;
      this.comboBox_TranslateFor.Items.AddRange(new object[] {
            "Goose and SV",
            "Goose Only",
            "SV Only"});
      this.comboBox_TranslateFor.Location = new System.Drawing.Point(103, 3);
      this.comboBox_TranslateFor.Name = "comboBox_TranslateFor";
      this.comboBox_TranslateFor.Size = new System.Drawing.Size(121, 21);
      this.comboBox_TranslateFor.TabIndex = 1;
      // 
      // button_SelectSCD
      // 
      this.tableLayoutPanel1.SetColumnSpan(this.button_SelectSCD, 2);
      this.button_SelectSCD.Location = new System.Drawing.Point(516, 27);
      this.button_SelectSCD.Name = "button_SelectSCD";
      this.button_SelectSCD.Size = new System.Drawing.Size(75, 23);
      this.button_SelectSCD.TabIndex = 11;
      this.button_SelectSCD.Text = "Select SCD";
      this.button_SelectSCD.UseVisualStyleBackColor = true;
      this.button_SelectSCD.Click += new System.EventHandler(this.button_SelectSCD_Click);
      // 
      // splitter1
      // 
      this.splitter1.Location = new System.Drawing.Point(0, 0);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(3, 408);
      this.splitter1.TabIndex = 8;
      this.splitter1.TabStop = false;
      // 
      // timer_GetTcmd
      // 
      this.timer_GetTcmd.Interval = 2500;
      this.timer_GetTcmd.Tick += new System.EventHandler(this.timer_GetTcmd_Tick);
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(599, 408);
      this.Controls.Add(this.splitter1);
      this.Controls.Add(this.tableLayoutPanel1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MainMenuStrip = this.menuStrip1;
      this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
      this.MinimumSize = new System.Drawing.Size(450, 240);
      this.Name = "MainForm";
      this.Text = "APP 618Translator";
      this.Load += new System.EventHandler(this.MainForm_Load);
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.Panel2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      this.tableLayoutPanel2.ResumeLayout(false);
      this.tableLayoutPanel2.PerformLayout();
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      this.tableLayoutPanel3.ResumeLayout(false);
      this.tableLayoutPanel3.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
    private OpenFileDialog openFileDialog_SelectSCD;
    private TextBox textBox_ScdFileDir;
    private Button button_Start;
    private TextBox textBox_Msg;
    private Button button_ClearLog;
    private Label label1;
    private TableLayoutPanel tableLayoutPanel1;
    private SplitContainer splitContainer1;
    private TableLayoutPanel tableLayoutPanel2;
    private CheckedListBox checkedListBox_IedName;
    private Splitter splitter1;
    private Timer timer_GetTcmd;
    private StatusStrip statusStrip_MainForm;
    private TableLayoutPanel tableLayoutPanel3;
    private Label label2;
    private ComboBox comboBox_TranslateFor;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem fileToolStripMenuItem;
    private Button button_SelectSCD;
    private ToolStripMenuItem optionsToolStripMenuItem;
    private ToolStripMenuItem openToolStripMenuItem;
    private ToolStripMenuItem checkBox_SelGooseTransMethod;
  }
}
