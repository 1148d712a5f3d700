using System;
using System.IO;
using System.Linq;

namespace GooseCap.Tests
{
    // A recorder fault record: COMTRADE, 2 analog and 2 digital channels, 1000 samples at 200 Hz.
    static class Comtrade
    {
        public static void Write(string dir, string name, DateTime start, string fileType)
        {
            string f = "dd/MM/yyyy,HH:mm:ss.ffffff";
            string cfg = Path.Combine(dir, name + ".cfg");
            File.WriteAllLines(cfg, new[] { "Station A,R01,1999", "4,2A,2D",
                "1,Va,,,V,1,0,0,-32767,32767,1,1,P", "2,Vb,,,V,1,0,0,-32767,32767,1,1,P",
                "1,Trip,,,0", "2,Close,,,0", "60", "1", "200,1000",
                start.ToString(f), start.AddMilliseconds(2).ToString(f), fileType, "1" });
            File.WriteAllBytes(Path.Combine(dir, name + ".dat"),
                Enumerable.Range(0, 1000).SelectMany(k => Sample(k).Concat(new byte[] { 0x01, 0x00 })).ToArray());
            // The merge waits until the .cfg is 2 s old (Mono gives the write time as creation time).
            File.SetCreationTime(cfg, DateTime.Now.AddSeconds(-10));
            File.SetLastWriteTime(cfg, DateTime.Now.AddSeconds(-10));
        }

        // Sample number, time stamp (us), two analog values: what the merge copies unchanged.
        public static byte[] Sample(int k) =>
            BitConverter.GetBytes(k + 1).Concat(BitConverter.GetBytes(k * 5000))
                .Concat(BitConverter.GetBytes((short)(100 * k))).Concat(BitConverter.GetBytes((short)(-100 * k))).ToArray();
    }
}
