namespace GooseCap
{
    partial class PntEditForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PntEditForm));
            this.MenuStrip = new System.Windows.Forms.MenuStrip();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cancelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.DevMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AddDevMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RemDevMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DupDevMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TabDevices = new System.Windows.Forms.TabControl();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.comboBox_SelectDevice = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.printPreviewDialog1 = new System.Windows.Forms.PrintPreviewDialog();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.MenuStrip.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // MenuStrip
            // 
            this.MenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripMenuItem,
            this.cancelToolStripMenuItem,
            this.toolStripMenuItem2,
            this.DevMenuItem,
            this.toolStripMenuItem3,
            this.printToolStripMenuItem});
            this.MenuStrip.Location = new System.Drawing.Point(0, 0);
            this.MenuStrip.Name = "MenuStrip";
            this.MenuStrip.ShowItemToolTips = true;
            this.MenuStrip.Size = new System.Drawing.Size(784, 24);
            this.MenuStrip.TabIndex = 0;
            this.MenuStrip.Text = "menuStrip1";
            this.MenuStrip.Click += new System.EventHandler(this.MenuStrip_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(43, 20);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.SaveBtnClick);
            // 
            // cancelToolStripMenuItem
            // 
            this.cancelToolStripMenuItem.Name = "cancelToolStripMenuItem";
            this.cancelToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
            this.cancelToolStripMenuItem.Text = "Cancel";
            this.cancelToolStripMenuItem.Click += new System.EventHandler(this.CancelClick);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Enabled = false;
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(22, 20);
            this.toolStripMenuItem2.Text = "|";
            // 
            // DevMenuItem
            // 
            this.DevMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddDevMenuItem,
            this.RemDevMenuItem,
            this.DupDevMenuItem});
            this.DevMenuItem.Name = "DevMenuItem";
            this.DevMenuItem.Size = new System.Drawing.Size(63, 20);
            this.DevMenuItem.Text = "Device...";
            // 
            // AddDevMenuItem
            // 
            this.AddDevMenuItem.Name = "AddDevMenuItem";
            this.AddDevMenuItem.Size = new System.Drawing.Size(162, 22);
            this.AddDevMenuItem.Text = "Add Device";
            this.AddDevMenuItem.Click += new System.EventHandler(this.AddDeviceClick);
            // 
            // RemDevMenuItem
            // 
            this.RemDevMenuItem.Name = "RemDevMenuItem";
            this.RemDevMenuItem.Size = new System.Drawing.Size(162, 22);
            this.RemDevMenuItem.Text = "Remove Device";
            this.RemDevMenuItem.Click += new System.EventHandler(this.RemoveDeviceClick);
            // 
            // DupDevMenuItem
            // 
            this.DupDevMenuItem.Name = "DupDevMenuItem";
            this.DupDevMenuItem.Size = new System.Drawing.Size(162, 22);
            this.DupDevMenuItem.Text = "Duplicate Device";
            this.DupDevMenuItem.Click += new System.EventHandler(this.DuplicateDeviceClick);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Enabled = false;
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(22, 20);
            this.toolStripMenuItem3.Text = "|";
            this.toolStripMenuItem3.Visible = false;
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Size = new System.Drawing.Size(53, 20);
            this.printToolStripMenuItem.Text = "Print...";
            this.printToolStripMenuItem.Visible = false;
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // TabDevices
            // 
            this.TabDevices.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.tableLayoutPanel1.SetColumnSpan(this.TabDevices, 2);
            this.TabDevices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabDevices.ItemSize = new System.Drawing.Size(0, 1);
            this.TabDevices.Location = new System.Drawing.Point(0, 25);
            this.TabDevices.Margin = new System.Windows.Forms.Padding(0);
            this.TabDevices.Name = "TabDevices";
            this.TabDevices.Padding = new System.Drawing.Point(6, 0);
            this.TabDevices.SelectedIndex = 0;
            this.TabDevices.Size = new System.Drawing.Size(784, 380);
            this.TabDevices.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.TabDevices.TabIndex = 1;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 69F));
            this.tableLayoutPanel1.Controls.Add(this.TabDevices, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_SelectDevice, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 24);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(784, 437);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // comboBox_SelectDevice
            // 
            this.comboBox_SelectDevice.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.comboBox_SelectDevice.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.comboBox_SelectDevice.BackColor = System.Drawing.SystemColors.Window;
            this.tableLayoutPanel1.SetColumnSpan(this.comboBox_SelectDevice, 2);
            this.comboBox_SelectDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBox_SelectDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_SelectDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBox_SelectDevice.FormattingEnabled = true;
            this.comboBox_SelectDevice.ItemHeight = 13;
            this.comboBox_SelectDevice.Location = new System.Drawing.Point(6, 0);
            this.comboBox_SelectDevice.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.comboBox_SelectDevice.Name = "comboBox_SelectDevice";
            this.comboBox_SelectDevice.Size = new System.Drawing.Size(772, 21);
            this.comboBox_SelectDevice.TabIndex = 3;
            this.comboBox_SelectDevice.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectDevice_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 405);
            this.label1.Margin = new System.Windows.Forms.Padding(8, 0, 3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(704, 29);
            this.label1.TabIndex = 4;
            this.label1.Text = "Off = Open, On = Close\r\nBoolean: 0 = Off, 1 = On;    Double Point Status (DPS): 0 = Intermediate, 1 = Off, 2 = On, 3 = Bad";
            // 
            // printPreviewDialog1
            // 
            this.printPreviewDialog1.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.printPreviewDialog1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.printPreviewDialog1.ClientSize = new System.Drawing.Size(400, 300);
            this.printPreviewDialog1.Document = this.printDocument1;
            this.printPreviewDialog1.Enabled = true;
            this.printPreviewDialog1.Icon = ((System.Drawing.Icon)(resources.GetObject("printPreviewDialog1.Icon")));
            this.printPreviewDialog1.Name = "printPreviewDialog1";
            this.printPreviewDialog1.UseAntiAlias = true;
            this.printPreviewDialog1.Visible = false;
            // 
            // printDocument1
            // 
            this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
            // 
            // printDialog1
            // 
            this.printDialog1.Document = this.printDocument1;
            this.printDialog1.UseEXDialog = true;
            // 
            // PntEditForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 461);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.MenuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.MenuStrip;
            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "PntEditForm";
            this.Text = "Edit GOOSE Points";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PntEditFormClosing);
            this.Load += new System.EventHandler(this.PntEditFormLoad);
            this.MenuStrip.ResumeLayout(false);
            this.MenuStrip.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.MenuStrip MenuStrip;
		private System.Windows.Forms.ToolStripMenuItem DevMenuItem;
		private System.Windows.Forms.ToolStripMenuItem AddDevMenuItem;
		private System.Windows.Forms.ToolStripMenuItem RemDevMenuItem;
		private System.Windows.Forms.ToolStripMenuItem DupDevMenuItem;
		private System.Windows.Forms.TabControl TabDevices;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		public System.Windows.Forms.ComboBox comboBox_SelectDevice;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cancelToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
		private System.Windows.Forms.PrintPreviewDialog printPreviewDialog1;
		private System.Drawing.Printing.PrintDocument printDocument1;
		private System.Windows.Forms.PrintDialog printDialog1;
		private System.Windows.Forms.Label label1;
	}
}
