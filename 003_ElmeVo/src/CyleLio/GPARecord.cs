/*
 * Stores a GOOSE point assignment record as an indented XML file named R<id>.gpar, written from
 * and read into a GooseDevicesCollection. Init fixes the directory and file name and starts with
 * an empty collection. Callers fill GoDevCollect and call CreateGparFile, which replaces an
 * existing file only when the new content differs, calling Share.Backup on it first. ReadGpar
 * rebuilds the collection in the element order the writer produces.
 */
using System;
using System.IO;
using System.Xml;
using ElmeVo;

namespace CyleLio
{
    public class GPARecord
    {
        public GooseDevicesCollection GoDevCollect;

        public string Dir = "";
        public int RecID = 0;
        public string Err = "";
        public string FullFileName = "";
        public GPARecord(string _dir, int _recId)
        {
            Init(_dir, _recId);
        }
        /// <summary>
        /// An empty _dir falls back to a Setup folder under Share.BINDir. RecID is padded to two
        /// digits, so id 7 gives R07.gpar and id 123 gives R123.gpar, joined with a literal
        /// backslash. Any loaded devices are replaced by an empty collection.
        /// </summary>
        public void Init(string _dir, int _recId)
        {
            if (_dir.Length == 0)
                Dir = Path.Combine(Share.BINDir, "Setup");
            else
                Dir = _dir;
            RecID = _recId;
            GoDevCollect = new GooseDevicesCollection();
            FullFileName = $"{Dir}\\R{RecID:D2}.gpar";
        }

        public static readonly bool[] RETRANS_Types = new bool[] { true, false};
        /// <summary>
        /// Indexed by the integer value of CapRetrans; the default value 0 writes "cap".
        /// </summary>
        public static readonly string[] RETRANS_Strings = new string[] { "cap", "nocap" };

        /// <summary>
        /// Both arrays share indexes with GOOSE_POINT_TYPE values. The writer emits
        /// GOOSE_POINT_TYPE_Strings[(int)Type], and the reader maps the string back to its index,
        /// so the order is the mapping; value 0 is written as an empty type.
        /// </summary>
        public static readonly string[] GOOSE_POINT_TYPE_NameStrings = new string[] { "", "Status value", "Quality", "Timestamp" };
        public static readonly string[] GOOSE_POINT_TYPE_Strings = new string[] { "", "stVal", "q", "t" };

        public void CreateGparFile(string fname = "")
        {
            if (fname == "")
                fname = FullFileName;

            Directory.CreateDirectory(Path.GetDirectoryName(fname));
            // For an existing file the new content goes to fname + ".modify" first, and an
            // identical result is deleted so the file stays untouched.
            if (File.Exists(fname))
            {
                // make a copy for comparison
                string tmpnam = fname + ".modify";
                writeGparFile(tmpnam);
                if (Share.FileCompare(tmpnam, fname))
                    File.Delete(tmpnam);
                else
                {
                    Share.Backup(fname);
                    // File.Move does not overwrite, so this succeeds only if fname no longer
                    // exists after Share.Backup.
                    File.Move(tmpnam, fname);
                }
            } 
            else
                writeGparFile(fname);

            Share.WriteLine($"New GOOSE point assignment record created at '{FullFileName}'", true,true);
        }

