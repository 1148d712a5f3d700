using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace RaldeRia
{
    // The main program class
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Test Multiple Instance
            Process currentProcess = Process.GetCurrentProcess();
            // The application exits without a window when another process of the same name runs.
            // The list includes this process, so more than one means a duplicate.
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
            if (processes.Length > 1)
                return;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(MainForm.Instance); // create and initalize the service here!
        }
    }
}
