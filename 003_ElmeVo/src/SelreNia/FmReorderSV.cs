/*
 * Shows a dialog where the user drags SV streams onto fixed chassis slots. The constructor builds
 * one grid row per slot, with the slot label in column 0 and the stream text in column 1. Each
 * drag moves a row and makes the same move in SvIndexArray, then rewrites the labels so they stay
 * tied to row position. Clicking OK sets IsOkClicked before the form closes. Any other close asks
 * the user to confirm.
 */
using CyleLio;
using ValviTor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace SelreNia
{
    public partial class FmReorderSV : Form
    {
        private TableLayoutPanel tableLayoutPanel1;
        private Button button_OK;
        private DataGridView dataGridView_ReorderSV;
        private Label label1;
        /// <summary>
        /// Entry i is the original row index of the stream now shown at row i.
        /// </summary>
        public List<int> SvIndexArray = new List<int>();
        public bool IsOkClicked = false;
        private int previousIndex = -1;
        List<string> chassis = new List<string>();
        /// <summary>
        /// Ends as the total row count, which DragDrop uses to relabel every row.
        /// </summary>
        int row_i = 0;
        private StatusStrip statusStrip_FmReorderSV;

        public FmReorderSV(string[] SVID, string[] SVDesc, SChassisRec[] c, int nSV)
        {
            // Clamping keeps SVID[row_i] in range for the rows built below.
            if (nSV > SVID.Length) nSV = SVID.Length;

            InitializeComponent();
            statusStrip_FmReorderSV.BackColor = statusStrip_FmReorderSV.BackColor;

            SvIndexArray = new List<int>(nSV);
            // Only GPU chassis give slots. Chassis index 1 with Sv index 0 is labelled "C2S1".
            // Slots past nSV get empty stream text.
            for (int chassisNo = 0; chassisNo < c.Length; chassisNo++)
            {
                if (c[chassisNo].IsGPU)
                {
                    for (int svNo = 0; svNo < c[chassisNo].Sv.Count; svNo++, row_i++)
                    {
                        SvIndexArray.Add(row_i);
                        chassis.Add($"C{chassisNo + 1}S{svNo + 1}");
                        if (row_i < nSV)
                        {
                            dataGridView_ReorderSV.Rows.Add(new object[] { chassis[row_i], $"{SVID[row_i]}, {SVDesc[row_i]}" });
                        }
                        else
                        {
                            dataGridView_ReorderSV.Rows.Add(new object[] { chassis[row_i], "" });
                        }
                    }
                }
            }
            // Streams left over after all slots are filled get "Ignore" rows. For example, 3 slots
            // and nSV 5 give rows 3 and 4.
            for (; row_i < nSV; row_i++)
            {
                SvIndexArray.Add(row_i);
                chassis.Add("Ignore");
                dataGridView_ReorderSV.Rows.Add(new object[] { chassis[row_i], $"{SVID[row_i]}, {SVDesc[row_i]}" });
            }

            dataGridView_ReorderSV.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dataGridView_ReorderSV.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
        }


        private void dataGridView_ReorderSV_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var hit = dataGridView_ReorderSV.HitTest(e.X, e.Y);
                // A drag starts only from the stream column, never from the chassis label.
                if (hit.RowIndex >= 0 && hit.ColumnIndex > 0)
                {
                    previousIndex = hit.RowIndex;
                    dataGridView_ReorderSV.DoDragDrop(dataGridView_ReorderSV.Rows[previousIndex], DragDropEffects.Move);
                }
            }
        }

        private void dataGridView_ReorderSV_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        private void dataGridView_ReorderSV_DragDrop(object sender, DragEventArgs e)
        {
            Point p = dataGridView_ReorderSV.PointToClient(new Point(e.X, e.Y));
            int targetIndex = dataGridView_ReorderSV.HitTest(p.X, p.Y).RowIndex;

            // A drop outside any row, or on the source row, changes nothing.
            if (targetIndex >= 0 && targetIndex != previousIndex)
            {
                DataGridViewRow row = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                dataGridView_ReorderSV.Rows.RemoveAt(previousIndex);
                dataGridView_ReorderSV.Rows.Insert(targetIndex, row);
                // Dragging row 0 to row 2 turns [0,1,2,3] into [1,2,0,3].
                int tmp = SvIndexArray[previousIndex];
                SvIndexArray.RemoveAt(previousIndex);
                SvIndexArray.Insert(targetIndex, tmp);
                // Moving the row also carried its label, so labels are restored by position.
                for (int i = 0; i < row_i; i++) dataGridView_ReorderSV.Rows[i].Cells[0].Value = chassis[i];

                // Delay the setting of CurrentCell to allow selection to update first
                this.BeginInvoke(new Action(() => dataGridView_ReorderSV.CurrentCell = dataGridView_ReorderSV.Rows[targetIndex].Cells[1]));
            }
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // The flag is set first so FormClosing skips the prompt.
            IsOkClicked = true; Close();
        }

        private void FmReorderSV_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (IsOkClicked) return;
            DialogResult result = MessageBox.Show($"Cancel the translation process?", "Message", MessageBoxButtons.YesNo, MessageBoxIcon.None);
            // Answering Yes closes the form with IsOkClicked still false.
            if (result == DialogResult.No) { e.Cancel = true; }
        }
    }
}