        /// <summary>
        /// Each num attribute is written from an array length, and ReadGpar sizes its arrays from
        /// it, so it must equal the count of DEVICE or DA children that follow.
        /// </summary>
        private void writeGparFile(string fName)
        {
            string sFileName = fName;

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(sFileName, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("DEVICES");
                writer.WriteAttributeString("num",GoDevCollect.GoDevs.Length.ToString());
                writer.WriteAttributeString("retrans", RETRANS_Strings[(int)GoDevCollect.CapRetrans]);
                for (int i = 0; i < GoDevCollect.GoDevs.Length; i++)
                {
                    writer.WriteStartElement("DEVICE");
                    writer.WriteAttributeString("Name", GoDevCollect.GoDevs[i].DeviceName);
                    writer.WriteStartElement("CBREF");
                    writer.WriteString(GoDevCollect.GoDevs[i].CbRef);
                    writer.WriteEndElement();
                    writer.WriteStartElement("GOID");
                    writer.WriteString(GoDevCollect.GoDevs[i].GoId);
                    writer.WriteEndElement();
                    writer.WriteStartElement("DATSET");
                    writer.WriteString(GoDevCollect.GoDevs[i].DatSet);
                    writer.WriteEndElement();

                    writer.WriteStartElement("ALLDATA");
                    writer.WriteAttributeString("num", GoDevCollect.GoDevs[i].Points.Length.ToString());
                    for (int j = 0; j < GoDevCollect.GoDevs[i].Points.Length; j++)
                    {
                        writer.WriteStartElement("DA");
                        writer.WriteAttributeString("type", GOOSE_POINT_TYPE_Strings[(int)GoDevCollect.GoDevs[i].Points[j].Type]);
                        writer.WriteString(GoDevCollect.GoDevs[i].Points[j].Name);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
        /// <summary>
        /// Walks start tags in order. DEVICES allocates the device array. Each DEVICE advances
        /// deviceNum from -1, so the first device lands at index 0, and resets dataNum. ALLDATA
        /// allocates the points, and each DA fills the next one. So DEVICES must precede its DEVICE
        /// elements, and ALLDATA its DA elements.
        /// </summary>
        private void ReadGpar(Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream))
            {
                string hold;
                int deviceNum = -1;
                int dataNum = 0;

                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        switch (reader.Name)
                        {
                            case ("DEVICES"):
                                hold = reader["num"];
                                GoDevCollect.GoDevs = new GooseDevice[int.Parse(hold)];
                                hold = reader["retrans"];
                                GoDevCollect.CapRetrans = (RETRANS)ArrayExtensions.IndexOf(RETRANS_Strings, hold);
                                break;
                            case ("DEVICE"):
                                deviceNum++;
                                dataNum = 0;
                                GoDevCollect.GoDevs[deviceNum] = new GooseDevice();
                                break;
                            case ("CBREF"):
                                // Read moves to the text node, whose Value is the text; if the
                                // element has no text, the next node's Value is stored, which for
                                // an end tag is empty.
                                if (reader.Read())
                                {
                                    GoDevCollect.GoDevs[deviceNum].CbRef = reader.Value;
                                }
                                break;
                            case ("GOID"):
                                if (reader.Read())
                                {
                                    GoDevCollect.GoDevs[deviceNum].GoId = reader.Value;
                                }
                                break;
                            case ("DATSET"):
                                if (reader.Read())
                                {
                                    GoDevCollect.GoDevs[deviceNum].DatSet = reader.Value;
                                }
                                break;
                            case ("ALLDATA"):
                                hold = reader["num"];
                                GoDevCollect.GoDevs[deviceNum].NumPoints = uint.Parse(hold);
                                GoDevCollect.GoDevs[deviceNum].Points = new GoosePoint[int.Parse(hold)];
                                break;
                            case ("DA"):
                                GoDevCollect.GoDevs[deviceNum].Points[dataNum] = new GoosePoint();
                                // The type attribute is taken before Read, because afterwards the
                                // reader is on the text node; dataNum advances only when that Read
                                // succeeds.
                                hold = reader["type"];
                                if (reader.Read())
                                {
                                    GoDevCollect.GoDevs[deviceNum].Points[dataNum].Type = (GOOSE_POINT_TYPE)ArrayExtensions.IndexOf(GOOSE_POINT_TYPE_Strings, hold);
                                    GoDevCollect.GoDevs[deviceNum].Points[dataNum].Name = reader.Value;
                                    dataNum++;
                                }
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts with no devices, so a fresh record writes num="0" and no DEVICE elements.
    /// </summary>
    public class GooseDevicesCollection
    {
        public RETRANS CapRetrans { get; set; }
        public GooseDevice[] GoDevs { get; set; } = new GooseDevice[0];

        public GooseDevicesCollection()
        {
            GoDevs = new GooseDevice[0];
        }
    }
}
