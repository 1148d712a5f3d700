/*
 * Produces a single HTML report page in which each section's table rows and notes are embedded as
 * array literals in small scripts rather than as HTML rows. InitializeReport creates the shared
 * body builder and must come first. Each AddReport call then appends a numbered section with a
 * header, empty notes and table placeholders, and a script that pushes the section's arrays onto
 * window.ReportSections. GenerateReport wraps the body with the page head, toolbar and script
 * constants, then writes the file. JsonConvert supplies the writers, which append straight into
 * that builder, and the readers of quoted-string arrays that ReportParser calls; ReportType maps
 * short names to an enum.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using SolmeTo.Shared;

namespace SolmeTo.PowerQuality.Reporting.Html {
    /// <summary>
    /// Every Serialize overload follows one contract. A null input becomes the text null. When the
    /// caller passes a builder, the output is appended to it and the method returns null; otherwise
    /// a new builder is used and its text is returned. Elements are separated by commas, with none
    /// after the last.
    /// </summary>
    public static class JsonConvert {
        // 3. String[][] -> JSON
        public static string Serialize(string[][] input1, string[][] input2, string separator,
                                       StringBuilder sb = null) {
            // Merges two string grids cell by cell, writing input1[i][j], the separator and
            // input2[i][j] inside one pair of quotes; for example, input1 [["1","2"]], input2
            // [["x"]] and separator "|" give [["1|x","2"]]. A null input2, or one with a different
            // outer length, is ignored and input1 is written alone through the escaping overload.
            // Cells written here are not escaped.
            if (input2 == null) return JsonConvert.Serialize(input1, sb);
            if (input1 == null) {
                if (sb == null) {
                    return "null";
                } else {
                    sb.Append("null");
                    return null;
                }
            }
            int outerLength = input1.Length;
            if (input2.Length != outerLength) return JsonConvert.Serialize(input1, sb);
            bool isSbCreated = false;
            if (sb == null) {
                sb = new StringBuilder();
                isSbCreated = true;
            }
            sb.Append("[");
            for (int i = 0; i < outerLength; i++) {
                sb.Append("[");
                int innerLength = input1[i].Length;
                for (int j = 0; j < innerLength; j++) {
                    // A null or shorter row in input2 leaves the remaining input1 cells plain.
                    if (input2[i] != null && j < input2[i].Length) {
                        sb.Append("\"").Append(input1[i][j]).Append(separator).Append(input2[i][j])
                          .Append("\"");
                    } else {
                        sb.Append("\"").Append(input1[i][j]).Append("\"");
                    }
                    if (j < innerLength - 1) sb.Append(",");
                }
                sb.Append("]");
                if (i < outerLength - 1) sb.Append(",");
            }
            sb.Append("]");
            if (isSbCreated) return sb.ToString();
            else return null;
        }
        /// <summary>
        /// A null cell passes null through ?. to Append, which writes nothing, so the cell reads
        /// back as an empty string.
        /// </summary>
        public static string Serialize(string[][] input, StringBuilder sb = null) {
            if (input == null) {
                if (sb == null) {
                    return "null";
                } else {
                    sb.Append("null");
                    return null;
                }
            }
            bool isSbCreated = false;
            if (sb == null) {
                sb = new StringBuilder();
                isSbCreated = true;
            }
            sb.Append("[");
            for (int i = 0; i < input.Length; i++) {
                sb.Append("[");
                for (int j = 0; j < input[i].Length; j++) {
                    // Cell text goes between quotes with backslashes and quotes escaped;
                    // Deserialize1D reads it back by scanning to the next quote not preceded by a
                    // backslash.
                    sb.Append("\"").Append(input[i][j]?.Replace("\\", "\\\\").Replace("\"", "\\\""))
                      .Append("\"");
                    if (j < input[i].Length - 1) sb.Append(",");
                }
                sb.Append("]");
                if (i < input.Length - 1) sb.Append(",");
            }
            sb.Append("]");
            if (isSbCreated) return sb.ToString();
            else return null;
        }

        public static string Serialize(int[][] input, StringBuilder sb = null) {
            if (input == null) {
                if (sb == null) {
                    return "null";
                } else {
                    sb.Append("null");
                    return null;
                }
            }
            bool isSbCreated = false;
            if (sb == null) {
                sb = new StringBuilder();
                isSbCreated = true;
            }
            sb.Append("[");
            for (int i = 0; i < input.Length; i++) {
                sb.Append("[");
                for (int j = 0; j < input[i].Length; j++) {
                    sb.Append(input[i][j]);
                    if (j < input[i].Length - 1) sb.Append(",");
                }
                sb.Append("]");
                if (i < input.Length - 1) sb.Append(",");
            }
            sb.Append("]");
            if (isSbCreated) return sb.ToString();
            else return null;
        }

        // 4. int[] -> JSON
        public static string Serialize(int[] input, StringBuilder sb = null) {
            if (input == null) {
                if (sb == null) {
                    return "null";
                } else {
                    sb.Append("null");
                    return null;
                }
            }
            bool isSbCreated = false;
            if (sb == null) {
                sb = new StringBuilder();
                isSbCreated = true;
            }
            sb.Append("[");
            for (int i = 0; i < input.Length; i++) {
                sb.Append(input[i]);
                if (i < input.Length - 1) sb.Append(",");
            }
            sb.Append("]");
            if (isSbCreated) return sb.ToString();
            else return null;
        }

        /// <summary>
        /// Each value is formatted with format under the invariant culture, so the decimal
        /// separator is always '.'. With the default "0.000", 1.23456f becomes 1.235 and 2f becomes
        /// 2.000.
        /// </summary>
        public static string Serialize(float[] input, StringBuilder sb = null,
                                       string format = "0.000") {
            if (input == null) {
                if (sb == null) {
                    return "null";
                } else {
                    sb.Append("null");
                    return null;
                }
            }
            bool isSbCreated = false;
            if (sb == null) {
                sb = new StringBuilder();
                isSbCreated = true;
            }
            sb.Append("[");
            for (int i = 0; i < input.Length; i++) {
                sb.Append(input[i].ToString(format, CultureInfo.InvariantCulture));
                if (i < input.Length - 1) sb.Append(",");
            }
            sb.Append("]");
            if (isSbCreated) return sb.ToString();
            else return null;
        }

        /// <summary>
        /// Strings are placed between quotes as they are, without the escaping done for grids; a
        /// null element becomes "".
        /// </summary>
        public static string Serialize(string[] input, StringBuilder sb = null) {
            if (input == null) {
                if (sb == null) {
                    return "null";
                } else {
                    sb.Append("null");
                    return null;
                }
            }
            bool isSbCreated = false;
            if (sb == null) {
                sb = new StringBuilder();
                isSbCreated = true;
            }
            sb.Append("[");
            for (int i = 0; i < input.Length; i++) {
                sb.Append("\"").Append(input[i]).Append("\"");
                if (i < input.Length - 1) sb.Append(",");
            }
            sb.Append("]");
            if (isSbCreated) return sb.ToString();
            else return null;
        }


        /// <summary>
        /// Reads an array of string arrays from jsonInput between start_i and the exclusive end_i,
        /// where negative bounds mean the whole string. The range must begin with "[[" but not
        /// "[[[". For example, [["a","b"],["c"]] yields {"a","b"} and {"c"}. If any row fails to
        /// parse, the whole result is null.
        /// </summary>
        public static string[][] Deserialize2D(string jsonInput, int start_i = -1, int end_i = -1,
                                               int initD1Size = 8,
                                               int initD2Size = 52) {
            if (start_i < 0) start_i = 0;
            if (end_i < 0) end_i = jsonInput.Length;
            if (string.IsNullOrEmpty(jsonInput) || jsonInput.Length < 5 || jsonInput[start_i] != '['
                                                || jsonInput[start_i + 1] != '[' || jsonInput[start_i + 2] == '[') return null;
            var list = new List<string[]>(initD2Size);
            // The scan starts after the outer '[' and treats each '[' as the start of a row.
            // Commas and the outer ']' are skipped one character at a time, and scanning continues
            // to end_i, so end_i should stop at the end of the outer array.
            int i = start_i + 1;
            while (i < end_i) {
                if (jsonInput[i] == '[') {
                    int innerStart = i;
                    // Bracket depth is counted without regard to quotes, so a '[' or ']' inside
                    // cell text moves the end of the row. The search runs to the end of the
                    // string, not to end_i.
                    int innerEnd = FindMatchingBracket(jsonInput, innerStart);
                     if (innerEnd == -1) return null;
                    string[] rowSegments = Deserialize1D(jsonInput, innerStart, innerEnd, initD1Size);
                    if (rowSegments == null) return null;
                    list.Add(rowSegments);
                    i = innerEnd + 1;
                } else {
                    i++;
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Reads one array of quoted strings in [start_i, end_i). Values must follow '[' or ','
        /// directly: any other character at a value's start, spaces included, returns null. "[]" is
        /// under the three-character minimum and also returns null. Escape sequences are kept in
        /// the token as written, and each token is trimmed.
        /// </summary>
        public static string[] Deserialize1D(string jsonInput, int start_i = -1, int end_i = -1,
                                             int initSize = 8) {
            if (start_i < 0) start_i = 0;
            if (end_i < 0) end_i = jsonInput.Length;
            if (string.IsNullOrEmpty(jsonInput) || end_i - start_i < 3 || jsonInput[start_i] != '['
                                                || jsonInput[start_i + 1] == '[') return null;
            var list = new List<string>(initSize);
            int i = start_i + 1;
            while (i < end_i) {
                if (jsonInput[i] != '\"') return null;
                i++;
                int valueStart = i;
                while (i < end_i && jsonInput[i] != '\"') {
                    // A backslash skips the next character, so an escaped quote does not end the
                    // value.
                    if (jsonInput[i] == '\\' && i + 1 < end_i) { i++; } // Skip escaped
                    i++;
                }
                if (i >= end_i) return null;
                string token = jsonInput.Substring(valueStart, i - valueStart);
                list.Add(token.Trim());
                i++;
                // Reaching end_i here also ends the loop, which is the normal exit when
                // Deserialize2D passes the row's ']' as end_i. Any character other than ',' or ']'
                // is left for the quote check, which then returns null.
                if (i < end_i) {
                    if (jsonInput[i] == ',') {
                        i++;
                    } else if (jsonInput[i] == ']') {
                        break;
                    } 
                }
            }
            return list.ToArray();
        }
        
        private static int FindMatchingBracket(string s, int start) {
            int depth = 1;
            for (int i = start + 1; i < s.Length; i++) {
                if (s[i] == '[') depth++;
                else if (s[i] == ']') {
                    depth--;
                    if (depth == 0) return i;
                }
            }
            return -1;
        }
    } // JsonConvert



    /// <summary>
    /// GetEnum maps by position, Names[i] to enum value i, so both lists must keep the same order
    /// and length. "2VSHW" gives VSTHWRep, and an unknown or null name gives NoType.
    /// </summary>
    public static class ReportType {
        public enum Type {
            NoType, VSTHDRep, VSTHWRep, VSTHYRep, STHWRep, STHYRep
        }
        
        private static readonly string[] Names = {
            "0NoT", "1VSHD", "2VSHW", "3VSHY", "4SHW", "5SHY"
        };
        
        public static Type GetEnum(string name) {
            // Linear search is faster for small arrays with warm cache
            for (int i = 0; i < Names.Length; i++) {
                if (Names[i] == name) return (Type)i;
            }
            return Type.NoType;
        }
    } // ReportType

    /// <summary>
    /// _sectionIndex gives each section its number, used in its ids (RpSec0, table0, notes0 and
    /// ntsEx0 for the first section), so the sections of one report have distinct ids.
    /// hasPqLineGroup becomes true once any section carries line-group data, and InitializeReport
    /// does not reset it.
    /// </summary>
    public class HtmlReport {
        private string _reportTitle;
        private string _reportHeader;
        private StringBuilder _reportHtmlBody;
        private int _sectionIndex = 0;
        private bool hasPqLineGroup = false; // Line group view is only available for PQ reports
        
        /// <summary>
        /// Discards any earlier body and restarts numbering at 0. AddReport appends to the builder
        /// created here, so this method has to be called first.
        /// </summary>
        public void InitializeReport(string rTitle, string rHeader) {
            _reportTitle = rTitle;
            _reportHeader = rHeader;
            _sectionIndex = 0;
            _reportHtmlBody = new StringBuilder(32768);
        } 

        /// <summary>
        /// Appends one section; only a null tableHeaderCell is refused, with a log message. header
        /// and comment are inserted as they are, while header-cell text is HTML-encoded. Each inner
        /// array of tableHeaderCell is one header row, and colspan or rowspan is written only when
        /// it is above 1.
        /// </summary>
        public void AddReport(string header, TableHeaderCell[][] tableHeaderCell, string[][] data,
                              string[] notes = null, string[] notesExtra = null, string comment = "",
                              string[] link = null, string lgView = null, string lGroup = null,
                              string lName = null, string ntsExIndicator = null) {
            if (tableHeaderCell == null) {
                Share.WriteLine("HtmlReport.AddReport: tableHeaderCell is null. Report section not added.", isError: true);
                return;
            }
            string idx = _sectionIndex.ToString();
            // section container
            _reportHtmlBody.Append("\n<div id='RpSec").Append(idx).Append("'>\n");
            if (!string.IsNullOrWhiteSpace(comment)) _reportHtmlBody.Append("<!--")
                    .Append(comment).Append("-->\n");
            // header
            if (!string.IsNullOrWhiteSpace(header))
                _reportHtmlBody.Append("<h2>").Append(header).Append("</h2>\n");
            // notes container
            _reportHtmlBody.Append("<div class='notes-line'>\n");
            // Both divs and the table body are left empty; only their ids go into the section's
            // script object, beside the arrays.
            _reportHtmlBody.Append(" <div id='ntsEx").Append(idx).Append("' class='notesExtra'></div>\n");
            _reportHtmlBody.Append(" <div id='notes").Append(idx).Append("' class='notes'></div>\n").Append("</div>\n");
            // table
            _reportHtmlBody.Append("<table id='table").Append(idx).Append("' border='1'>\n");
            _reportHtmlBody.Append(" <thead>");
            foreach (var rows in tableHeaderCell) {   // for each row
                _reportHtmlBody.Append("<tr>");        // table row start tag
                foreach (var cell in rows) {          // for each cell in this row
                    _reportHtmlBody.Append("<th");
                    if (cell.ColSpan > 1)          // add colspan attribute at the end, 
                        _reportHtmlBody.Append(" colspan='").Append(cell.ColSpan).Append("'");
                    if (cell.RowSpan > 1)          // add rowspan attribute at the end, 
                        _reportHtmlBody.Append(" rowspan='").Append(cell.RowSpan).Append("'");
                    // end the tag and write the cell content
                    _reportHtmlBody.Append(">").Append(WebUtility.HtmlEncode(cell.Text)).Append("</th>");
                }
                _reportHtmlBody.Append("</tr>");       // table row end tag
            }

            _reportHtmlBody.Append("</thead>\n");
            _reportHtmlBody.Append(" <tbody></tbody>\n</table>\n</div>\n");
            
            // JSON mini script
            _reportHtmlBody.Append("<script class='rpDat'>\n")
              .Append(" window.ReportSections=window.ReportSections||[];\n")
              .Append(" window.ReportSections.push({\n ").Append(" tableId: '").Append("table")
              .Append(idx).Append("',").Append(" notesId: '").Append("notes").Append(idx).Append("',")
              .Append(" ntsExId: '").Append("ntsEx").Append(idx).Append("'");

            // Each field starts on its own line after ",\n". ReportParser.GetJsonData and
            // GetJsonLink rely on this layout: they skip a fixed number of lines after the script
            // tag (three to reach data, six to reach link) and end the value before the line's
            // last two characters. Adding or moving lines in this script shifts what they read.
            // Null arrays are written as null.
            _reportHtmlBody.Append(",\n  data: "); JsonConvert.Serialize(data, _reportHtmlBody);
            _reportHtmlBody.Append(",\n  ntsEx: "); JsonConvert.Serialize(notesExtra, _reportHtmlBody);
            _reportHtmlBody.Append(",\n  notes: "); JsonConvert.Serialize(notes, _reportHtmlBody);
            _reportHtmlBody.Append(",\n  link: "); JsonConvert.Serialize(link, _reportHtmlBody);
            // Added only when all four strings are non-empty. lgView and ntsExIndicator are
            // inserted raw inside brackets, and lGroup and lName inside single quotes, so "1,2",
            // "0", "G" and "N" give lgView: [[1,2],[0],'G','N'].
            if (!string.IsNullOrEmpty(lgView) && !string.IsNullOrEmpty(lGroup) && !string.IsNullOrEmpty(lName)
                    && !string.IsNullOrEmpty(ntsExIndicator)) {
                hasPqLineGroup = true;  // overall include JS_LINE_GROUP script
                // Add line group data information
                _reportHtmlBody.Append(",\n  lgView: [[").Append(lgView).Append("],[")
                               .Append(ntsExIndicator).Append("],'").Append(lGroup).Append("','")
                               .Append(lName).Append("']");
            }
            _reportHtmlBody.Append("\n});\n</script>");
            _sectionIndex++;
        }
        
        /// <summary>
        /// Builds the page as one string: title, style, logo and header, a toolbar whose line-group
        /// button starts hidden, the collected sections, then the script constants. The line-group
        /// script is included only when some section set hasPqLineGroup. Without InitializeReport
        /// the body is null and contributes nothing. The title and header are inserted as they are.
        /// Returns 0 once the write call returns.
        /// </summary>
        public int GenerateReport(string fName) {
            string lgJsDef = hasPqLineGroup ? ReportConstants.JS_LINE_GROUP : "";
            // Assemble HTML document
            string html = "<!DOCTYPE html><html lang='en'>\n" +
                "<head>\n<meta charset='UTF-8' name='viewport' content='width=device-width'>\n" +
                "<title>" + _reportTitle + "</title>\n" + "<style>" + ReportConstants.HTML_STYLE + "</style>\n" +
                "</head>\n" + "<body>\n" + "<div class='header-logo-container'>\n" + ReportConstants.HtmlAppLogo + 
                "\n" + "<h1>" + _reportHeader + "</h1>\n" + "</div>\n" + "<hr class='header-line' />\n" +
                "<div id='toolBar' class='no-print'>\r\n" +
                " <button id='rowFilterToggle' class='no-print' type='button'>Filter Rows</button>\r\n" +
                " <button id='rowFilterReset' class='no-print' type='button'>Reset Filter</button>\r\n" +
                " <button id='lgViewButton' class='no-print' type='button' hidden>Open Line Group View</button>\r\n" +
                " <div id='rowFilterPanel' class='no-print' hidden><select id='rowFilterSelect' multiple size='8'></select></div>\r\n" +
                "</div>" + _reportHtmlBody?.ToString() + "\n<script>" + ReportConstants.JS_GENERAL +
                ReportConstants.JS_ROW_FILTER + lgJsDef + "</script>\n" + "</body>\n" + "</html>";
            Share.WriteAllTextWithRetry(fName, html, Encoding.UTF8, FileShare.Read, 150, 50);
            return 0;
        }
    } // class HtmlReport
}  // namespace SolmeTo.PowerQuality.Reporting.Html
