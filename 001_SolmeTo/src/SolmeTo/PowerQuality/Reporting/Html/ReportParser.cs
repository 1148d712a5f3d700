using System;
using SolmeTo.Shared;
using ElmeVo;

namespace SolmeTo.PowerQuality.Reporting.Html {
    /// <summary>
    /// Walks a report written by HtmlReport one section at a time. I1 and I2 are shared cursors set
    /// by the locating methods and read by GetJsonData and GetJsonLink.
    /// </summary>
    public class ReportParser {
        private readonly string _html;
        /// <summary>
        /// Set once the rpDat script has been found; every other locator clears it, so GetJsonData
        /// and GetJsonLink search again after any other move.
        /// </summary>
        private bool _isInJsonSection;

        public int SectionStart { get; private set; }
        public int SectionEnd { get; private set; }
        public int SectionLength => SectionEnd - SectionStart;

        public int I1 { get; private set; }  // Index after first string       
        public int I2 { get; private set; }  // Index of the second string        

        public ReportParser(string html) {
            SectionStart = 0;
            SectionEnd = -1;  // Indicate invalid position
            I1 = -1;
            I2 = -1;
            _html = html;
            _isInJsonSection = false;
        }

        /// <summary>
        /// Returns true when no further section exists, and false when SectionStart and SectionEnd
        /// now bound the next one. 14 is the length of "&lt;div id='RpSec", so SectionStart lands
        /// on the section number. SectionEnd is the next marker or the end of the text.
        /// </summary>
        public bool NextSection() {
            _isInJsonSection = false;
            if (SectionEnd < 0) { // first search as a later I1, I2 are set.
                SectionStart = _html.IndexOf("<div id='RpSec", SectionStart, StringComparison.Ordinal);
                if (SectionStart < 0) return true;
                SectionStart += 14;
            } else {
                if (SectionEnd >= _html.Length) return true;
                // Starts past the marker that ended the previous section.
                SectionStart = SectionEnd + 14;
            }
            SectionEnd = _html.IndexOf("<div id='RpSec", SectionStart, StringComparison.Ordinal);
            if (SectionEnd < 0) SectionEnd = _html.Length;
            return false;
        }

        public string GetH2Text() {  // Get report section title text
            _isInJsonSection = false;
            return GetTagText("<h2>", "</h2>");
        }

