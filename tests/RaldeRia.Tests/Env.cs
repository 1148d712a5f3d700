using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RaldeRia;
using RaldeRia.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A recorder folder in a temporary directory: the sample Setup\R01.par, a Data folder, and the
/// Recorder.inf lines that point at them.
/// </summary>
sealed class Env : IDisposable
{
    public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
    public readonly string Root = Path.Combine(Path.GetTempPath(), "RaldeRiaTest_" + Guid.NewGuid().ToString("N"));
    public string Setup => Path.Combine(Root, "Setup");
    public string Data => Path.Combine(Root, "Data");

    public Env()
    {
        Directory.CreateDirectory(Setup);
        File.Copy(Path.Combine(BaseDir, "Sample", "R01.par"), Path.Combine(Setup, "R01.par"));
        SolmeTo.Shared.Share.IsShareAskClosing = false;
        SolmeTo.Shared.Share.LogTextBox = null;
        SolmeTo.Shared.Share.Trace = null;
    }

    public string Inf(string extra = "") =>
        $"RecID=1\nSetupPath={Setup}\nDataPath={Data}\nBINDir={Root}\nEnCW-WS=0\n{extra}";

    /// <summary>Writes Recorder.inf where MainForm looks for it: the exe folder.</summary>
    public void WriteBinInf(string text)
    {
        File.WriteAllText(Path.Combine(BaseDir, "Recorder.inf"), text);
        foreach (string f in Directory.GetFiles(BaseDir, "*.hcmd")) File.Delete(f);
    }

    /// <summary>The window, shown by Start.</summary>
    public MainForm Form { get; private set; }

    /// <summary>Writes Recorder.inf and shows the window; its Load initializes the service.</summary>
    public MainForm Start(string inf)
    {
        WriteBinInf(inf);
        Form = MainForm.Instance;
        Form.Show();
        Application.DoEvents();
        return Form;
    }

    /// <summary>A MainService initialized on this folder's Recorder.inf (inf, else Inf()).</summary>
    public MainService Service(string inf = null)
    {
        SolmeTo.Shared.Share.BINDir = Root;
        File.WriteAllText(Path.Combine(Root, "Recorder.inf"), inf ?? Inf());
        MainService service = new MainService();
        Assert.Equal(0, service.Initialize());
        return service;
    }

    /// <summary>The window's daily task at tNow, as its timer calls it in the 5 o'clock hour.</summary>
    public void DailyTask(DateTime tNow) =>
        Assert.True((bool)typeof(MainForm).GetMethod("TaskEveryDay", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { tNow }));

    public void Dispose()
    {
        if (Form != null && !Form.IsDisposed) Form.Close();
        try { Directory.Delete(Root, true); } catch { }
    }

    // Private members of the window, reached the way its own events reach them.
    public static T Get<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    public static void Set(object o, string name, object value) =>
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

    public static void Click(object o, string handler) =>
        o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, EventArgs.Empty });

    public static string Log(Form f) => Get<TextBox>(f, "textBox_Msg").Text;
}
