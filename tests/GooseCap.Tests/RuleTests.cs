/*
 * Checks GooseCap end to end with frames built by Goose: the frame parser, which frames match a
 * gpar device, which status numbers are looked at, recovery of a change dropped from a full
 * buffer, the state letters and DFR start of tagged points, reading the gpar tags, and the
 * fault-record merge. Parser and gpar tests call GooseFrame and GooseDevicesCollection directly;
 * the others build a Rig, feed it frames, pump them and read the gser lines, the command files and
 * the message box. Every test shares one collection, so they never run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GooseCap;
using Xunit;

namespace GooseCap.Tests
{
    [Collection("GooseCap")]
    public class RuleTests
    {
        /// <summary>
        /// One second after T0, a later timestamp for the second frame of a pair.
        /// </summary>
        static readonly DateTime T1 = Goose.T0.AddSeconds(1);

        // ---- Frame parsing ----

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void Parse_ReadsTheHeaderFieldsBehindAnyNumberOfVlanTags(int vlanTags)
        {
            var f = GooseFrame.Parse(Goose.Frame("CB", "DS", "ID", 258, Goose.T0, vlanTags,
                new[] { Goose.Bool(true), Goose.Dps(2), Goose.Quality() }));

            Assert.Equal(new object[] { "CB", "DS", "ID", 258u, 3u }, new object[] { f.GooseCbRef, f.DataSet, f.GooseId, f.StatusNum, f.NumPoints });
            // Parse gives local time; the 24-bit fraction resolves about 60 ns, so a tolerance of
            // a few ticks covers the rounding.
            Assert.Equal(Goose.T0.ToLocalTime(), f.Timestamp, TimeSpan.FromTicks(10));
            Assert.True(f.Points[0].Boolean);
            Assert.Equal(GooseFramePointType.Bitstring, f.Points[1].Type);
            // Dps(2) sets the top bit of the two, which Parse reads back as 2.
            Assert.Equal(2u, f.Points[1].Bitstring);
        }

        [Fact]
        public void Parse_TakesLongFormLengthsOfTheApduAndAllData()
        {
            // Every third entry true; 100 entries of 3 bytes make 300 bytes of data, past 255, so
            // those lengths need the two-byte form.
            var entries = Enumerable.Range(0, 100).Select(i => Goose.Bool(i % 3 == 0)).ToArray();
            byte[] frame = Goose.Frame("CB", "DS", "ID", 1, Goose.T0, 0, entries);
            // Twelve address bytes, the EtherType and the 8 header bytes put the APDU tag at index
            // 22 and its first length byte at 23.
            Assert.Equal(0x82, frame[23]);                               // APDU length in 2 bytes

            var f = GooseFrame.Parse(frame);

            Assert.Equal(100, f.Points.Length);
            Assert.Equal(100u, f.NumPoints);
            // e[2] is the value byte of each Bool entry.
            Assert.Equal(entries.Select(e => e[2] != 0), f.Points.Select(p => p.Boolean));
        }

        [Fact]
        public void Parse_FlattensStructuresAndCountsTheirMembers()
        {
            // The frame declares 2 entries, but Parse counts the structure's two members plus the
            // Dps, 3 in all.
            var f = GooseFrame.Parse(Goose.Frame("CB", "DS", "ID", 1, Goose.T0, 0,
                new[] { Goose.Struct(Goose.Bool(true), Goose.Quality()), Goose.Dps(1) }, count: 2));

            Assert.Equal(3u, f.NumPoints);
            Assert.Equal(new[] { "Boolean", "Bitstring", "Bitstring" }, f.Points.Select(p => p.Type.ToString()));
            Assert.Equal(1u, f.Points[2].Bitstring);
        }

        // ---- Matching a frame to the gpar ----

        [Theory]
        [InlineData("IED1LD0/LLN0$GO$gcb02", "IED1LD0/LLN0$dsGOOSE1", "IED1_GO1", 5)]
        [InlineData("IED1LD0/LLN0$GO$gcb01", "IED1LD0/LLN0$dsGOOSE2", "IED1_GO1", 5)]
        [InlineData("IED1LD0/LLN0$GO$gcb01", "IED1LD0/LLN0$dsGOOSE1", "IED1_GO2", 5)]
        [InlineData("IED1LD0/LLN0$GO$gcb01", "IED1LD0/LLN0$dsGOOSE1", "IED1_GO1", 4)]
        public void FrameOfNoGparDevice_IsIgnored(string cbRef, string datSet, string goId, int count)
        {
            using (var rig = new Rig())
            {
                // Five entries in Device 1's layout; a count of 4 drops the last one, so the
                // layout no longer matches.
                var entries = new[] { Goose.Bool(true), Goose.Quality(), Goose.Bool(true), Goose.Bool(true), Goose.Bool(true) };
                rig.Feed(Goose.Frame(cbRef, datSet, goId, 1, Goose.T0, 0, entries.Take(count).ToArray()));
                rig.Pump();
                // Only the single G,5 line is written, so the frame produced no event.
                Assert.Equal(new[] { "G,5" }, rig.Gser());
            }
        }

        [Fact]
        public void OnlyANewStatusNumberOrZeroIsLookedAt()
        {
            using (var rig = new Rig())
            {
                // Device 1 repeats stNum 7 with the trip changed, while Device 2 uses stNum 0
                // twice with the CB position going from 1 to 2.
                rig.Feed(Goose.Dev1(7, false, false, true), Goose.Dev1(7, true, false, true, T1),
                         Goose.Dev2(0, 1, 1), Goose.Dev2(0, 2, 1, T1));
                rig.Pump();
                var events = rig.Gser().Where(l => l.StartsWith("s,")).ToList();
                Assert.Single(events);
                // The one event is Device 2's CB position, G4; the repeated stNum 7 left Device
                // 1's change unrecorded.
                Assert.Contains(",G4,a,A,-,", events[0]);
            }
        }

        [Fact]
        public void ChangeDroppedFromAFullBuffer_IsTakenFromTheRetransmittedFrame()
        {
            using (var rig = new Rig())
            {
                // 3 initial events and 3996 changes fill the 4000 slots, one of which stays free.
                uint st;
                // stNum 1 to 3997, the trip flipping on every frame, all fed before a single Pump.
                for (st = 1; st < 3998; st++) rig.Feed(Goose.Dev1(st, st % 2 == 0, false, true));
                byte[] dropped = Goose.Dev1(st, st % 2 == 0, false, true, T1);
                rig.Feed(dropped);
                rig.Pump();
                // The retransmission brings back the change the full buffer dropped, so it is
                // counted once: 3996 changes plus this one make 3997.
                rig.Feed(dropped);                                       // sent again with the same stNum
                rig.Pump();
                Assert.Contains(",G1,a,A,-,", rig.Gser().Last());
                Assert.Equal(3997, rig.Gser().Count(l => l.StartsWith("s,")));
            }
        }

        // ---- Point tags: state letters and DFR start ----

        [Theory]
        [InlineData("bR", 1, 0, "I,A", false)]    // both: not on intermediate
        [InlineData("bR", 1, 3, "B,A", false)]    //       nor on bad
        [InlineData("bR", 1, 2, "a,A", true)]
        [InlineData("nR", 2, 1, "O,N", true)]     // normally open, down
        [InlineData("nR", 1, 2, "a,A", false)]
        [InlineData("NR", 1, 2, "X,N", true)]     // normally closed, up
        [InlineData("NR", 2, 1, "A,A", false)]
        [InlineData("IR", 1, 2, "X,N", false)]    // inhibited
        public void DpsPoint_GetsItsStateLetters_AndStartsTheDfrAsTagged(string tag, int from, int to, string state, bool dfr)
        {
            // Device 2's CB position gets the tag under test in place of bR.
            using (var rig = new Rig(gpar: s => s.Replace("&lt;bR&gt;CB position", $"&lt;{tag}&gt;CB position")))
            {
                // stNum 1 sets the starting position; stNum 2 changes it to the tested value.
                rig.Feed(Goose.Dev2(1, from, 1), Goose.Dev2(2, to, 1, T1));
                rig.Pump();
                Assert.EndsWith($",G4,{state},-,\"<{tag}>CB position\"", rig.Gser().Last());
                // TRus.cmd is written only when the change starts the DFR.
                Assert.Equal(dfr, rig.Cmd("TRus.cmd") != null);
            }
        }

        [Fact]
        public void GparTags_DecideWhichPointsAreCapturedAndTheirNumbers()
        {
            string xml = "<DEVICES num=\"2\" retrans=\"cap\"><DEVICE><CBREF>IEDA/LLN0$GO$g1</CBREF><GOID>A</GOID><DATSET>DS</DATSET>" +
                "<ALLDATA num=\"6\"><DA type=\"stVal\">&lt;TA&gt;Trip</DA><DA type=\"stVal\">&lt;xX&gt;Off</DA><DA type=\"stVal\">&lt;QZ&gt;Odd</DA>" +
                "<DA type=\"stVal\">&lt;aPX&gt;Long</DA><DA type=\"stVal\">Plain</DA><DA type=\"q\"></DA></ALLDATA></DEVICE>" +
                "<DEVICE Name=\"B\"><CBREF>IEDB/LLN0$GO$g1</CBREF><GOID>B</GOID><DATSET>DS</DATSET>" +
                "<ALLDATA num=\"1\"><DA type=\"stVal\">&lt;nP&gt;Iso</DA></ALLDATA></DEVICE></DEVICES>";
            var devs = new GooseDevicesCollection(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

            Assert.True(devs.CapRetrans);
            Assert.Equal("IEDA", devs[0].DeviceName);                    // no Name: the part of CBREF before '/'
            // Of device A's points only the <TA> one is captured.
            Assert.Equal(new[] { true, false, false, false, false, false }, devs[0].Points.Select(p => p.IsCapture));
            Assert.Equal("<AR><TA>Trip", devs[0].Points[0].Name);          // TA is read as AR
            Assert.Equal("<XX>Plain", devs[0].Points[4].Name);
            Assert.Equal(1, devs[0].NumCapPoints);
            // Device A's one captured point comes first, so device B's captured points start at 2.
            Assert.Equal(2, devs[1].StartCapPoints);
            Assert.True(devs[1].Points[0].IsNormalOpen);
            Assert.Equal('n', devs[1].Points[0].DfrStartType);

            // Without retrans, retransmissions are not captured; a DA without type is a plain point.
            devs = new GooseDevicesCollection(new MemoryStream(Encoding.UTF8.GetBytes(
                xml.Replace(" retrans=\"cap\"", "").Replace("<DA type=\"q\">", "<DA>"))));
            Assert.False(devs.CapRetrans);
            // Without a type attribute the DA's point type is None.
            Assert.Equal("None", devs[0].Points[5].Type.ToString());
        }

        // ---- The COMTRADE rewrite of the fault-record merge ----

        [Fact]
        public void FaultBeforeTheGooseBuffer_IsHandedOnUnchanged()
        {
            using (var rig = new Rig())
            {
                // Initial frames at T0 fill the point buffers, so the fault one second earlier
                // comes before them.
                rig.Feed(Goose.Dev1(1, false, false, true), Goose.Dev2(1, 1, 2));
                rig.Pump();
                Comtrade.Write(rig.DrvDir, "R01F0002", Goose.T0.AddSeconds(-1).ToLocalTime(), "BINARY");
                var cfg = File.ReadAllBytes(Path.Combine(rig.DrvDir, "R01F0002.cfg"));
                var dat = File.ReadAllBytes(Path.Combine(rig.DrvDir, "R01F0002.dat"));

                // Merges the F record into a G record and writes the skip messages to the log.
                Priv.Call(rig.Form, "ProcessFault");

                Assert.Contains("Skip G2: DFR Start = NA.", rig.Log);
                Assert.Contains("Skip G1,G3,G4,G5: Fault time earlier than GOOSE point buffer time.", rig.Log);
                // With no point merged, the G record is byte for byte the F record.
                Assert.Equal(cfg, File.ReadAllBytes(Path.Combine(rig.DrvDir, "R01G0002.cfg")));
                Assert.Equal(dat, File.ReadAllBytes(Path.Combine(rig.DrvDir, "R01G0002.dat")));
            }
        }

        [Fact]
        public void FaultRecordThatIsNotBinary_IsLeftInBackup()
        {
            using (var rig = new Rig())
            {
                rig.Feed(Goose.Dev1(1, false, false, true));
                rig.Pump();
                // Written as ASCII, which the merge does not take.
                Comtrade.Write(rig.DrvDir, "R01F0003", T1.ToLocalTime(), "ASCII");

                Priv.Call(rig.Form, "ProcessFault");

                Assert.Contains("Data File Type is not BINARY", rig.Log);
                Assert.False(File.Exists(Path.Combine(rig.DrvDir, "R01G0003.cfg")));
                // The original record is moved to the Backup_G folder.
                Assert.True(File.Exists(Path.Combine(rig.DrvDir, "Backup_G", "R01F0003.dat")));
            }
        }
    }
}
