using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using GoosePointType = App.Iec61850.GooseCap.GoosePointType;

namespace GooseCap
{	public class GooseDevice
	{	public String DeviceName { get; set; }                                         //Robust name for GoDevs in collections. Required.
		public String CbRef { get; set; }                                              //Goose control block reference. Required.
		public String GoId { get; set; }                                               //Goose ID. Optional.
		public String DatSet { get; set; }                                             //Data set reference in above control block.Mandatory.
		public UInt32 NumPoints { get; set; }                                          //Number of defined points in data set. Mandatory.
		public Int32 NumCapPoints { get; set; }                                        //Number of cap points. Not in file. Calculated.
		public Int32 StartCapPoints { get; set; }                                      //First cap point's index (i-th). Not in file. Calculated.
		public GoosePoint[] Points { get; set; }                                       //Definition of points in data set.
	}

	public class GooseDevicesCollection
	{	private GooseDevice[] GoDevs;                                                  //All goose devices defined in set.
		/// <summary>
		/// This and Length throw NullReferenceException when the file had no DEVICES element.
		/// </summary>
		public GooseDevice this [Int32 i] { get { return GoDevs[i]; } }                //Interface to individual devices.
		public Int32 Length { get { return GoDevs.Length; } }                          //Number of devices.
		public Boolean CapRetrans { get; private set; }                                //Whether dfr retransmission will trigger a "cap" event or not. Optional.

		private readonly Dictionary<String, Boolean> RetransTypes =
			new Dictionary<String, Boolean>()
			{	{ "cap", true }, { "nocap", false }
			};

		private readonly Dictionary<String, GoosePointType> DaTypes =
			new Dictionary<String, GoosePointType>()
			{	{ "", GoosePointType.None }, { "stVal", GoosePointType.StatusValue }, { "q", GoosePointType.Quality }, { "t", GoosePointType.Timestamp }
			};

		/// <summary>
		/// The caller keeps ownership of the stream. XmlReader.Create with default settings leaves
		/// its input open.
		/// </summary>
		public GooseDevicesCollection(System.IO.Stream stream)
		{	ReadGpar(stream);                                                          //Read parser file stream.
		}

