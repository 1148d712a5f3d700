using System;
using System.Drawing;
using System.Windows.Forms;
using SolmeTo.Recorder.Comm.SFTP;

namespace RaldeRia.UI;

/// <summary>
/// Shows the SFTP server log and follows it while open. MainForm keeps one instance for the whole
/// run, so closing it only hides it.
/// </summary>
public class SftpLogForm : Form
{
    private readonly TextBox textBox_Log;

    public SftpLogForm()
    {
        textBox_Log = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Font = new Font(FontFamily.GenericMonospace, 8.25F)
        };
        ClientSize = new Size(640, 360);
        Controls.Add(textBox_Log);
        Text = "SFTP Log";
        ShowInTaskbar = false;

        // The whole log is reloaded each time the window is shown; lines added while it is
        // hidden are picked up then.
        VisibleChanged += (_, _) =>
        {
            if (Visible) ShowLog(SftpLog.Text);
        };
        FormClosing += (_, e) =>
        {
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            Hide();
        };
        SftpLog.LineAdded += SftpLog_LineAdded;
    }

    /// <summary>
    /// Raised by SftpLog on the server's threads; the text box is changed on the UI thread. An
    /// empty line means the log was cleared.
    /// </summary>
    private void SftpLog_LineAdded(object sender, SftpLogEventArgs e)
    {
        if (!IsHandleCreated || IsDisposed) return;
        BeginInvoke((Action)(() =>
        {
            if (!Visible) return;
            if (e.Line.Length == 0)
                textBox_Log.Clear();
            else
                textBox_Log.AppendText((textBox_Log.TextLength > 0 ? Environment.NewLine : "") + e.Line);
        }));
    }

    private void ShowLog(string text)
    {
        textBox_Log.Text = text;
        textBox_Log.SelectionStart = textBox_Log.TextLength;
        textBox_Log.ScrollToCaret();
    }
}
