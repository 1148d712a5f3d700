// Stands in for the GOOSE publishers (the two IEDs of stubs/GooseCap/Setup/R01.gpar): it sends their
// IEC 61850 GOOSE frames on a capture device (default: lo) through SharpPcap, with the point values
// given on its command line, so GooseCap has frames to capture.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using SharpPcap;
using SharpPcap.LibPcap;

namespace GoosePublisher
{
    static class Program
    {
        class Device
        {
            public string CbRef, DatSet, GoId;
            public ushort AppId;
            public string Layout;   // one letter per data set entry: b Boolean, d DPS, q quality, t timestamp
        }

        // The data sets of stubs/GooseCap/Setup/R01.gpar, entry for entry.
        static readonly Device[] Devices =
        {
            new Device { CbRef = "IED1LD0/LLN0$GO$gcb01", DatSet = "IED1LD0/LLN0$dsGOOSE1", GoId = "IED1_GO1", AppId = 0x0001, Layout = "bqbbb" },
            new Device { CbRef = "IED2LD0/LLN0$GO$gcb01", DatSet = "IED2LD0/LLN0$dsGOOSE1", GoId = "IED2_GO1", AppId = 0x0002, Layout = "dqdt" },
        };

        const string Usage =
            "GoosePublisher [-i DEVICE] [--vlan] [--for SECONDS] DEV STNUM VALUE...\n" +
            "GoosePublisher --list: the capture devices numbered as GooseCap's device list (DefaultCapDevice.inf)\n" +
            "  DEV 1: four Booleans (0/1): Breaker trip, Gas alarm, Supply healthy, Spare\n" +
            "  DEV 2: two DPS values (0 intermediate, 1 off, 2 on, 3 bad): CB position, Isolator position\n" +
            "  Sends the frame (sqNum counting up) once a second for SECONDS (default: once) on DEVICE (default lo).";

        static int Main(string[] args)
        {
            string ifName = "lo";
            bool vlan = false;
            int seconds = 0;
            var rest = new List<string>();
            if (args.Length == 1 && args[0] == "--list")
            {
                // GooseCap lists the devices that have a friendly name, after "Select a device".
                var named = CaptureDeviceList.Instance.OfType<LibPcapLiveDevice>().Where(d => d.Interface.FriendlyName != null).ToList();
                for (int i = 0; i < named.Count; i++) Console.WriteLine($"{i + 1} {named[i].Name}");
                return 0;
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-i") ifName = args[++i];
                else if (args[i] == "--vlan") vlan = true;
                else if (args[i] == "--for") seconds = int.Parse(args[++i]);
                else rest.Add(args[i]);
            }
            if (rest.Count < 2 || rest[0] != "1" && rest[0] != "2")
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Device dev = Devices[int.Parse(rest[0]) - 1];
            uint stNum = uint.Parse(rest[1]);
            int[] values = rest.Skip(2).Select(int.Parse).ToArray();
            int nValues = dev.Layout.Count(c => c == 'b' || c == 'd');
            if (values.Length != nValues)
            {
                Console.Error.WriteLine($"Device {rest[0]} takes {nValues} values.\n{Usage}");
                return 2;
            }

            var live = CaptureDeviceList.Instance.OfType<LibPcapLiveDevice>().FirstOrDefault(d => d.Name == ifName);
            if (live == null)
            {
                Console.Error.WriteLine($"No capture device '{ifName}'.");
                return 1;
            }
            live.Open();
            try
            {
                DateTime t = DateTime.UtcNow;
                // A GOOSE publisher keeps repeating its frame for as long as it runs and raises
                // stNum itself when a value changes. Here stNum comes from the command line, and
                // sending ends after SECONDS + 1 frames.
                for (uint sq = 0; sq <= seconds; sq++)
                {
                    live.SendPacket(BuildFrame(dev, stNum, sq, t, values, vlan));
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {dev.GoId} stNum={stNum} sqNum={sq} values={string.Join(",", values)}");
                    if (sq < seconds) Thread.Sleep(1000);
                }
            }
            finally
            {
                live.Close();
            }
            return 0;
        }