		/// <summary>
		/// OpenOrCreate creates a missing file empty instead of raising FileNotFoundException.
		/// ReadWrite sharing lets other handles keep writing the file.
		/// </summary>
		public GooseDevicesCollection(String path)
		{	System.IO.Stream stream =
				System.IO.File.Open(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

			ReadGpar(stream);                                                          //Read parser file stream.

			stream.Close();
		}

		private void ReadGpar(System.IO.Stream stream)
		{	using (XmlReader reader = XmlReader.Create(stream))
			{	String temp;                                                           //Temporary attribute for comparison and parse.
				String devName = null;                                                 //Name of current device in reading. Check "reader.GetAttribute("Name")".
				// Starting at -1 makes the first DEVICE element fill index 0.
				Int32 numGoDevs = -1;                                                  //Number of total device defined in gpar.
				Int32 numGoPoints = 0;                                                 //Number of defined data in current device.
				// Starting at 1 makes StartCapPoints one-based across all devices.
				Int32 numCapPoints = 1;                                                //Number total capture points.

				//Read the Gpar file
				while (reader.Read())
				{	if (!reader.IsStartElement()) continue;                            //Read just in start element.
					switch (reader.Name)
					{	case "DEVICES":
							//Read devices count to create device array.
							temp = reader["num"];
							// DEVICES must come before any DEVICE, and its num bounds how many
							// DEVICE elements can follow.
							GoDevs = new GooseDevice[Int32.Parse(temp)];

							//Read gpar global setting. Retransmit "cap" or "nocap".
							temp = reader["retrans"];
							// Any value other than "cap" or "nocap" throws KeyNotFoundException. A
							// missing attribute leaves CapRetrans false.
							if (temp != null) CapRetrans = RetransTypes[temp];
							break;
						case "DEVICE":
							//Create element and calculate indices.
							numGoDevs++;
							numGoPoints = 0;
							GoDevs[numGoDevs] = new GooseDevice();

							// A device's cap points start right after the previous device's cap
							// points. This works only because that device's NumCapPoints is
							// complete once the next DEVICE starts. Example: device 0 with 3 cap
							// points starts at 1, so device 1 starts at 4.
							if (numGoDevs > 0) numCapPoints += GoDevs[numGoDevs-1].NumCapPoints;
							GoDevs[numGoDevs].StartCapPoints = numCapPoints;
							GoDevs[numGoDevs].NumCapPoints = 0;

							//Read display name.
							devName = reader.GetAttribute("Name") ?? "";
							break;
						case "CBREF":
							//Read CBRef. Must not have empty attribute.
							if (reader.Read())
							{	GoDevs[numGoDevs].CbRef = reader.Value;
							}

							//Determine name of goose device.
							if (String.IsNullOrEmpty(devName))
							{	//Use implicit name, in place of display Name.
								// With no Name attribute, the device name is the text before the
								// first '/'. Example: "IED1LD0/LLN0$GO$gcb1" gives "IED1LD0". This
								// needs CBREF text, because a null CbRef throws here.
								Int32 i = GoDevs[numGoDevs].CbRef.IndexOf('/');
								temp = (i != -1) ? GoDevs[numGoDevs].CbRef.Substring(0, i) : GoDevs[numGoDevs].CbRef;
								GoDevs[numGoDevs].DeviceName = temp;
							}
							else GoDevs[numGoDevs].DeviceName = devName;
							break;
						case "GOID":
							//Check if it has goose Id.
							if (reader.Read())
							{	GoDevs[numGoDevs].GoId = reader.Value;
							}
							break;
						case "DATSET":
							//Check if it has data set.
							if (reader.Read())
							{	GoDevs[numGoDevs].DatSet = reader.Value;
							}
							break;
						case "ALLDATA":
							//Create data point array.
							temp = reader["num"];
							GoDevs[numGoDevs].NumPoints = UInt32.Parse(temp);
							// ALLDATA must come before the device's DA elements. More DA elements
							// than num throw IndexOutOfRangeException.
							GoDevs[numGoDevs].Points = new GoosePoint[Int32.Parse(temp)];
							break;
						case "DA":
							//Create data point.
							GoDevs[numGoDevs].Points[numGoPoints] = new GoosePoint();

							//Get the type of point (null: normal, else:"stVal", "q", "t").
							temp = reader["type"] ?? "";
							// A type other than "", "stVal", "q" or "t" throws
							// KeyNotFoundException.
							if (reader.Read())
							{	GoDevs[numGoDevs].Points[numGoPoints].Type = DaTypes[temp];

								String p2 = "";
								if (temp == "stVal")
								{	//p2: Capture type. Ex "<TSCH>" || "<XSCH>" || "<TXXX>"
									Int32 start = reader.Value.IndexOf('<');
									Int32 end = reader.Value.IndexOf('>');
									var cap = "";
									// A capture tag counts only when the value begins with "<". A
									// value without a leading tag gets the "<XX>" prefix instead.
									if (start == 0 && end != -1 && end > start)
									{	cap = reader.Value.Substring(start + 1, end - start - 1);
										// Only two-character tags can mark a capture. Any other
										// tag length gives no capture and no prefix.
										if (cap.Length == 2)
										{	if (cap == "TA") p2 = "<AR>";               //"<TA>" == "<AR>". Because, Trip before Alarm are same.

											int i = 0;
											for (; i < PntEditFmGlobleVar.DfrStartTypeTag.Length; i++)
											{	if (cap[0] == PntEditFmGlobleVar.DfrStartTypeTag[i]) break;
											}
											// An unknown start type becomes 'X'. An unknown run
											// type below does the same, and "XX" means no capture.
											if (i >= PntEditFmGlobleVar.DfrStartTypeTag.Length) cap = "X" + cap[1];
											i = 0;
											for (; i < PntEditFmGlobleVar.SerRunTypeTag.Length; i++)
											{	if (cap[1] == PntEditFmGlobleVar.SerRunTypeTag[i]) break;
											}
											if (i >= PntEditFmGlobleVar.SerRunTypeTag.Length) cap = cap[0] + "X";

											if (cap == "XX") cap = "";
										}
										else 
										{	cap = "";
										}
									}
									else
									{	p2 = "<XX>";
									}
									// Each capture point adds to NumCapPoints, which the next
									// device uses to compute its start.
									if (cap != "" && cap != "xX")
									{	GoDevs[numGoDevs].NumCapPoints++;
										GoDevs[numGoDevs].Points[numGoPoints].IsCapture = true;
										GoDevs[numGoDevs].Points[numGoPoints].DfrStartType = cap[0];
										GoDevs[numGoDevs].Points[numGoPoints].IsNormalOpen = PntEditFmGlobleVar.IsNormallyOpen(cap[0]);
									}
									else GoDevs[numGoDevs].Points[numGoPoints].IsCapture = false;
								}
								else 
								{	GoDevs[numGoDevs].Points[numGoPoints].IsCapture = false;
								}
								// The prefix is added before the full value, so the original tag
								// stays. Example: "<TA>Trip1" becomes "<AR><TA>Trip1", and "Trip1"
								// becomes "<XX>Trip1".
								GoDevs[numGoDevs].Points[numGoPoints].Name = p2 + reader.Value;
								numGoPoints++;
							}
							break;
						default:
							break;
					}
				}
			}
		}
	}




