/*
 * Loads a device and point configuration from XML into GooseDevice records, and decodes raw
 * Ethernet GOOSE frames into GooseFrame objects with typed data points. ReadGpar walks the XML
 * once, in document order, and relies on DEVICES coming before any DEVICE, each DEVICE before its
 * child elements, and ALLDATA before its DA entries. GooseFrame.Parse skips the Ethernet and VLAN
 * headers, reads the length field to find where the frame ends, and then walks tag-length-value
 * fields up to that point. It decodes the data list through big-endian helper readers.
 * GooseFramePoint.Equals compares decoded points by type and value, and GoosePoint maps its
 * configured type to display text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace App.Iec61850.GooseCap
{
    public class GooseDevice
    {
        public string CbRef { get; set; }
        public string GoId { get; set; }
        public string DatSet { get; set; }

        /// <summary>
        /// Parsed from the same ALLDATA "num" attribute that sizes Points, so the two always agree
        /// after loading.
        /// </summary>
        public uint NumPoints { get; set; }

        /// <summary>
        /// Counts this device's stVal points whose leading tag marks them for capture. ReadGpar
        /// increments it as DA elements are read.
        /// </summary>
        public int NumCapPoints { get; set; }
        /// <summary>
        /// One-based running offset of this device's capture points across all devices. For
        /// example, if device 0 starts at 1 and has 3 capture points, device 1 starts at 4.
        /// </summary>
        public int StartCapPoints { get; set; }
        public GoosePoint[] Points { get; set; }
    }
    /// <summary>
    /// Read-only indexed view over the devices, filled once by the constructor and never changed
    /// afterwards.
    /// </summary>
    public class GooseDevicesCollection
    {
        /// <summary>
        /// Sized by the DEVICES "num" attribute. It stays null if no DEVICES element is read, and
        /// then Length and the indexer throw.
        /// </summary>
        private GooseDevice[] GoDevs;

        public GooseDevice this[int i]
        {
            get { return GoDevs[i]; }
        }
        public int Length
        {
            get { return GoDevs.Length; }
        }

        public bool CapRetrans { get; private set; }
        /// <summary>
        /// Only "cap" and "nocap" are accepted. Any other value throws KeyNotFoundException, and a
        /// missing attribute (a null key) throws ArgumentNullException.
        /// </summary>
        private readonly Dictionary<string, bool> RetransTypes = new Dictionary<string, bool>
        {
            { "cap", true },
            { "nocap", false },
        };
        /// <summary>
        /// Maps the DA "type" attribute to a point type, with an empty string giving None. Unknown
        /// names and a missing attribute throw, which stops loading.
        /// </summary>
        private readonly Dictionary<string, GoosePointType> DaTypes = new Dictionary<string, GoosePointType>
        {
            { "", GoosePointType.None },
            { "stVal", GoosePointType.StatusValue },
            { "q", GoosePointType.Quality },
            { "t", GoosePointType.Timestamp }
        };

        /// <summary>
        /// The caller keeps ownership of the stream. XmlReader.Create with default settings does
        /// not close its input, so the stream stays open after ReadGpar.
        /// </summary>
        public GooseDevicesCollection(Stream stream)
        {
            ReadGpar(stream);
        }
        public GooseDevicesCollection(string path)
        {
            // OpenOrCreate means a missing path is created as an empty file instead of failing at
            // open.
            Stream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
            ReadGpar(stream);
            stream.Close();
        }

        /// <summary>
        /// Handles only start elements, matching their names case-sensitively. devNum, daNum and
        /// num carry state from one element to the next, so the element order in the file
        /// determines which device and point each value lands on.
        /// </summary>
        private void ReadGpar(Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream))
            {
                // Starts at -1 so the first DEVICE element becomes index 0. A DEVICE child that
                // appears before any DEVICE would index -1 and throw.
                int devNum = -1;
                int daNum = 0;
                // The first device's capture points start at 1.
                int num = 1;

                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        switch (reader.Name)
                        {
                            case "DEVICES":
                                string devNumString = reader["num"];
                                // int.Parse throws on a missing or non-numeric count. More DEVICE
                                // elements than this count throw IndexOutOfRangeException when the
                                // extra device is stored.
                                GoDevs = new GooseDevice[int.Parse(devNumString)];

                                string retrans = reader["retrans"];
                                CapRetrans = RetransTypes[retrans];
                                break;

                            case "DEVICE":
                                devNum++;
                                daNum = 0;
                                GoDevs[devNum] = new GooseDevice();
                                // The previous device's NumCapPoints is already final here,
                                // because all of its DA elements were read before this DEVICE
                                // element.
                                if (devNum > 0) num += GoDevs[devNum - 1].NumCapPoints;
                                GoDevs[devNum].StartCapPoints = num;
                                GoDevs[devNum].NumCapPoints = 0;
                                break;

                            case "CBREF":
                                // Read moves to the element's first child, normally its text node,
                                // and that node's Value is what gets stored.
                                if (reader.Read()) GoDevs[devNum].CbRef = reader.Value;
                                break;
                            case "GOID":
                                if (reader.Read()) GoDevs[devNum].GoId = reader.Value;
                                break;
                            case "DATSET":
                                if (reader.Read())
                                {
                                    GoDevs[devNum].DatSet = reader.Value;
                                }
                                break;
                            case "ALLDATA":
                                string numString = reader["num"];
                                // A negative count fails uint.Parse, so the array below is only
                                // built for counts of zero or more.
                                GoDevs[devNum].NumPoints = uint.Parse(numString);
                                GoDevs[devNum].Points = new GoosePoint[int.Parse(numString)];
                                break;

                            case "DA":
                                // A DA before ALLDATA finds Points null. More DA elements than the
                                // ALLDATA count overrun the array.
                                GoDevs[devNum].Points[daNum] = new GoosePoint();

                                // The attribute is read before Read, because attributes belong to
                                // the start element and are gone once the reader moves on to the
                                // text.
                                string type = reader["type"];

                                if (reader.Read())
                                {
                                    GoDevs[devNum].Points[daNum].Type = DaTypes[type];

                                    //Capture flag:
                                    string tv2 = "";

                                    // Only stVal values can carry a capture tag. The text must
                                    // start with '<' and contain a later '>', and exactly two
                                    // characters between them form the code.
                                    if (type == "stVal")
                                    {
                                        int tv3 = reader.Value.IndexOf('<');
                                        int tv4 = reader.Value.IndexOf('>');
                                        string cd = "";
                                        if (tv3 == 0 && (tv4 != (-1)) && (tv4 > tv3))
                                        {
                                            // For the text "<TA>Trip", tv3 is 0 and tv4 is 3, so
                                            // cd becomes "TA".
                                            cd = reader.Value.Substring(tv3 + 1, tv4 - tv3 - 1);

                                            if (cd.Length == 2)
                                            {
                                                // A "TA" code gets an extra "<AR>" prefix, so the
                                                // stored name becomes "<AR><TA>Trip".
                                                if ((cd[0] == 'T') && (cd[1] == 'A')) tv2 = "<AR>";

                                                int i;
                                                // The first code character is checked against
                                                // DfrStartTypeTag. If nothing matches, it is
                                                // replaced by 'x'.
                                                for (i = 0; i < PntEditFormGlobleVariable.DfrStartTypeTag.Length; i++)
                                                {
                                                    if (cd[0] == PntEditFormGlobleVariable.DfrStartTypeTag[i]) break;
                                                }
                                                if (i >= PntEditFormGlobleVariable.DfrStartTypeTag.Length) cd = "x" + cd[1];

                                                for (i = 0; i < PntEditFormGlobleVariable.SerRunTypeTag.Length; i++)
                                                {
                                                    if (cd[1] == PntEditFormGlobleVariable.SerRunTypeTag[i]) break;
                                                }

                                                // Adding a char to a string produces a string, so cd
                                                // stays two characters long. The first character may
                                                // already be 'x' from the step above.
                                                if (i >= PntEditFormGlobleVariable.SerRunTypeTag.Length) cd = cd[0] + "x";
                                                // Capture is dropped only when neither character
                                                // matched. A code such as "Tx", where just one half
                                                // is known, still counts as a capture point.
                                                if (cd == "xx") cd = "";
                                            }
                                            else cd = "";
                                        }
                                        else tv2 = "<xx>";

                                        // Text with no leading tag gets a "<xx>" prefix. A tag
                                        // whose code is not exactly two characters gives an empty
                                        // cd and no prefix, and both cases are marked as not
                                        // captured.
                                        if (cd != "")
                                        {
                                            GoDevs[devNum].NumCapPoints++;
                                            GoDevs[devNum].Points[daNum].IsCapture = true;
                                        }
                                        else GoDevs[devNum].Points[daNum].IsCapture = false;
                                    }
                                    else GoDevs[devNum].Points[daNum].IsCapture = false;

                                    // The stored name keeps the raw text, tag included, behind any
                                    // prefix chosen above.
                                    GoDevs[devNum].Points[daNum].Name = tv2 + reader.Value;
                                    // Advances only when Read succeeded. A DA whose Read fails
                                    // leaves a nameless point, which the next DA then overwrites.
                                    daNum++;
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Holds the header fields and data points of one decoded frame. Fields whose tag never appears
    /// keep their default values.
    /// </summary>
    public class GooseFrame
    {
        public string GooseCbRef { get; set; }
        public uint AllowedTime { get; set; }
        public string DataSet { get; set; }
        public string GooseId { get; set; }
        public DateTime Timestamp { get; set; }
        public uint StatusNum { get; set; }
        public uint SequenceNum { get; set; }
        public bool IsTest { get; set; }
        public uint ConfigRev { get; set; }
        public bool NeedsCom { get; set; }
        public uint NumPoints { get; set; }
        public GooseFramePoint[] Points { get; set; }

        /// <summary>
        /// Copies a big-endian field into a 16-byte buffer in reversed order, zero-filled above the
        /// field, which is BitConverter's layout on little-endian hosts. For example, field bytes
        /// 01 02 become 02 01 00 …, which reads as 0x0102 = 258.
        /// </summary>
        private static byte[] Subbuffer(byte[] buffer, int start, int count)
        {
            int i;
            int size = 16;

            CheckField(buffer, start, count, size);

            byte[] subbuffer = new byte[size];

            for (i = 0, start += count - 1; i < count; ++i, --start)
                subbuffer[i] = buffer[start];

            for (i = count; i < size; ++i)
                subbuffer[i] = 0;

            return subbuffer;
        }
        /// <summary>
        /// Rejects negative or oversized counts and any range that runs past the buffer, raising
        /// FormatException instead of an index error.
        /// </summary>
        private static void CheckField(byte[] buffer, int start, int count, int size)
        {
            if (count < 0 || count > size || start < 0 || start > buffer.Length - count)
                throw new FormatException("GOOSE field length out of range.");
        }
        /// <summary>
        /// Fields of up to 16 bytes pass the check, but only the first four reversed bytes are
        /// read. A longer field therefore yields just its low 32 bits.
        /// </summary>
        private static uint GetUInt32(byte[] buffer, int start, int count)
        {
            byte[] subbuffer = Subbuffer(buffer, start, count);
            return BitConverter.ToUInt32(subbuffer, 0);
        }
        private static int GetInt32(byte[] buffer, int start, int count)
        {
            byte[] subbuffer = Subbuffer(buffer, start, count);
            int value = BitConverter.ToInt32(subbuffer, 0);
            // Sign-extends short fields. A single byte FF reads as 255, has its high bit set, and
            // is ORed with -1 << 8, giving -1.
            if (count > 0 && count < 4 && (subbuffer[count - 1] & 0x80) != 0)
                value |= -1 << (8 * count);
            return value;
        }
        /// <summary>
        /// Only the field's last four bytes reach the float. A 5-byte field therefore decodes its
        /// trailing four bytes and ignores the leading byte.
        /// </summary>
        private static Single GetSingle(byte[] buffer, int start, int count)
        {
            byte[] subbuffer = Subbuffer(buffer, start, count);
            return BitConverter.ToSingle(subbuffer, 0);
        }
        private static DateTime GetDateTime(byte[] buffer, int start, int count)
        {
            int i;
            int size = 8;

            CheckField(buffer, start, count, size);

            byte[] subbuffer = new byte[size];

            for (i = 0, start += count - 1; i < count; ++i, --start)
                subbuffer[i] = buffer[start];

            for (i = count; i < size; ++i)
                subbuffer[i] = 0;

            DateTime timestamp;
            // The field's first four bytes, as a big-endian value, give whole seconds since the
            // Unix epoch.
            timestamp = DateTimeOffset.FromUnixTimeSeconds(BitConverter.ToInt32(subbuffer, 4)).DateTime;
            // The last four bytes are treated as a fraction of 2^32 and converted to 100 ns ticks.
            // For example, 80 00 00 00 gives 0.5 s, or 5,000,000 ticks; the final byte adds less
            // than 2^-24 s.
            timestamp = timestamp.AddTicks((long)((BitConverter.ToUInt32(subbuffer, 0) / Math.Pow(2, 32)) * 10000000));
            timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
            // The UTC value is returned as local time.
            return timestamp.ToLocalTime();
        }
        /// <summary>
        /// Assumes a complete frame. Out-of-range reads on the header bytes throw
        /// IndexOutOfRangeException, while field readers throw FormatException or
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static GooseFrame Parse(byte[] buffer)
        {
            GooseFrame gooseFrame = new GooseFrame();

            uint frameSize;
            int frameTypeLength;
            int i = 0;

            // destination and source MAC      12 bytes
            i += 12;

            // skip VLAN tags (TPID 81 00)
            while ((buffer[i] == 0x81 && buffer[i + 1] == 0x00))
                i += 4;

            // Skips the 2-byte EtherType and the 2-byte APPID, leaving i on the length field.
            i += 4;

            // frame size (includes 'frame type' byte and 'length' byte, as well as GOOSE PDU)
            frameSize = GetUInt32(buffer, i, 2) + (uint)i - 2;

            i += 6;         // 2bytes 'frame size', 1 byte '[APPID]61'. 1 byte 'length', 2 bytes '81 00' ('Reserved 1')

            // skip the 'reserved 2' fields ('81 nn' where 'nn' is length)
            while (buffer[i] != 0x80)
                i++;
            // now we've arrived at '80'...   

            while (i < frameSize)
            {
                // These header fields are read with a one-byte length. Only the 0xab case below
                // handles longer length forms.
                frameTypeLength = buffer[i + 1];

                switch (buffer[i])
                {
                    case 0x80:
                        gooseFrame.GooseCbRef = System.Text.Encoding.ASCII.GetString(buffer, i + 2, frameTypeLength);
                        break;

                    case 0x81:
                        gooseFrame.AllowedTime = GetUInt32(buffer, i + 2, frameTypeLength);
                        break;

                    case 0x82:
                        gooseFrame.DataSet = System.Text.Encoding.ASCII.GetString(buffer, i + 2, frameTypeLength);
                        break;

                    case 0x83:
                        gooseFrame.GooseId = System.Text.Encoding.ASCII.GetString(buffer, i + 2, frameTypeLength);
                        break;

                    case 0x84:
                        gooseFrame.Timestamp = GetDateTime(buffer, i + 2, frameTypeLength);
                        break;

                    case 0x85:
                        gooseFrame.StatusNum = GetUInt32(buffer, i + 2, frameTypeLength);
                        break;

                    case 0x86:
                        gooseFrame.SequenceNum = GetUInt32(buffer, i + 2, frameTypeLength);
                        break;

                    case 0x87:
                        gooseFrame.IsTest = buffer[i + 2] != 0;
                        break;

                    case 0x88:
                        gooseFrame.ConfigRev = GetUInt32(buffer, i + 2, frameTypeLength);
                        break;

                    case 0x89:
                        gooseFrame.NeedsCom = buffer[i + 2] != 0;
                        break;

                    case 0x8a:
                        gooseFrame.NumPoints = GetUInt32(buffer, i + 2, frameTypeLength);
                        break;

                    // Needs the 0x8a entry count to appear first. If it does not, NumPoints is 0,
                    // Points is empty, and the first entry throws at the bound check.
                    case 0xab:

                        // check if frameTypeLength is 2 bytes and if so, then re-calculate
                        if (buffer[i + 1] == 0x81)
                        {
                            // Length form 0x81 means the length is the next single byte. After
                            // i++, content still begins at i + 2.
                            i++;
                            frameTypeLength = buffer[i + 1];
                        }
                        else if (buffer[i + 1] == 0x82)
                        {
                            i += 2;
                            // Length form 0x82 means a two-byte big-endian length follows.
                            // Shifting i by 2 keeps content at i + 2, so the skip after the switch
                            // still lands past the list.
                            frameTypeLength = (buffer[i] << 8) | buffer[i + 1];
                        }

                        int j;
                        // every point takes at least a tag byte and a length byte
                        if (gooseFrame.NumPoints > (uint)(frameTypeLength / 2))
                            throw new FormatException("GOOSE number of data entries out of range.");
                        gooseFrame.Points = new GooseFramePoint[gooseFrame.NumPoints];

                        int pointLength;
                        int bPadding = 0;
                        int l;
                        int end;

                        j = 0;
                        l = i + 2;
                        end = frameTypeLength + i + 2;
                        while (l < end)
                        {
                            if (j >= gooseFrame.Points.Length)
                                throw new FormatException("GOOSE data entries exceed number of data entries.");
                            gooseFrame.Points[j] = new GooseFramePoint();

                            // Each entry's length is a single byte. Entries with long-form lengths
                            // are not split out correctly.
                            pointLength = buffer[l + 1];

                            // Entry tags not listed here still use up a slot. Their point keeps
                            // its default Type and values.
                            switch (buffer[l])
                            {
                                case 0x83:              // Look for 'Boolean'
                                    gooseFrame.Points[j].Type = GooseFramePointType.Boolean;
                                    gooseFrame.Points[j].Boolean = (buffer[l + 2] != 0);
                                    break;

                                case 0x84:              // Look for 'Bitstring'
                                    bPadding = buffer[l + 2];
                                    gooseFrame.Points[j].Type = GooseFramePointType.Bitstring;
                                    // The first content byte is the count of unused trailing bits,
                                    // and shifting drops them. For example, 84 02 06 40 gives 0x40
                                    // >> 6 = 1.
                                    gooseFrame.Points[j].Bitstring = GetUInt32(buffer, l + 3, pointLength - 1) >> bPadding;
                                    break;

                                case 0x85:              // Look for 'Integer'
                                    gooseFrame.Points[j].Type = GooseFramePointType.Integer;
                                    gooseFrame.Points[j].Integer = GetInt32(buffer, l + 2, pointLength);
                                    break;

                                case 0x86:              // Look for 'Unsigned'
                                    gooseFrame.Points[j].Type = GooseFramePointType.UInteger;
                                    gooseFrame.Points[j].UInteger = GetUInt32(buffer, l + 2, pointLength);
                                    break;

                                case 0x87:              // Look for 'Float / Single' (short format)
                                    gooseFrame.Points[j].Type = GooseFramePointType.Single;
                                    gooseFrame.Points[j].Single = GetSingle(buffer, l + 2, pointLength);
                                    break;

                                case 0x89:              // Look for 'OctetString'
                                    gooseFrame.Points[j].Type = GooseFramePointType.OctetString;
                                    gooseFrame.Points[j].OctetString = System.Text.Encoding.ASCII.GetString(buffer, l + 2, pointLength);
                                    break;

                                case 0x8a:              // Look for 'VisibleString'
                                    gooseFrame.Points[j].Type = GooseFramePointType.VisibleString;
                                    gooseFrame.Points[j].VisibleString = System.Text.Encoding.ASCII.GetString(buffer, l + 2, pointLength);
                                    break;

                                case 0x91:              // Look for 'Timestamp'
                                    gooseFrame.Points[j].Type = GooseFramePointType.Timestamp;
                                    gooseFrame.Points[j].Timestamp = GetDateTime(buffer, l + 2, pointLength);
                                    break;
                            }
                            // j counts entries in the order they appear, so Points[j] matches the
                            // j-th dataset member.
                            j++;        // next 'GOOSE Point'
                            l += pointLength + 2;
                        }
                        break;
                }

                // next frame type
                i += frameTypeLength + 2;
            }
            // Returns even when some tags were absent, with those properties left at their
            // defaults.
            return gooseFrame;
        }
    }

    /// <summary>
    /// Only the property that matches Type carries a decoded value; the others keep their defaults.
    /// </summary>
    public class GooseFramePoint
    {
        public GooseFramePointType Type { get; set; }
        public bool Boolean { get; set; }
        public uint Bitstring { get; set; }
        public int Integer { get; set; }
        public uint UInteger { get; set; }
        public float Single { get; set; }
        public string OctetString { get; set; }
        public string VisibleString { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Compares only the value selected by Type: two nulls are equal, one null is unequal, and
        /// differing types are unequal. Strings compare by content. Single uses ==, so NaN never
        /// equals NaN.
        /// </summary>
        public static bool Equals(GooseFramePoint a, GooseFramePoint b)
        {
            if (a == null)
            {
                if (b == null)
                    return true;
                else
                    return false;
            }
            else
            {
                if (b == null)
                    return false;
                else
                {
                    if (a.Type == b.Type)
                    {
                        switch (a.Type)
                        {
                            case GooseFramePointType.Boolean:
                                if (a.Boolean == b.Boolean) return true;
                                break;

                            case GooseFramePointType.Bitstring:
                                if (a.Bitstring == b.Bitstring) return true;
                                break;

                            case GooseFramePointType.Integer:
                                if (a.Integer == b.Integer) return true;
                                break;

                            case GooseFramePointType.UInteger:
                                if (a.UInteger == b.UInteger) return true;
                                break;

                            case GooseFramePointType.Single:
                                if (a.Single == b.Single) return true;
                                break;

                            case GooseFramePointType.OctetString:
                                if (a.OctetString == b.OctetString) return true;
                                break;

                            case GooseFramePointType.VisibleString:
                                if (a.VisibleString == b.VisibleString) return true;
                                break;

                            case GooseFramePointType.Timestamp:
                                if (a.Timestamp == b.Timestamp) return true;
                                break;

                            default:
                                // A Type outside the eight listed values throws instead of
                                // returning false.
                                throw new Exception("Exception: GooseFramePoint.Equals: Undefined GooseFramePointType.");
                        }
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One configured point from the XML file, named with any capture tag and prefix that ReadGpar
    /// added.
    /// </summary>
    public class GoosePoint
    {
        public string Name { get; set; }                // Name
        public bool IsCapture { get; set; }             // Is this point mapped for capture ?
        public GoosePointType Type { get; set; }         // DA type

        /// <summary>
        /// A Type outside the four mapped values throws KeyNotFoundException.
        /// </summary>
        public string TypeString => DaItems[Type];

        private readonly Dictionary<GoosePointType, string> DaItems = new Dictionary<GoosePointType, string>
        {
            { GoosePointType.None, "" },
            { GoosePointType.StatusValue, "Status value" },
            { GoosePointType.Quality, "Quality" },
            { GoosePointType.Timestamp, "Timestamp" }
        };
    }
}
