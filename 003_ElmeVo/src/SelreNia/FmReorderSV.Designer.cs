using System.ComponentModel;
using System.Windows.Forms;
namespace SelreNia
{
    partial class FmReorderSV
    {
        private IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewTextBoxColumn Column1_Chassis;
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewTextBoxColumn Column2_SV;
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FmReorderSV));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.button_OK = new System.Windows.Forms.Button();
            this.dataGridView_ReorderSV = new System.Windows.Forms.DataGridView();
            Column1_Chassis = new System.Windows.Forms.DataGridViewTextBoxColumn();
            Column2_SV = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.statusStrip_FmReorderSV = new System.Windows.Forms.StatusStrip();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_ReorderSV)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Controls.Add(this.button_OK, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.dataGridView_ReorderSV, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.statusStrip_FmReorderSV, 1, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(578, 378);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(3, 348);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 1;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // dataGridView_ReorderSV
            // 
            this.dataGridView_ReorderSV.AllowDrop = true;
            this.dataGridView_ReorderSV.AllowUserToAddRows = false;
            this.dataGridView_ReorderSV.AllowUserToDeleteRows = false;
            this.dataGridView_ReorderSV.AllowUserToResizeRows = false;
            this.dataGridView_ReorderSV.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView_ReorderSV.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView_ReorderSV.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_ReorderSV.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            Column1_Chassis,
            Column2_SV});
            this.tableLayoutPanel1.SetColumnSpan(this.dataGridView_ReorderSV, 2);
            this.dataGridView_ReorderSV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView_ReorderSV.Location = new System.Drawing.Point(3, 28);
            this.dataGridView_ReorderSV.MultiSelect = false;
            this.dataGridView_ReorderSV.Name = "dataGridView_ReorderSV";
            this.dataGridView_ReorderSV.ReadOnly = true;
            this.dataGridView_ReorderSV.RowHeadersVisible = false;
            this.dataGridView_ReorderSV.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.dataGridView_ReorderSV.Size = new System.Drawing.Size(572, 314);
            this.dataGridView_ReorderSV.TabIndex = 2;
            this.dataGridView_ReorderSV.DragDrop += new System.Windows.Forms.DragEventHandler(this.dataGridView_ReorderSV_DragDrop);
            this.dataGridView_ReorderSV.DragOver += new System.Windows.Forms.DragEventHandler(this.dataGridView_ReorderSV_DragOver);
            this.dataGridView_ReorderSV.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGridView_ReorderSV_MouseDown);
            // 
            // Column1_Chassis
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            Column1_Chassis.DefaultCellStyle = dataGridViewCellStyle1;
            Column1_Chassis.Frozen = true;
            Column1_Chassis.HeaderText = "Chassis";
            Column1_Chassis.Name = "Column1_Chassis";
            Column1_Chassis.ReadOnly = true;
            Column1_Chassis.Width = 68;
            // 
            // Column2_SV
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            Column2_SV.DefaultCellStyle = dataGridViewCellStyle2;
            Column2_SV.HeaderText = "SV Stream";
            Column2_SV.MinimumWidth = 100;
            Column2_SV.Name = "Column2_SV";
            Column2_SV.ReadOnly = true;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft YaHei", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(3, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(289, 17);
            this.label1.TabIndex = 3;
            this.label1.Text = "Drag and drop SV streams to rearrange them.";
            // 
            // statusStrip_FmReorderSV
            // 
            this.statusStrip_FmReorderSV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statusStrip_FmReorderSV.Location = new System.Drawing.Point(548, 345);
            this.statusStrip_FmReorderSV.Name = "statusStrip_FmReorderSV";
            this.statusStrip_FmReorderSV.Size = new System.Drawing.Size(30, 33);
            this.statusStrip_FmReorderSV.TabIndex = 4;
            // 
            // FmReorderSV
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(578, 378);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(450, 240);
            this.Name = "FmReorderSV";
            this.Text = "Rearrange SV Stream";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FmReorderSV_FormClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_ReorderSV)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