	public class GooseFrame
	{	public String GooseCbRef { get; set; }
		public UInt32 AllowedTime { get; set; }
		public String DataSet { get; set; }
		public String GooseId { get; set; }
		public DateTime Timestamp { get; set; }
		public UInt32 StatusNum { get; set; }
		public UInt32 SequenceNum { get; set; }
		public Boolean IsTest { get; set; }
		public UInt32 ConfigRev { get; set; }
		public Boolean NeedsCom { get; set; }
		public UInt32 NumPoints { get; set; }
		public GooseFramePoint[] Points { get; set; }

		/// <summary>
		/// Copies count big-endian bytes in reverse into a zeroed 16-byte buffer so that
		/// BitConverter on a little-endian host reads the value. Example: 0x01 0x2C with count 2
		/// becomes 2C 01 00 00, which reads as 300. A count above 16 throws.
		/// </summary>
		private static Byte[] Subbuffer(Byte[] buffer, Int32 start, Int32 count)
		{	Int32 bytes = 16;
			Byte[] buffer16 = new Byte[bytes];
			for (int i = 0, j = count - 1; i < count; i++, j--)                        //Revert bytes. "Big endium to little endian".
			{	buffer16[i] = buffer[start + j];
			}
			for (int i = count; i < bytes; i++)                                        //Complement.
			{	buffer16[i] = 0;
			}
			return buffer16;
		}

		private static UInt32 GetUInt32(Byte[] buffer, Int32 start, Int32 count)
		{	return BitConverter.ToUInt32(Subbuffer(buffer, start, count), 0);
		}

		private static Int32 GetInt32(Byte[] buffer, Int32 start, Int32 count)
		{	Byte[] buffer16 = Subbuffer(buffer, start, count);
			// Short negative integers need their upper bytes set to 0xFF. Example: the single byte
			// 0xFE becomes FE FF FF FF, which reads as -2. Four bytes need nothing, and count 0
			// gives 0.
			if (count > 0 && count < 4 && (buffer[start] & 0x80) != 0)                 //Sign extension.
			{	for (int i = count; i < 4; i++) buffer16[i] = 0xFF;
			}
			return BitConverter.ToInt32(buffer16, 0);
		}

		private static Single GetSingle(Byte[] buffer, Int32 start, Int32 count)
		{	return BitConverter.ToSingle(Subbuffer(buffer, start, count), 0);
		}

		/// <summary>
		/// Decodes an 8-byte GOOSE UtcTime. After reversal, buffer8[4..7] hold the first four wire
		/// bytes as seconds since 1970 and buffer8[0..3] hold the fraction bytes, with the last
		/// wire byte lowest. The result is converted to local time.
		/// </summary>
		private static DateTime GetDateTime(Byte[] buffer, Int32 start, Int32 count)
		{	Byte[] buffer8 = new Byte[8];
			for (int i = 0, j = count - 1; i < count; i++, j--)                        //Revert bytes. "Big endium to little endian".
			{	buffer8[i] = buffer[start + j];
			}
			for (int i = count; i < 8; i++)                                            //Complement.
			{	buffer8[i] = 0;
			}

			DateTime temp = DateTimeOffset.FromUnixTimeSeconds(BitConverter.ToInt32(buffer8, 4)).DateTime;
			// The fraction is scaled from 2^32 to 100 ns ticks. Example: fraction bytes 0x80 0x00
			// 0x00 followed by 0x00 give 0x80000000 / 2^32 = 0.5 s, or 5,000,000 ticks.
			temp = temp.AddTicks((Int64)((double)BitConverter.ToUInt32(buffer8, 0) / Math.Pow(2, 32) * 10000000.0));

			temp = DateTime.SpecifyKind(temp, DateTimeKind.Utc);
			return temp.ToLocalTime();
		}

