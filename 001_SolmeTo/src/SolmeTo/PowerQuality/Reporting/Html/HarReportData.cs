/*
 * Collects report table rows into channels, each identified by a T number, an A number, a harmonic
 * type and a standard, and flattens them into jagged arrays for the page writer. Callers pass a
 * key string such as "T12A3", which TryGetTnAn turns into the two numbers. AddChannelRow appends
 * one row and AddChannel a batch; both find an existing channel through the linear search in
 * IndexOfChId or else append a new channel at the end. Each add puts one entry in Rows and one in
 * Link, so GetTableArray and GetLinkArray return arrays whose indices line up per channel and per
 * row. Row arrays are stored by reference.
 */
using System;
using System.Collections.Generic;
using SolmeTo.Shared;

namespace SolmeTo.PowerQuality.Reporting.Html {
    public class HarReportData {
        /// <summary>
        /// Identity of a channel. Two IDs are equal only when all four fields match, so the same T
        /// and A numbers with another harmonic type or standard form a separate channel.
        /// </summary>
        public readonly struct ChannelID {
            public readonly int Tn;
            public readonly int An;
            public readonly HarReport.HarmonicType ChType;
            public readonly Limits.StandardType Standard;
            
            public ChannelID(int tn, int an, HarReport.HarmonicType chType,
                             Limits.StandardType standard = Limits.StandardType.NoStandard) {
                Tn = tn;
                An = an;
                ChType = chType;
                Standard = standard;
            }
            
            public bool Equals(ChannelID other) {
                return Tn == other.Tn && An == other.An && ChType == other.ChType
                       && Standard == other.Standard;
            }
        } // ChansnelID

        /// <summary>
        /// Rows[k] and Link[k] belong to the same table row. TnAnStr keeps the text from the first
        /// add, while Header is replaced by later adds to an existing channel.
        /// </summary>
        public class ChannelData {
            public ChannelID ID;
            public string TnAnStr;
            public string Header;
            public string[] NotesExtra;
            public List<string[]> Rows = new List<string[]>();
            public List<string> Link = new List<string>();
            
            /// <summary>
            /// Indexes HarmonicTypeStr by the enum's integer value, so that array needs one entry
            /// per HarmonicType value, in declaration order.
            /// </summary>
            public string ChTypeStr => HarReport.HarmonicTypeStr[(int)ID.ChType];
            public Limits.StandardType Standard => ID.Standard;
            public ChannelData(ChannelID chId, string tnAnStr, string header, string[] row, string link) {
                ID = chId;
                TnAnStr = tnAnStr;
                Header = header;
                Rows.Add(row);
                Link.Add(link);
            }
        } // ChannelData
        
        public List<ChannelData> Channels = new List<ChannelData>();
        
        public void AddChannelRow(string tnAnStr, string[] row, string link, string header,
                                  HarReport.HarmonicType chType, Limits.StandardType standard,
                                  bool isCheckDuplicatRow = false) {
            // An unparsable key is logged and the row is dropped, so nothing is added.
            if (!TryGetTnAn(tnAnStr, out int tn, out int an)) {
                Share.WriteLine("ReportData.AddChannelRow: Invalid channel key: " + tnAnStr, isError: true);
            } else AddChannelRow(tn, an, tnAnStr, row, link, header, chType, standard, isCheckDuplicatRow);
        }

        /// <summary>
        /// Appends one row to the channel matching all four key parts, or starts a new channel with
        /// it. A null or empty row returns without logging.
        /// </summary>
        public void AddChannelRow(int tn, int an, string tnAnStr, string[] row, string link, string header,
                                  HarReport.HarmonicType chType, Limits.StandardType standard,
                                  bool isCheckDuplicatRow = false) 
        {
            // Check null row and empty row
            if (row == null) return;
            int rowLen = row.Length;
            if (rowLen <= 0) return;
            
            var newID = new ChannelID(tn, an, chType, standard);
            var ci = IndexOfChId(newID);
            if (ci < 0)  // new channel, add without copy
                Channels.Add(new ChannelData(newID, tnAnStr, header, row, link));
            else {   // existing channel, add row by row
                // With isCheckDuplicatRow set, the first cell of the new row is compared by value
                // with the first cell of each stored row, newest first. On a match the row is
                // dropped and the header is left unchanged. Example: with stored first cells "2"
                // and "3", a new row starting with "3" adds nothing.
                if (isCheckDuplicatRow) {
                    var rows = Channels[ci].Rows;
                    for (int ri = rows.Count - 1; ri >= 0; ri--) {
                        if (rows[ri][0] == row[0]) { // found duplicated order number in existing rows, skip
                            return;
                        }
                    }
                }
                Channels[ci].Rows.Add(row);
                Channels[ci].Link.Add(link);
                // An existing channel takes the latest caller's header.
                Channels[ci].Header = header;
            }
        } // AddChannelRow
        
