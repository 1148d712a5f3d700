/*
 * A modal dialog with two date pickers and OK/Cancel buttons. The caller reads StartDate and
 * EndDate after ShowDialog returns OK. The two dates are returned as picked and are not compared
 * with each other.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RaldeRia.UI;

/// <summary>
/// Asks for the first and last day of a PQ flag summary. OK gives DialogResult.OK.
/// </summary>
public class DateRangeSelectionForm : Form
{
    private readonly DateTimePicker dateTimePicker_Start;
    private readonly DateTimePicker dateTimePicker_End;

    /// <summary>
    /// .Date drops any time of day the picker holds, so both bounds are midnight values.
    /// </summary>
    public DateTime StartDate => dateTimePicker_Start.Value.Date;
    public DateTime EndDate => dateTimePicker_End.Value.Date;

    public DateRangeSelectionForm()
    {
        // The range offered first is the last seven full days, ending yesterday.
        DateTime yesterday = DateTime.Today.AddDays(-1);
        // If today is the 10th, yesterday is the 9th, so the start is the 3rd and the end the 9th.
        // That is seven days, both ends included.
        dateTimePicker_Start = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(90, 12), Width = 120, Value = yesterday.AddDays(-6) };
        dateTimePicker_End = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(90, 42), Width = 120, Value = yesterday };
        // Setting DialogResult on the buttons makes a click close a modal dialog with that result,
        // so no click handlers are needed.
        Button buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(54, 80), Size = new Size(75, 23) };
        Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(135, 80), Size = new Size(75, 23) };

        ClientSize = new Size(224, 116);
        Controls.Add(new Label { Text = "Start date:", Location = new Point(12, 15), AutoSize = true });
        Controls.Add(new Label { Text = "End date:", Location = new Point(12, 45), AutoSize = true });
        Controls.Add(dateTimePicker_Start);
        Controls.Add(dateTimePicker_End);
        Controls.Add(buttonOk);
        Controls.Add(buttonCancel);
        // Enter then presses OK and Esc presses Cancel.
        AcceptButton = buttonOk;
        CancelButton = buttonCancel;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        // CenterParent takes effect when the dialog is shown with ShowDialog over an owner.
        StartPosition = FormStartPosition.CenterParent;
        Text = "PQ Flag Summary Range";
    }
}
