/*
 * Builds the harness the GooseCap tests share: Rig copies the sample input into a new temporary
 * BIN folder, points the static Share settings and MainForm's private statics at it, and starts
 * MainForm there through the reflection helpers in Priv. Tests then hand frames built by Goose to
 * the form's packet-arrival handler with Feed, run its UI-side processing with Pump and Tick, and
 * read back the gser files, command files and message boxes. Answer closes modal dialogs from a
 * timer while a test's call waits on them. Dispose stops a running capture, disposes the form,
 * clears its OpenMainForm static and the shared log box, and then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using GooseCap;
using QuaneBex;
using SharpPcap;
using SharpPcap.LibPcap;
using SolmeTo.Shared;
using Xunit;

namespace GooseCap.Tests
{
    // MainForm keeps its state in statics and one instance: the tests run one at a time.
    [CollectionDefinition("GooseCap", DisableParallelization = true)]
    public class GooseCapCollection { }

    static class Priv
    {
        /// <summary>
        /// Public and non-public, instance and static, so one lookup reaches private fields and
        /// methods of either kind.
        /// </summary>
        const BindingFlags F = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static object Call(object o, string name, params object[] args)
        {
            // Passing a Type addresses its static members and invokes with a null target; any
            // other object is searched by its runtime type.
            var t = o as Type ?? o.GetType();
            // Unwrapping TargetInvocationException lets a test assert on the exception the member
            // itself threw.
            try { return t.GetMethod(name, F).Invoke(o is Type ? null : o, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static T Get<T>(object o, string name)
        {
            var t = o as Type ?? o.GetType();
            return (T)t.GetField(name, F).GetValue(o is Type ? null : o);
        }

        public static void Set(object o, string name, object value)
        {
            var t = o as Type ?? o.GetType();
            var f = t.GetField(name, F);
            // A string given for an enum field is parsed by name, so callers write "NONE" or
            // "CLOS" without naming the field's enum type.
            if (value is string s && f.FieldType.IsEnum) value = Enum.Parse(f.FieldType, s);
            f.SetValue(o is Type ? null : o, value);
        }

        /// <summary>
        /// PerformClick runs the item's Click handlers the way a user's click would.
        /// </summary>
        public static void Click(object o, string item) => Get<ToolStripItem>(o, item).PerformClick();
    }

    // Answers the next message box the code shows (a modal loop runs WinForms timers).
    sealed class Answer : IDisposable
    {
        /// <summary>
        /// A WinForms Timer ticks through the UI thread's message loop, so it still fires while a
        /// modal dialog's own loop holds the test's call.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 100 };
        /// <summary>
        /// Titles of the dialogs answered, in the order they were answered, for the test to assert
        /// on.
        /// </summary>
        public readonly List<string> Shown = new List<string>();

        public Answer(DialogResult result)
        {
            timer.Tick += delegate
            {
                // Copied to an array because answering a dialog can change OpenForms while the
                // loop runs.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // MainForm and the point editor are left alone; any other modal form open at a
                    // tick gets the result.
                    if (f.Modal && !(f is MainForm) && !(f is PntEditForm))
                    {
                        Shown.Add(f.Text);
                        f.DialogResult = result;
                    }
                }
            };
            // Running from construction until Dispose, so the call that opens the dialog belongs
            // inside a using block.
            timer.Start();
        }

        public void Dispose() => timer.Dispose();
    }

    // A BIN folder made from the sample input (stubs/GooseCap), and MainForm started in it as its
    // Load does (Load takes the exe's folder for BIN, here the test host's).
    sealed class Rig : IDisposable
    {
        /// <summary>
        /// Eight hex digits of a new GUID give each Rig its own folder, so leftovers from an
        /// earlier run do not collide.
        /// </summary>
        public readonly string Bin = Path.Combine(Path.GetTempPath(), "goosecap-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly MainForm Form;
        public string SerDir => Path.Combine(Bin, "Data", "DrvData", "SerData");
        public string DrvDir => Path.Combine(Bin, "Data", "DrvData");

        // The combo index of the loopback device: the list shows the devices with a FriendlyName after "Select a device".
        public static int LoIndex()
        {
            // Devices without a FriendlyName are left out here, as they are from the combo.
            var named = CaptureDeviceList.Instance.Cast<LibPcapLiveDevice>().Where(d => d.Interface.FriendlyName != null).ToList();
            // One is added for the leading placeholder; with no device named "lo", FindIndex gives
            // -1 and the result is 0, the placeholder itself.
            return named.FindIndex(d => d.Name == "lo") + 1;
        }

        public Rig(bool recordInitial = false, bool autoStart = true, Func<string, string> gpar = null)
        {
            // Every file under the test output's Sample folder is copied with its relative path,
            // so Bin mirrors that tree.
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample");
            foreach (var f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // The + 1 skips the separator that follows the Sample path.
                string dst = Path.Combine(Bin, f.Substring(sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(dst));
                File.Copy(f, dst);
            }
            // Recorder.inf points RecID 1's setup and data paths into this folder.
            File.WriteAllText(Path.Combine(Bin, "Recorder.inf"), $"RecID=1\nSetupPath={Bin}/Setup\nDataPath={Bin}/Data\n");
            string gparPath = Path.Combine(Bin, "Setup", "R01.gpar");
            // gpar rewrites the sample R01.gpar text before the form reads it, e.g. to give one
            // point another tag.
            if (gpar != null) File.WriteAllText(gparPath, gpar(File.ReadAllText(gparPath)));
            string inf = Path.Combine(Bin, "Setup", "DefaultCapDevice.inf");
            // With autoStart the file's first line is the loopback's combo index from LoIndex;
            // otherwise the file is deleted.
            if (autoStart) File.WriteAllText(inf, $"{LoIndex()}\n5\n3\n");
            else File.Delete(inf);

            // These statics outlive each form, so every Rig sets them again before the form is
            // built.
            Priv.Set(typeof(MainForm), "DefaultCapDeviceInfPath", "DefaultCapDevice.inf");
            Priv.Set(typeof(MainForm), "GcmdName", "NONE");
            Share.BINDir = Bin;
            Share.SelfAppName = "GooseCap";
            Share.IsShareAskClosing = false;
            Form = MainForm.Instance;
            Form.Show();                                                // its Load finds no Recorder.inf beside the test host
            // Messages from that Load are cleared so Log holds only what the test causes.
            Priv.Get<TextBox>(Form, "CapMsgBox").Clear();
            // Set again after Load so the rest of the setup and InitializeMainForm use the
            // temporary folder.
            Share.BINDir = Bin;
            Share.Trace = new CTrace(Bin, "GTrace", 50, 15, 90, "wri");
            // Set before InitializeMainForm runs so the choice already applies to the first frames
            // fed.
            Priv.Get<ToolStripMenuItem>(Form, "menuCheckbox_RecordInitialFrame").Checked = recordInitial;
            Priv.Call(Form, "InitializeMainForm");
        }

        public string Log => Priv.Get<TextBox>(Form, "CapMsgBox").Text;
        public string CaptureLog => Priv.Get<TextBox>(Form, "ReceivedMsgBox").Text;
        public bool IsRunning => Priv.Get<bool>(typeof(MainForm), "IsRunning");

        // A frame handed over as the capture device's packet arrival does.
        public void Feed(params byte[][] frames)
        {
            // Bound to the form instance, the private handler runs synchronously on the test
            // thread, one frame after another.
            var dev = Priv.Get<ICaptureDevice>(Form, "CapDevice");
            var mi = typeof(MainForm).GetMethod("CapDevicePacketArrival", BindingFlags.NonPublic | BindingFlags.Instance);
            var handler = (PacketArrivalEventHandler)Delegate.CreateDelegate(typeof(PacketArrivalEventHandler), Form, mi);
            // Each frame gets a zero timestamp and equal captured and wire lengths.
            foreach (var frame in frames)
                handler(dev, new PacketCapture(dev, new PcapHeader(0, 0, (uint)frame.Length, (uint)frame.Length), frame));
        }

        // The UI side of the capture: what each 500 ms tick does with the frames' messages.
        public void Pump() => Priv.Call(Form, "ReadPcapThreadMsg");
        /// <summary>
        /// DoGooseRun is called n times in a row with no wait between calls.
        /// </summary>
        public void Tick(int n = 1) { for (int i = 0; i < n; i++) Priv.Call(Form, "DoGooseRun"); }

        /// <summary>
        /// Lines of R01New.gser, then of R01Store.gser; a missing file adds nothing, so the list is
        /// empty when neither exists.
        /// </summary>
        public List<string> Gser()
        {
            var lines = new List<string>();
            foreach (var name in new[] { "R01New.gser", "R01Store.gser" })
            {
                string p = Path.Combine(SerDir, name);
                // FileShare.ReadWrite lets the file be read while the form still holds it open;
                // empty lines are dropped and a trailing '\r' is trimmed from each.
                if (File.Exists(p))
                    using (var r = new StreamReader(new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        lines.AddRange(r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')));
            }
            return lines;
        }

        /// <summary>
        /// Null when the file is absent, so a test can check whether the form wrote that command.
        /// </summary>
        public string Cmd(string name) => File.Exists(Path.Combine(Bin, name)) ? File.ReadAllText(Path.Combine(Bin, name)) : null;

        public void Dispose()
        {
            // A running capture is stopped with the command name CLOS set first; it is then reset
            // to NONE for the next Rig.
            if (IsRunning)
            {
                Priv.Set(typeof(MainForm), "GcmdName", "CLOS");
                Priv.Call(Form, "StopSelectedDevice");
            }
            Priv.Set(typeof(MainForm), "GcmdName", "NONE");
            Form.Dispose();
            // Cleared so no later test finds this disposed form in MainForm's static.
            Priv.Set(typeof(MainForm), "OpenMainForm", null);
            Share.LogTextBox = null;
            // Files still open can keep the folder from being deleted; that IOException is ignored
            // and the folder stays in the temp directory.
            try { Directory.Delete(Bin, true); } catch (IOException) { }
        }
    }

    // GOOSE frames as the publishers of the sample gpar send them.
    static class Goose
    {
        /// <summary>
        /// Fixed UTC time, the default timestamp of every frame built here.
        /// </summary>
        public static readonly DateTime T0 = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        /// <summary>
        /// Tag, length and a one-byte value of 1 or 0.
        /// </summary>
        public static byte[] Bool(bool v) => new byte[] { 0x83, 1, (byte)(v ? 1 : 0) };
        /// <summary>
        /// A two-byte bitstring whose first byte, 6, counts the unused bits, leaving two bits at
        /// the top of the second byte: v = 2 gives 0x80, v = 1 gives 0x40.
        /// </summary>
        public static byte[] Dps(int v) => new byte[] { 0x84, 2, 6, (byte)(v << 6) };
        /// <summary>
        /// A three-byte bitstring with all its bits clear.
        /// </summary>
        public static byte[] Quality() => new byte[] { 0x84, 3, 3, 0, 0 };
        public static byte[] Time(DateTime t) => Tlv(0x91, UtcTime(t));
        /// <summary>
        /// The items' encodings laid end to end inside one structure.
        /// </summary>
        public static byte[] Struct(params byte[][] items) => Tlv(0xA2, items.SelectMany(x => x).ToArray());

        // Device 1: Breaker trip <aR>, quality, Gas alarm <xA>, Supply healthy <AP>, Spare.
        public static byte[] Dev1(uint st, bool trip, bool gas, bool supply, DateTime? t = null) =>
            Frame("IED1LD0/LLN0$GO$gcb01", "IED1LD0/LLN0$dsGOOSE1", "IED1_GO1", st, t ?? T0,
                Bool(trip), Quality(), Bool(gas), Bool(supply), Bool(false));

        // Device 2: CB position <bR> (DPS), quality, Isolator position <nP> (DPS), timestamp.
        public static byte[] Dev2(uint st, int cb, int iso, DateTime? t = null) =>
            Frame("IED2LD0/LLN0$GO$gcb01", "IED2LD0/LLN0$dsGOOSE1", "IED2_GO1", st, t ?? T0,
                Dps(cb), Quality(), Dps(iso), Time(t ?? T0));

        /// <summary>
        /// No VLAN tag, and the entry count taken from entries.
        /// </summary>
        public static byte[] Frame(string cbRef, string datSet, string goId, uint st, DateTime t, params byte[][] entries) =>
            Frame(cbRef, datSet, goId, st, t, 0, entries);

        public static byte[] Frame(string cbRef, string datSet, string goId, uint st, DateTime t, int vlanTags, byte[][] entries, int count = -1)
        {
            var pdu = new List<byte>();
            // The PDU fields in order under context tags 0x80 to 0x8A, then all entries under
            // 0xAB.
            pdu.AddRange(Tlv(0x80, Encoding.ASCII.GetBytes(cbRef)));
            pdu.AddRange(Tlv(0x81, new byte[] { 0x07, 0xD0 }));
            pdu.AddRange(Tlv(0x82, Encoding.ASCII.GetBytes(datSet)));
            pdu.AddRange(Tlv(0x83, Encoding.ASCII.GetBytes(goId)));
            pdu.AddRange(Tlv(0x84, UtcTime(t)));
            // stNum as four big-endian bytes: 258 gives 00 00 01 02.
            pdu.AddRange(Tlv(0x85, new[] { (byte)(st >> 24), (byte)(st >> 16), (byte)(st >> 8), (byte)st }));
            pdu.AddRange(Tlv(0x86, new byte[] { 0 }));
            pdu.AddRange(Tlv(0x87, new byte[] { 0 }));
            pdu.AddRange(Tlv(0x88, new byte[] { 1 }));
            pdu.AddRange(Tlv(0x89, new byte[] { 0 }));
            // A negative count writes the number of top-level entries; a given count is written as
            // is, so a test can declare fewer entries than the flattened points. Only the low byte
            // is kept.
            pdu.AddRange(Tlv(0x8A, new[] { (byte)(count < 0 ? entries.Length : count) }));
            pdu.AddRange(Tlv(0xAB, entries.SelectMany(x => x).ToArray()));
            byte[] apdu = Tlv(0x61, pdu.ToArray());

            // Twelve bytes of destination and source address, ahead of any VLAN tag.
            var f = new List<byte> { 0x01, 0x0C, 0xCD, 0x01, 0x00, 0x01, 0x02, 0, 0, 0, 0, 0x01 };
            // Each VLAN tag puts four bytes before the EtherType and shifts everything after it.
            for (int i = 0; i < vlanTags; i++) f.AddRange(new byte[] { 0x81, 0x00, 0x80, 0x05 });
            // EtherType 0x88B8, a two-byte field, the length and four zero bytes; the length
            // counts these 8 header bytes plus the APDU.
            f.AddRange(new byte[] { 0x88, 0xB8, 0x00, 0x01, (byte)((8 + apdu.Length) >> 8), (byte)(8 + apdu.Length), 0, 0, 0, 0 });
            f.AddRange(apdu);
            return f.ToArray();
        }

        public static byte[] Tlv(byte tag, byte[] v)
        {
            var b = new List<byte> { tag };
            // BER lengths: below 128 one byte; up to 255 the prefix 0x81 and one byte; above that
            // 0x82 and two big-endian bytes, so 300 bytes become 82 01 2C.
            if (v.Length < 0x80) b.Add((byte)v.Length);
            else if (v.Length < 0x100) b.AddRange(new byte[] { 0x81, (byte)v.Length });
            else b.AddRange(new byte[] { 0x82, (byte)(v.Length >> 8), (byte)v.Length });
            b.AddRange(v);
            return b.ToArray();
        }

        static byte[] UtcTime(DateTime t)
        {
            // Ticks since the Unix epoch with no time-zone conversion, so the given DateTime is
            // taken as UTC.
            long ticks = t.Ticks - new DateTime(1970, 1, 1).Ticks;
            uint s = (uint)(ticks / TimeSpan.TicksPerSecond);
            // The rest of the second scaled to 24 bits: half a second gives 0x800000.
            uint frac = (uint)((ticks % TimeSpan.TicksPerSecond) * (1L << 24) / TimeSpan.TicksPerSecond);
            // Four bytes of seconds, three of fraction and a final zero byte.
            return new byte[] { (byte)(s >> 24), (byte)(s >> 16), (byte)(s >> 8), (byte)s, (byte)(frac >> 16), (byte)(frac >> 8), (byte)frac, 0 };
        }
    }
}