        /// <summary>
        /// Appends a batch of rows with their links, where row[k] pairs with link[k]. The row and
        /// link checks run before the key is parsed, and every failure returns before anything is
        /// added, so a rejected batch leaves Channels unchanged. Unlike AddChannelRow, this method
        /// has no duplicate check.
        /// </summary>
        public void AddChannel(string tnAnStr, string[][] row, string[] link, string header,
                               HarReport.HarmonicType chType, Limits.StandardType standard) {
            // Check null row and empty row
            if (row == null) return;
            int rowLen = row.Length;
            if (rowLen <= 0) return;  // No data
            // Adjust for edge cases
            if (link == null) {  // no link data
                // A null link array becomes an array of nulls, so each row still gets one link
                // entry.
                link = new string[row.Length];
            } else if (row.Length != link.Length) {
                Share.WriteLine("ReportData.AddChannel: row.Length != link.Length.", isError: true);
                return; // Data mismatch
            }
            
            if (!TryGetTnAn(tnAnStr, out int tn, out int an)) {
                Share.WriteLine("ReportData.AddChannel: Invalid channel key: " + tnAnStr, isError: true);
                return;
            }

            var newId = new ChannelID(tn, an, chType, standard);
            int ci = IndexOfChId(newId);
            if (ci < 0) {
                // Index of the channel about to be appended, taken before Add.
                ci = Channels.Count;
                // Add first channel by reference
                Channels.Add(new ChannelData(newId, tnAnStr, header, row[0], link[0]));
                // Prepare list capacity       
                Channels[ci].Rows.Capacity = rowLen;  // Set capacity to avoid reallocation
                // rowLen covers the whole batch, since the constructor already holds row[0] and
                // link[0].
                Channels[ci].Link.Capacity = rowLen;  // Set capacity to avoid reallocation
                // Add rest channel rows
                for (int i = 1; i < rowLen; i++) {
                    Channels[ci].Rows.Add(row[i]);
                    Channels[ci].Link.Add(link[i]);
                }
            } else {
                Channels[ci].Header = header; //Existing channel, update header
                for (int i = 0; i < row.Length; i++) {
                    Channels[ci].Rows.Add(row[i]);
                    Channels[ci].Link.Add(link[i]);
                }
            }
        } // AddChannel

        /// <summary>
        /// Builds a new outer array on each call, but its inner arrays are the stored row arrays
        /// themselves. Index i matches Channels[i] and GetLinkArray()[i].
        /// </summary>
        public string[][][] GetTableArray() {
            string[][][] tableArray = new string[Channels.Count][][];
            for (int i = 0; i < Channels.Count; i++) {
                tableArray[i] = Channels[i].Rows.ToArray(); // Convert list of rowa to array .
            }
            return tableArray;
        }
        public string[][] GetLinkArray() {
            string[][] linkArray = new string[Channels.Count][];
            for (int i = 0; i < Channels.Count; i++) {
                linkArray[i] = Channels[i].Link.ToArray(); // Convert list of rowa to array .
            }
            return linkArray;
        }

        /// <summary>
        /// Parses "T&lt;digits&gt;A&lt;digits&gt;", so "T12A3" gives tn 12 and an 3. Without an
        /// 'A', every remaining character is read into tn and an stays 0: "T123" gives tn 123, an
        /// 0, and "TA12" gives tn 0, an 12. Any other character logs an error and returns false,
        /// with tn possibly partly accumulated.
        /// </summary>
        private bool TryGetTnAn(string tnAnStr, out int tn, out int an) {
            tn = 0; an = 0;
            // Required minimum length
            if (string.IsNullOrEmpty(tnAnStr) || tnAnStr.Length < 4) {
                Share.WriteLine("ReportData2.GetChannelKey: Input is null or too short.", isError: true);
                return false;
            }
            if (tnAnStr[0] != 'T') {
                Share.WriteLine("ReportData2.GetChannelKey: Not start with T.", isError: true);
                return false;
            }
            
            int tLen = tnAnStr.Length;
            int i = 1;               // start after the 'T'
            // Parse the digits for T
            for (; i < tLen; i++) {
                char c = tnAnStr[i];
                if (c == 'A') {
                    i++; // Move past the 'A'
                    break;
                }
                int d = c - '0';
                // Casting to uint makes characters below '0' wrap to large values, so one
                // comparison rejects both sides of the digit range.
                if ((uint)d <= 9u) {
                    tn = tn * 10 + d;
                } else {
                    Share.WriteLine("ReportData2.GetChannelKey: Invalid character in T number.", isError: true);
                    return false; // Invalid character in T number
                } 
            }
            // Parse the digits for A
            for (; i < tLen; i++) {
                char c = tnAnStr[i];
                int d = c - '0';
                if ((uint)d <= 9u) {
                    an = an * 10 + d;
                } else {
                    Share.WriteLine("ReportData2.GetChannelKey: Invalid character in A number.", isError: true);
                    return false; // Invalid character in A number
                }
            }
            return true;
        }

        private int IndexOfChId(ChannelID key) {
            for (int i = 0; i < Channels.Count; i++) {
                if (Channels[i].ID.Equals(key)) return i;
            }
            return -1;
        }

    } //// class HarReportData 
} 