        /// <summary>
        /// Sets I1 just after the opening tag and I2 just after the closing tag. If no opening tag
        /// is found, I1 and I2 are -1 and the result is null.
        /// </summary>
        private string GetTagText(string openingTag, string closingTag) {
            I1 = _html.IndexOf_SE(openingTag, SectionStart, SectionEnd);            // Index after opening tag 
            if (I1 < 0) {
                I2 = -1;
                return null;
            }
            I1 += openingTag.Length;
            I2 = _html.IndexOf_SE(closingTag, I1, SectionEnd);                       // Index of closing tag
            if (I2 < I1) return null;
            string textValue = _html.Substring(I1, I2 - I1).Trim();
            I2 += closingTag.Length;  // Index after closing tag
            return textValue;
        }
        /// <summary>
        /// Like GotoTagTextIndex, but I1 and I2 are left unchanged. Returns (start of text, index
        /// of closing tag), or (-1, -1).
        /// </summary>
        public (int valueStart, int valueEnd) GetTagTextIndex(string openingTag, string closingTag, 
                                                      int searchStart_i = -1, int searchEnd_i = -1) {
            if (searchStart_i < 0) searchStart_i = SectionStart; // Default to current section
            if (searchEnd_i < 0) searchEnd_i = SectionEnd;   // Default to current section
            // Find opening tag
            int ts = _html.IndexOf_SE(openingTag, searchStart_i, searchEnd_i);            // Index after opening string 
            if (ts < 0) return (-1, -1);
            ts += openingTag.Length;
            int te = _html.IndexOf_SE(closingTag, ts, searchEnd_i);                    // Index of closing string
            if (te < ts) return (-1, -1); // Not found
            return (ts, te); // Return the index positions for the tag text
        }
        /// <summary>
        /// Relies on the script layout written by AddReport: after the opening tag come the
        /// ReportSections line, the push line, the tableId line, then the data line.
        /// </summary>
        public string[][] GetJsonData(int searchStart_i = -1, int searchEnd_i = -1) {
            if (!_isInJsonSection) {
                if (searchStart_i <0) searchStart_i = SectionStart;
                if (searchEnd_i <0) searchEnd_i = SectionEnd;
                GotoJsonSection(searchStart_i, searchEnd_i);
                if (!_isInJsonSection) return null;
            }
            // I1 points to start after the opening script tag.
            // I2 points right after the closing script tag.
            // Skip [EOL]:
            int lineEnd_i = I1;
            while (_html[lineEnd_i] == '\n') lineEnd_i++; 
            // Jump to the start of data: skip three lines.
            for (int i = 0; i < 3; i++) {
                // Three line breaks lead to the data line.
                lineEnd_i = _html.IndexOf_SE('\n', lineEnd_i, I2) + 1;
                if (lineEnd_i <= 0) return null;
            }
            int lineStart_i = lineEnd_i;
            lineEnd_i = _html.IndexOf_SE('\n', lineStart_i, I2) + 1; // Find start of line after data line
            if (lineEnd_i <= 0) return null;
            // Now find "data:".
            int valueStart_i = -1;
            // If "data:" is not on the expected line, the following lines up to I2 are tried.
            while (lineEnd_i > 1) {
                valueStart_i = _html.IndexOf_SE("data:", lineStart_i, lineEnd_i);
                if (valueStart_i < 0) {
                    lineStart_i = lineEnd_i;
                    lineEnd_i = _html.IndexOf_SE('\n', lineStart_i, I2) + 1;
                } else {
                    break;
                }
            } // end while (lineEnd_i > 1)
            if (lineEnd_i < 0) return null; // No new line found
            valueStart_i += 5;
            while (_html[valueStart_i] == ' ') valueStart_i++; // Skip leading spaces
            // lineEnd_i is the start of the next line; minus 2 drops the newline and the comma before
            // it. For "  data: [["1"]],\n" the range runs from the first '[' to the last ']',
            // since the end index is exclusive.
            lineEnd_i -= 2;  // Skip "\n" and " "
            // _html : valueStart_i, [ , ..., ], +  lineEnd_i
            // _html : lineStart_i , [ , ..., + , lineEnd_i
            try {
                // An exception while parsing gives null, and so does an empty table.
                string[][] json = JsonConvert.Deserialize2D(_html, valueStart_i, lineEnd_i);
                return (json != null && json.Length > 0) ? json : null;
            } catch {
                return null;
            }
        }
        public string[] GetJsonLink(int searchStart_i = -1, int searchEnd_i = -1) {
            if (!_isInJsonSection) {
                if (searchStart_i <0) searchStart_i = SectionStart;
                if (searchEnd_i <0) searchEnd_i = SectionEnd;
                GotoJsonSection(searchStart_i, searchEnd_i);
                if (!_isInJsonSection) return null;
            }
            // I1 points to start after the opening script tag.
            // I2 points right after the closing script tag.
            // Skip [EOL]:
            int lineEnd_i = I1;
            while (_html[lineEnd_i] == '\n') lineEnd_i++; 
            // Jump to the start of link: skip six lines.
            for (int i = 0; i < 6; i++) {
                // Six line breaks pass data, ntsEx and notes to reach the link line.
                lineEnd_i = _html.IndexOf_SE('\n', lineEnd_i, I2) + 1;
                if (lineEnd_i <= 0) return null;
            }
            int lineStart_i = lineEnd_i;
            lineEnd_i = _html.IndexOf_SE('\n', lineStart_i, I2) + 1; // Find start of line after link line
            if (lineEnd_i <= 0) return null;
            // Now find "link:".
            int valueStart_i = -1;
            while (lineEnd_i > 1) {
                valueStart_i = _html.IndexOf_SE("link:", lineStart_i, lineEnd_i);
                if (valueStart_i < 0) {
                    lineStart_i = lineEnd_i;
                    lineEnd_i = _html.IndexOf_SE('\n', lineStart_i, I2) + 1;
                } else {
                    break;
                }
            } // end while (lineEnd_i > 1)
            if (lineEnd_i < 0) return null; // No new line found
            valueStart_i += 5;
            while (_html[valueStart_i] == ' ') valueStart_i++; // Skip leading spaces
            // The link line ends with ',' when lgView follows, or with ']' when the script closes;
            // in both cases Deserialize1D stops when it reaches the end index.
            lineEnd_i -= 2;  // Skip "\n" and " "
            // _html : valueStart_i, [ , ..., ], +  lineEnd_i
            // _html : lineStart_i , [ , ..., + , lineEnd_i
            try {
                return JsonConvert.Deserialize1D(_html, valueStart_i, lineEnd_i);
            } catch {
                return null;
            }
        }
        
        private void GotoJsonSection(int searchStart_i, int searchEnd_i) {
            var (start_i, end_i) = GotoTagTextIndex("<script class='rpDat'>",
                                                    "</script>",
                                                    searchStart_i, searchEnd_i);
            if (start_i < 0 || start_i > end_i) {
                _isInJsonSection = false;
            } else _isInJsonSection = true;
        }