		public static GooseFrame Parse(Byte[] buffer)
		{	GooseFrame temp = new GooseFrame();
			Int32 len = 0;
			Int32 index = 0;

			//Excluding layer-2 Goose header(12)
			index += 12;
			// Each 802.1Q tag (0x8100) adds 4 bytes before the EtherType.
			while (buffer[index] == 0x81 && buffer[index+1] == 0x00)                   //Excluding 802.1Q VLAN Tag(4)
			{	index += 4;
			}

			//GOOSE frame header(8)
			//Byte 12, 13:          Ether Type 0x88b8
			//Byte 14, 15:          AppID
			//Byte 16, 17:          Length
			//Byte 18, 19:          Reserved-1
			//Byte 20, 21:          Reserved-2
			//Byte 22:              0x61
			//Byte 23:              APDU Length
			index += 4;
			// The Length field counts from the AppID, which sits 2 bytes before index, so len is
			// the frame end. Example: AppID at 14 and Length 160 give len = 16 + 160 - 2 = 174.
			len = index + (Int32)GetUInt32(buffer, index, 2) - 2;                      //Length - 2
			// This skips Length and both Reserved fields to reach the 0x61 tag. The following loop
			// steps into constructed tags, such as 0x61, without skipping their bodies. It skips
			// primitive tags whole until goCbRef (0x80) is reached.
			index += 6;

			//Skip up to "GooseCbRef" which is type 0x80
			while (buffer[index] != 0x80)
			{	if ((buffer[index] & 0x20) == 0x00)                                    //ASN.1 primitive tag.
				{	index++;                                                           //ID
					Byte lenByte = buffer[index++];                                    //LEN
					Int32 bodyLen;
					if ((lenByte & 0x80) == 0x00) bodyLen = lenByte;
					else
					{	Int32 numLenBytes = lenByte & 0x7F;
						// Bodies needing more than 3 length bytes are rejected, because shifting 4
						// bytes could overflow the Int32.
						if (numLenBytes > 3)
						{	throw new IndexOutOfRangeException("GooseFrame.Parse: Length field too long.");
						}
						bodyLen = 0;
						for (int k = 0; k < numLenBytes; k++)
						{	bodyLen = (bodyLen << 8) | buffer[index++];
						}
					}
					index += bodyLen;                                                  //BODY
				}
				else
				{	index++;                                                           //ID
					// For a constructed tag this skips only its length bytes. 0x81..0x84 mean 1..4
					// length bytes follow, and any other value is a one-byte short-form length.
					switch (buffer[index])
					{	case 0x81: index += 2; break;
						case 0x82: index += 3; break;
						case 0x83: index += 4; break;
						case 0x84: index += 5; break;
						default: index++; break;
					}
				}
			}

			//Extract parameters
			while (index < len)
			{	Byte type = buffer[index];  
				// Every tag except 0xAB is read with a one-byte short-form length, so these fields
				// must stay under 128 bytes.
				Int32 dlen = buffer[index + 1];

				switch (type)
				{	//Tag: [0x80] M
				    //Type: VISIBLE STRING, size: 65
				    //Value: Contains GOOSE control block reference
				    //byte[0-n]:GOOSE Control Block ref
				    //Note: This and the find ID must be enough to ensure the publisher has a unique ID
				    case 0x80:
						temp.GooseCbRef = Encoding.ASCII.GetString(buffer, index + 2, dlen);
						break;
					//Tag: [0x81] M
					//Type: INTEGER, size: 4
					//Value: time in milliseconds before this message should be considered lost
					//byte[0-n]:Max time between state-changes
					case 0x81:
						temp.AllowedTime = GetUInt32(buffer, index + 2, dlen);
						break;
					//Tag: [0x82] M
					//Type: VISIBLE STRING, size: 65
					//Value: Contains GOOSE dataSet reference
					//byte[0-n]:Application specific dataset name
					case 0x82:
						temp.DataSet = Encoding.ASCII.GetString(buffer, index + 2, dlen);
						break;
					//Tag: [0x83] M
					//Type: VISIBLE STRING, size: 65
					//Value: Contains GOOSE ID Text
					//byte[0-n]:String that identifies the publisher
					case 0x83:
						temp.GooseId = Encoding.ASCII.GetString(buffer, index + 2, dlen);
						break;
					//Tag: [0x84] M
					//Type: BINARY TIME or EntryTime, size: 8
					//Value: The time at which stNum was last incremented
					//byte[0-7]:The time of this state change
					case 0x84:
						temp.Timestamp = GetDateTime(buffer, index + 2, dlen);
						break;
					//Tag: [0x85] M
					//Type: INTEGER, size: 4
					//Value: increments every time there is an exchange of data
					//byte[0-n]:Incremented every state change
					case 0x85:
						temp.StatusNum = GetUInt32(buffer, index + 2, dlen);
						break;
					//Tag: [0x86] M
					//Type: INTEGER, size: 4
					//Value: resets to 0 when stNum is incremented
					//byte[0-n]:Incremented every exchange of data
					case 0x86:
						temp.SequenceNum = GetUInt32(buffer, index + 2, dlen);
						break;
					//Tag: [0x87] M
					//Type: BOOLEAN, size: 1
					//Value: true means this message simulated, i.e.only for test purposes
					//byte[0]:0x00=FALSE,0x01=TRUE(any non-0 value)
					case 0x87:
						temp.IsTest = buffer[index + 2] != 0x00;
						break;
					//Tag: [0x88] M
					//Type: INTEGER, size: 4
					//Value: Incremented when the dataset assigned to the GOOSE changes
					//byte[0-n]:Integer that changes if the dataset is changed
					case 0x88:
						temp.ConfigRev = GetUInt32(buffer, index + 2, dlen);
						break;
					//Tag: [0x89] M
					//Type: BOOLEAN, size: 1
					//Value: Non zero value, normally 1, means is OK, 0 means command required from remote IED to clear error condition
					//byte[0]:0x00=FALSE,0x01=TRUE(any non-0 value)
					case 0x89:
						temp.NeedsCom = buffer[index + 2] != 0x00;
						break;
					//Tag: [0x8A] M
					//Type: INTEGER, size: 4
					//Value: Number of items in the dataset for this message
					//byte[0-n]:Number of items in the dataset
					case 0x8A:
						temp.NumPoints = GetUInt32(buffer, index + 2, dlen);
						break;
					//Tag: [0xAB] M
					//Type: SEQUENCE OF PrimitiveData, size: as above
					//Value: actual data items
					//byte[0-n]:Raw data
					case 0xab:
						// allData may use long-form length. After this switch, index points at the
						// first data byte and dlen is the body length.
						index++;
						switch (buffer[index])
						{	case 0x81:
								index++;
								dlen = buffer[index];
								index++;
								break;
							case 0x82:
								index++;
								dlen = (buffer[index] << 8) | buffer[index + 1];
								index += 2;
								break;
							case 0x83:
								index++;
								dlen = (buffer[index] << 16) | (buffer[index + 1] << 8) | buffer[index + 2];
								index += 3;
								break;
							default:
								dlen = buffer[index];
								index++;
								break;
						}

						//Real datapoints extract
						List<GooseFramePoint> temx = new List<GooseFramePoint>((Int32)Math.Min(temp.NumPoints, (UInt32)dlen));
						Int32 size = 0;
						Int32 i = 0;
						Int32 shift = 0;
						Int32 j = index;
						Boolean enough = false;

						while (j < (dlen + index))
						{	while (buffer[j] == 0xa2)
							{	if (!enough) enough = true;
								// Structure (0xA2) headers are stepped into, not skipped, so
								// structure members are flattened into one point list. Only a
								// one-byte structure length is handled.
								j += 2;
							}
							// A point is added for every element. An element with an unlisted tag
							// keeps Type None and is skipped by its size.
							temx.Add(new GooseFramePoint());

							size = buffer[j+1];
							switch (buffer[j])
							{	case 0x83:
									temx[i].Type = GooseFramePointType.Boolean;
									temx[i].Boolean = (buffer[j+2] != 0x00);
									break;
								case 0x84:
									shift = (Int32)buffer[j+2];
									temx[i].Type = GooseFramePointType.Bitstring;
									// The first body byte is the count of unused trailing bits.
									// Example: 84 02 06 40 gives 0x40 >> 6 = 1.
									temx[i].Bitstring = GetUInt32(buffer, j + 3, size - 1) >> shift;
									break;
								case 0x85:
									temx[i].Type = GooseFramePointType.Integer;
									temx[i].Integer = GetInt32(buffer, j + 2, size);
									break;
								case 0x86:
									temx[i].Type = GooseFramePointType.UInteger;
									temx[i].UInteger = GetUInt32(buffer, j + 2, size);
									break;
								case 0x87:
									temx[i].Type = GooseFramePointType.Single;
									temx[i].Single = GetSingle(buffer, j + 2, size);
									break;
								case 0x89:
									temx[i].Type = GooseFramePointType.OctetString;
									temx[i].OctetString = Encoding.ASCII.GetString(buffer, j+2, size);
									break;
								case 0x8A:
									temx[i].Type = GooseFramePointType.VisibleString;
									temx[i].VisibleString = Encoding.ASCII.GetString(buffer, j+2, size);
									break;
								case 0x91:
									temx[i].Type = GooseFramePointType.Timestamp;
									temx[i].Timestamp = GetDateTime(buffer, j + 2, size);
									break;
							}
							i++;
							j += size + 2;
						}

						//Store data.
						temp.Points = temx.ToArray();
						// When structures were flattened, NumPoints becomes the flattened point
						// count instead of the frame's entry count.
						if (enough) temp.NumPoints = (UInt32)i;
						break;
				}
				index += dlen + 2;                                                     //On to the next tag!
			}

			return temp;
		}


	}

