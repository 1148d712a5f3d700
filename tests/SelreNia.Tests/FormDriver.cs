/*
 * Test harness for SelreNia's MainForm. It builds a new BIN folder under the temp directory, fills
 * it from the stubs/SelreNia samples with @BIN@ replaced by the folder's path, shows
 * MainForm.Instance and points Share.BINDir at the folder. A 50 ms WinForms timer clicks a button
 * on every other visible form, so modal dialogs that a handler opens are answered while the
 * handler is still running. Tests reach private fields and handlers by reflection through Get and
 * Call. Dispose stops the timer, closes the form, clears Share's log and trace references and
 * deletes the folder. Parallel runs are off because the form and Share are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ElmeVo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelreNia.Tests
{
  /// <summary>
  /// Opens SelreNia's MainForm on a BIN folder of its own (Recorder.inf, Setup\R01.par and the
  /// sample SCDs from stubs/SelreNia) and answers the dialogs the program shows.
  /// </summary>
  sealed class FormDriver : IDisposable
  {
    /// <summary>
    /// A fresh GUID per driver keeps each test's folder apart.
    /// </summary>
    public readonly string Bin = Path.Combine(Path.GetTempPath(), "SelreNiaTest_" + Guid.NewGuid().ToString("N"));
    public readonly string Setup;
    public readonly MainForm Form;
    readonly Timer answerer = new Timer { Interval = 50 };
    /// <summary>
    /// Text of the button clicked in dialogs; a test sets "No" to decline. FmReorderSV dialogs get
    /// OK whatever this holds.
    /// </summary>
    public string Answer = "Yes";

    public static readonly string Samples = FindSamples();

    static string FindSamples()
    {
      // Walks up from the test binaries until stubs/SelreNia exists; if no parent has it, dir
      // becomes null and the loop throws.
      var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
      while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "SelreNia"))) dir = dir.Parent;
      return Path.Combine(dir.FullName, "stubs", "SelreNia");
    }

    public FormDriver(bool withInf = true, bool withPar = true)
    {
      Setup = Path.Combine(Bin, "Setup");
      Directory.CreateDirectory(Setup);
      if (withInf)
        File.WriteAllText(Path.Combine(Bin, "Recorder.inf"), File.ReadAllText(Path.Combine(Samples, "Recorder.inf")).Replace("@BIN@", Bin));
      if (withPar)
        File.Copy(Path.Combine(Samples, "Setup", "R01.par"), Path.Combine(Setup, "R01.par"));
      // Instance is read rather than constructed; once the form is closed, a later read returns a
      // new form.
      Form = MainForm.Instance;
      Form.Show();
      Share.BINDir = Bin;
      answerer.Tick += (s, e) => AnswerDialogs();
      answerer.Start();
    }

    void AnswerDialogs()
    {
      foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
      {
        // The main form and hidden forms are skipped, so only dialogs on screen are answered.
        if (f == Form || !f.Visible) continue;
        // Ampersands are stripped so mnemonic captions like "&Yes" match.
        var button = AllControls(f).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == (f is FmReorderSV ? "OK" : Answer));
        // If no button matches, the dialog stays open until a later tick.
        button?.PerformClick();
      }
    }

    /// <summary>
    /// Depth-first walk that yields every nested control, so buttons inside panels are found.
    /// </summary>
    static System.Collections.Generic.IEnumerable<Control> AllControls(Control c)
    {
      foreach (Control child in c.Controls)
      {
        yield return child;
        foreach (Control g in AllControls(child)) yield return g;
      }
    }

    public T Get<T>(string name) => (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

    public void Call(string name)
    {
      var m = typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
      // Handlers that take parameters get the form as sender and EventArgs.Empty; parameterless
      // methods such as LoadIedNameCheckList get none.
      m.Invoke(Form, m.GetParameters().Length == 0 ? null : new object[] { Form, EventArgs.Empty });
    }

    public string Log => Get<TextBox>("textBox_Msg").Text;

    public void SelectScd(string sampleName)
    {
      string path = Path.Combine(Bin, sampleName);
      // Copies the sample into BIN so the path the form reads is inside the test folder;
      // overwriting allows the same sample to be selected twice.
      File.Copy(Path.Combine(Samples, sampleName), path, true);
      Get<TextBox>("textBox_ScdFileDir").Text = path;
      Call("LoadIedNameCheckList");
    }

    public string[] IedNames => Get<CheckedListBox>("checkedListBox_IedName").Items.Cast<string>().ToArray();

    public void CheckIeds(params string[] names)
    {
      var list = Get<CheckedListBox>("checkedListBox_IedName");
      // IndexOf returns -1 for a name not in the list, and SetItemChecked then throws.
      foreach (string n in names) list.SetItemChecked(list.Items.IndexOf(n), true);
    }

    public void Dispose()
    {
      answerer.Stop();
      if (!Form.IsDisposed) Form.Close();
      Share.LogTextBox = null;
      Share.Trace = null;
      // Delete errors are swallowed so cleanup never fails a test.
      try { Directory.Delete(Bin, true); } catch { }
    }
  }
}