        // Locate the indexes to a tag text and set I1, I2 to them.
        public (int textStart, int textEnd) GotoTagTextIndex(string openingTag, string closingTag, 
                                                             int searchStart_i = -1, int searchEnd_i = -1) {
            _isInJsonSection = false;
            if (searchStart_i < 0) searchStart_i = SectionStart; // Default to current section
            if (searchEnd_i < 0) searchEnd_i = SectionEnd;   // Default to current section
            // Find opening tag
            int ts = _html.IndexOf_SE(openingTag, searchStart_i, searchEnd_i);            // Index after opening string 
            if (ts < 0) return (-1, -1);
            ts += openingTag.Length;
            int te = _html.IndexOf_SE(closingTag, ts, searchEnd_i);                    // Index of closing string
            if (te < ts) return (-1, -1); // Not found
            I1 = ts;
            I2 = te + closingTag.Length; // Index after closing string
            return (ts, te); // Return the index positions for the tag text
        }
        /// <summary>
        /// Values outside the current section or in reverse order are ignored without notice.
        /// </summary>
        public void SetI1I2(int newI1, int newI2) {
            _isInJsonSection = false;
            if (SectionStart <= newI1 && newI1 <= newI2 && newI2 <= SectionEnd) {
                I1 = newI1;
                I2 = newI2;
            } 
        }
        public void SetI2(int newI2) {
            _isInJsonSection = false;
            if (I1 < newI2 && newI2 <= SectionEnd) I2 = newI2;
        }
        public (int startIdx, int endIdx) GetCommentIndex() {
            // These locals hide the I1 and I2 properties, which stay unchanged.
            int I1 = _html.IndexOf_SE("<!--", SectionStart, SectionEnd);
            if (I1 > 0) {
                I1 += 4;
                int I2 = _html.IndexOf_SE("-->", I1, SectionEnd);
                if (I2 > I1) return (I1, I2);
            }
            return (-1, -1);
        }
        /// <summary>
        /// Reads "key=...;type=...;std=..." from the section comment, each field searched after the
        /// previous one; "key=T1A2;..." gives tnAnStr "T1A2". Returns 0 with all three, 1 with only
        /// key or key and type, -1 when key is missing or has no ';', -2 when the section has no
        /// comment.
        /// </summary>
        public int TryGetVariablesFromComment(out string tnAnStr, out string chType, out Limits.StandardType standard) {
            tnAnStr = null;
            chType = null;
            standard = Limits.StandardType.NoStandard;
            
            var (c1, c2) = GetCommentIndex();
            if (c1 > 0 && c2 > c1) {  // Found the comment section
                // Get tnAn
                int i = _html.IndexOf_SE("key=", c1, c2);
                if (i < 0) return -1;  // Not found
                i +=4;
                int i2 = _html.IndexOf_SE(';', i, c2);
                if (i2 < 0) return -1; // not found, parsing is failed.
                tnAnStr = _html.Substring(i, i2 - i).Trim();
                // Get chType ===============================================================
                i = _html.IndexOf_SE("type=", i2, c2);
                if (i < 0) return 1;    // Not found, only tnAnStr is gotten
                i += 5;
                i2 = _html.IndexOf_SE(';', i, c2);
                if (i2 < 0) return 1;    // Not found, only tnAnStr is gotten
                chType = _html.Substring(i, i2 - i).Trim();
                // Get standard =============================================================
                i = _html.IndexOf_SE("std=", i2, c2);
                if (i < 0) return 1;    // Not found, tnAnStr and chType are gotten
                i += 4;
                i2 = _html.IndexOf_SE(';', i, c2);
                // The last field may end at the end of the comment without a ';'.
                if (i2 < 0) i2 = c2;           // Use the rest of section as ending index.
                string s = _html.Substring(i, i2 - i).Trim();
                standard = Limits.GetStandardType(s);
               return 0;  // Success
            } else {
                return -2;  // Not found
            }
        }

        /// <summary>
        /// Builds a channel key from a header such as "T1: ...&lt;br&gt;A2: ...", giving "T1A2".
        /// The first ':' must be at index 5 or earlier, and the A label may be at most 5
        /// characters; the first 'A' after "&lt;br&gt;" is taken as the start of that label. h2Text
        /// must be non-empty, because index 0 is read before any check.
        /// </summary>
        public static int TryGetTnAnStrFromH2Text(string h2Text, out string tnAnStr) {
            // h2Text is expected to be in the format "Tn: ...<br>...An: ...".
            tnAnStr = null;
            if (h2Text[0] != 'T') return -1; // Invalid format
            int s = h2Text.IndexOf(':');
            if (s < 0 || s > 5) return -1; // Invalid format
            int e = h2Text.IndexOf("<br>", s, StringComparison.Ordinal);
            if (e < 0) return -1; // Invalid format
            e += 4;
            e = h2Text.IndexOf('A', e);
            if (e < 0) return -1; // Not found
            tnAnStr = h2Text.Substring(0, s).Trim();
            int i = h2Text.IndexOf(':', e);                              // Index of second ':'
            if (i < e || i - e > 5) return -1; // Invalid format
            tnAnStr += h2Text.Substring(e, i - e).Trim();
            return 0;
        }
    } // class ReportParser
}
