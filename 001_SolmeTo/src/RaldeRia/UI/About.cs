/*
 * Builds a small fixed-size About dialog with a centred text label and an OK button. OK and a
 * close by the user only hide the window, so the same instance can be shown again.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RaldeRia.UI;

/// <summary>
/// The Help > About window. MainForm keeps one instance for the whole run, so closing it only
/// hides it.
/// </summary>
public class About : Form
{
    public About()
    {
        Label label = new Label
        {
            Text = "APP Recorder Helper\r\nAppHelper V3.4.8",
            Font = new Font("Microsoft Sans Serif", 9.75F),
            TextAlign = ContentAlignment.MiddleCenter,
            Location = new Point(12, 12),
            Size = new Size(276, 60)
        };
        Button buttonOk = new Button { Text = "OK", Location = new Point(112, 84), Size = new Size(75, 23) };
        buttonOk.Click += (_, _) => Hide();

        ClientSize = new Size(300, 120);
        Controls.Add(label);
        Controls.Add(buttonOk);
        AcceptButton = buttonOk;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        Text = "About";
        FormClosing += (_, e) =>
        {
            // Only a close by the user becomes a hide. Closes for application exit, owner close or
            // Windows shutdown go through, so this form never holds up the exit.
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            Hide();
        };
    }
}
