/*
 * Entry point: turns on visual styles and GDI+ text defaults, then runs MainForm.Instance until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace GooseCap
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(MainForm.Instance);
        }
    }
}