        static byte[] BuildFrame(Device dev, uint stNum, uint sqNum, DateTime t, int[] values, bool vlan)
        {
            var data = new List<byte>();
            int v = 0;
            foreach (char c in dev.Layout)
            {
                switch (c)
                {
                    case 'b': data.AddRange(Tlv(0x83, new[] { (byte)(values[v++] != 0 ? 1 : 0) })); break;
                    case 'd': data.AddRange(Tlv(0x84, new byte[] { 6, (byte)((values[v++] & 3) << 6) })); break;
                    case 'q': data.AddRange(Tlv(0x84, new byte[] { 3, 0, 0 })); break;
                    case 't': data.AddRange(Tlv(0x91, UtcTime(t))); break;
                }
            }

            var pdu = new List<byte>();
            pdu.AddRange(Tlv(0x80, Encoding.ASCII.GetBytes(dev.CbRef)));
            pdu.AddRange(Tlv(0x81, BigEndian(2000, 2)));
            pdu.AddRange(Tlv(0x82, Encoding.ASCII.GetBytes(dev.DatSet)));
            pdu.AddRange(Tlv(0x83, Encoding.ASCII.GetBytes(dev.GoId)));
            pdu.AddRange(Tlv(0x84, UtcTime(t)));
            pdu.AddRange(Tlv(0x85, BigEndian(stNum, 4)));
            pdu.AddRange(Tlv(0x86, BigEndian(sqNum, 4)));
            pdu.AddRange(Tlv(0x87, new byte[] { 0 }));
            pdu.AddRange(Tlv(0x88, BigEndian(1, 1)));
            pdu.AddRange(Tlv(0x89, new byte[] { 0 }));
            pdu.AddRange(Tlv(0x8A, BigEndian((uint)dev.Layout.Length, 1)));
            pdu.AddRange(Tlv(0xAB, data.ToArray()));
            byte[] apdu = Tlv(0x61, pdu.ToArray());

            var frame = new List<byte> { 0x01, 0x0C, 0xCD, 0x01, 0x00, (byte)dev.AppId, 0x02, 0x00, 0x00, 0x00, 0x00, (byte)dev.AppId };
            if (vlan) frame.AddRange(new byte[] { 0x81, 0x00, 0x80, 0x00 });   // priority 4, VLAN 0
            frame.AddRange(new byte[] { 0x88, 0xB8 });
            frame.AddRange(BigEndian(dev.AppId, 2));
            frame.AddRange(BigEndian((uint)(8 + apdu.Length), 2));
            frame.AddRange(new byte[] { 0, 0, 0, 0 });
            frame.AddRange(apdu);
            return frame.ToArray();
        }

        // ASN.1 BER tag, length (short or long form) and value.
        static byte[] Tlv(byte tag, byte[] value)
        {
            var b = new List<byte> { tag };
            if (value.Length < 0x80) b.Add((byte)value.Length);
            else if (value.Length <= 0xFF) b.AddRange(new byte[] { 0x81, (byte)value.Length });
            else b.AddRange(new byte[] { 0x82, (byte)(value.Length >> 8), (byte)value.Length });
            b.AddRange(value);
            return b.ToArray();
        }

        static byte[] BigEndian(uint value, int bytes)
        {
            var b = new byte[bytes];
            for (int i = bytes - 1; i >= 0; i--, value >>= 8) b[i] = (byte)value;
            return b;
        }

        // IEC 61850 UtcTime: seconds since 1970 (4 bytes), fraction of a second (3 bytes), quality.
        static byte[] UtcTime(DateTime t)
        {
            long ticks = t.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
            uint secs = (uint)(ticks / TimeSpan.TicksPerSecond);
            uint frac = (uint)((ticks % TimeSpan.TicksPerSecond) * (1L << 24) / TimeSpan.TicksPerSecond);
            return BigEndian(secs, 4).Concat(BigEndian(frac, 3)).Concat(new byte[] { 0x0A }).ToArray();
        }
    }
}