	public enum GooseFramePointType
	{	None,                                                                         //Default: a point not yet received differs from any received value.
		Boolean,
		Bitstring,
		Integer,
		UInteger,
		Single,
		OctetString,
		VisibleString,
		Timestamp
	}

	public class GooseFramePoint
	{	public GooseFramePointType Type { get; set; }
		public Boolean Boolean { get; set; }
		public UInt32 Bitstring { get; set; }
		public Int32 Integer { get; set; }
		public UInt32 UInteger { get; set; }
		public Single Single { get; set; }
		public String OctetString { get; set; }
		public String VisibleString { get; set; }
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// Two nulls are equal. Otherwise points compare only the field that matches their shared
		/// Type, and differing Types are unequal.
		/// </summary>
		public static Boolean Equals(GooseFramePoint a, GooseFramePoint b)
		{	if (a == null)
			{	if (b == null) return true;
				else return false;
			}
			else
			{	if (b == null) return false;
				else
				{	if (a.Type == b.Type)
					{	switch (a.Type)
						{	case GooseFramePointType.Boolean:			if (a.Boolean == b.Boolean) return true;
																		return false;
							case GooseFramePointType.Bitstring:			if (a.Bitstring == b.Bitstring) return true;
																		return false;
							case GooseFramePointType.Integer:			if (a.Integer == b.Integer) return true;
																		return false;
							case GooseFramePointType.UInteger:			if (a.UInteger == b.UInteger) return true;
																		return false;
							// Float equality makes two NaN values unequal.
							case GooseFramePointType.Single:			if (a.Single == b.Single) return true;
																		return false;
							case GooseFramePointType.OctetString:		if (a.OctetString == b.OctetString) return true;
																		return false;
							case GooseFramePointType.VisibleString:		if (a.VisibleString == b.VisibleString) return true;
																		return false;
							case GooseFramePointType.Timestamp:			if (a.Timestamp == b.Timestamp) return true;
																		return false;
							// Points left as None, including unlisted data tags, throw here, even
							// when compared with themselves.
							default:									throw (new Exception("Exception: GooseFramePoint.Equals: Undefined GooseFramePointType."));
						}
					}
					else return false;
				}
			}
		}
	}

	public class GoosePoint
	{	public String Name { get; set; }
		public Boolean IsCapture { get; set; }
		public Char DfrStartType { get; set; }
		public Boolean IsNormalOpen { get; set; }
		public GoosePointType Type { get; set; }

		public String TypeString { get { return DaItems[Type]; } }
		private readonly Dictionary<GoosePointType, String> DaItems =
			new Dictionary<GoosePointType, String>()
				{	{ GoosePointType.None, "" }, { GoosePointType.StatusValue, "Status value" },
					{ GoosePointType.Quality, "Quality" }, { GoosePointType.Timestamp, "Timestamp" }
				};
	}
}
