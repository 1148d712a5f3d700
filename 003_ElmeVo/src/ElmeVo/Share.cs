/*
 * Shared application services in one static helper class. It routes messages to an optional log
 * text box and a trace object, records the last exception text, and signals other processes by
 * creating command files. It saves string lists only when their content has changed, moving older
 * copies into numbered backups first. It also prunes old data files by write time, builds zip
 * archives, and parses integers, IP addresses, UTC offsets and "key=value" lines; two reader
 * classes load such lines from an .inf file into a dictionary and skip files over 10 MB. A second
 * namespace holds an alarm table that merges per-alarm LED bits and numbered output bits into
 * masks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

using QuaneBex;
using ElvoVo;
using System.Linq;
using System.IO.Compression;

namespace ElmeVo
{
    /// <summary>
    /// Process-wide state and helpers with only static members, so values such as LogTextBox, Trace
    /// and BINDir, once set, are seen by every caller, including RecInf and InfFile.
    /// </summary>
    public static class Share
    {
        #region Public Member(s)

        public static string DataPath { get; set; } = "";

        public static string SetupPath { get; set; } = "";

        public static int RecID { get; set; } = 0;
        public static string RecIdStr = "";

        public static string RecorderName { get; set; }
        public static string BINDir { get; set; } = "";
        public static string GdrvDir { get; set; } = "";
        public static string GdrvBackupDir { get; set; } = "";
        public static string GdatDir { get; set; } = "";

        /// <summary>
        /// Number of numbered copies that Backup(string) keeps; it is read on each call, so a
        /// change applies to the next rotation.
        /// </summary>
        public static int MaxBackups { get; set; } = 10;

        /// <summary>
        /// Optional output target; while it is null, WriteLine does nothing and
        /// WriteExceptionMessage can fall back to a message box.
        /// </summary>
        public static TextBox LogTextBox { get; set; } = null;

        public static bool AutoDST { get; set; } = false;

        public static string SelfAppName { get; set; } = "";

        /// <summary>
        /// Set just before Application.Exit is requested, so a too-high trace error rate triggers
        /// the exit only once.
        /// </summary>
        public static bool IsShareAskClosing { get; set; } = false;

        /// <summary>
        /// Optional trace sink; each use in this class checks it for null first, so logging still
        /// works without one.
        /// </summary>
        public static CTrace Trace = null;

        /// <summary>
        /// Path last passed to SaveToFile, or "Same File" when a save was skipped because the
        /// content matched.
        /// </summary>
        public static string RecentlySavedFileName { get; set; } = "";

        public static uint[] ip { get; set; } = { 192, 168, 203, 0 };

        /// <summary>
        /// Last error text, filled by SaveException and by a failed backup rotation; callers read
        /// it after a save returns true or a rotation gives up.
        /// </summary>
        public static string Err { get; set; } = "";

        public static int ErrCode { get; set; } = 0;
        #endregion

        /// <summary>
        /// Reports an exception as text: it adds the text to Trace as an error and then shows it
        /// either in a message box or in the log box. Null exceptions are ignored, and any failure
        /// while reporting shuts the application down instead of throwing.
        /// </summary>
        public static void WriteExceptionMessage(Exception ex, string msg = "", bool showMsgBox = false, [CallerMemberName] string caller = "")
        {
            if (ex == null)
                return;

            try
            {
                // With caller "Save" and msg "3", an exception with message "Access denied"
                // becomes "Exception(Save) - 3: Access denied".
                string exceptionMsg = "Exception";
                if (!string.IsNullOrEmpty(caller))
                    exceptionMsg += "(" + caller + ")";

                if (!string.IsNullOrEmpty(msg)) exceptionMsg += " - " + msg;
                string txt = exceptionMsg + ": " + ex.Message;

                if (Trace != null)
                {
                    Trace.Add(txt, true);
                    // IsShareAskClosing stops a second exit request once one has been made.
                    if (Trace.IsErrorRateTooLarge && !IsShareAskClosing)
                    {
                        // when the computer time is inappropriate, such as 1998,
                        // the trace error message will increase over time.
                        // To prevent this from happening, the recorder will stop recording.
                        Trace.Add("Exceed error rate. Close " + SelfAppName, false);
                        IsShareAskClosing = true;
                        System.Windows.Forms.Application.Exit();
                    }
                }

                // The non-short-circuit & evaluates both sides; the message box appears only when
                // there is no log box and showMsgBox is set. Otherwise WriteLine gets isTrace
                // false because the text already went to Trace above, which avoids a duplicate
                // entry. Without a log box, WriteLine itself is a no-op.
                if (LogTextBox == null & showMsgBox)
                    MessageBox.Show(txt, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    WriteLine(txt, true, false);
            }
            catch
            {
                // Any exception from Trace, the message box or the text box lands here, and no
                // further reporting is tried.
                IsShareAskClosing = true;   // the app doesn't know what Share.Err is.
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Stores the exception text in Err without logging it, so methods that return an error
        /// flag can expose the reason; ex must not be null because its Message is read.
        /// </summary>
        public static void SaveException(Exception ex, [CallerMemberName] string caller = "")
        {
            if (!string.IsNullOrEmpty(caller))
                Err = "Exception(" + caller + "): " + ex.Message;
            else Err = "Exception: " + ex.Message;
        }

        /// <summary>
        /// Appends one line to the log box, trimming old text first, and copies it to Trace when
        /// isTrace is set. With no log box nothing is written anywhere, not even to Trace.
        /// </summary>
        public static void WriteLine(string text, bool isError = true, bool isTrace = true)
        {
            if (LogTextBox == null)
                return;

            CheckTextLimit(LogTextBox);

            LogTextBox.AppendText(text + Environment.NewLine);
            if (isTrace && Trace != null)
                Trace.Add(text, isError);
        }

        /// <summary>
        /// Trace-only counterpart of WriteLine that works even when no log box exists.
        /// </summary>
        public static void WriteToTrace(string text, bool isError = true)
        {
            if (Trace != null)
                Trace.Add(text, isError);
        }
        /// <summary>
        /// Keeps a text box under roughly 50,000 characters by dropping the older first half. The
        /// cut moves forward from the midpoint to just past the next newline, scanning at most
        /// 1,000 characters, so the box restarts on a whole line. Example: with 60,000 characters
        /// and a newline at 30,010, the text from 30,011 on is kept.
        /// </summary>
        public static void CheckTextLimit(TextBox textBox)
        {
            if (textBox.TextLength > 50_000)
            {
                int ix = textBox.TextLength / 2;

                int tempix = ix;
                int maxIterations = 1_000;
                int count = 0;
                while (tempix < textBox.Text.Length && textBox.Text[tempix] != '\n' && count < maxIterations)
                {
                    tempix++;
                    count++;
                }
                // When the scan stopped on a newline or after 1,000 steps, the cut moves one past
                // that spot; only when it ran off the end does it fall back to the exact midpoint
                // ix.
                if (tempix < textBox.Text.Length) tempix++;
                else tempix = ix;

                textBox.Text = textBox.Text.Substring(tempix);
            }
        }

        /// <summary>
        /// Signals another process by creating a file named cmd in BINDir, optionally holding one
        /// line of msg. An existing file is left alone, so a pending command is neither overwritten
        /// nor repeated.
        /// </summary>
        public static void SendCmdFile(string cmd, string msg = null)
        {
            string fname = Path.Combine(BINDir, cmd);
            if (!File.Exists(fname))
            {
                using (FileStream fs = File.Create(fname))
                {
                    if (msg != null)
                    {
                        using (StreamWriter w = new StreamWriter(fs))
                        {
                            w.WriteLine(msg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True while the command file named cmd exists in BINDir; this checks the same path that
        /// SendCmdFile writes.
        /// </summary>
        public static bool CmdExists(string cmd)
        {
            string fname = Path.Combine(BINDir, cmd);
            return File.Exists(fname);
        }

        #region Public Methods
        /// <summary>
        /// Reads the digits at the very start of input: "42abc" gives 42 and "007" gives 7, while
        /// "abc", "" or " 42" give -1. Digits after the first non-digit are never read.
        /// </summary>
        public static int ExtractFirstPositiveInteger(string input)
        {
            int number = 0;

            // Count the leading characters that are digits
            int index = 0;
            while (index < input.Length && AppMath.IsAsciiDigit(input[index]))
            {
                index++;
            }

            if (index == 0)
                return -1;

            for (int i = 0; i < index; i++)
            {
                int digit = input[i] - '0';
                number = number * 10 + digit;
            }

            return number;
        }

        /// <summary>
        /// Replaces destFileName with sourceFileName; the destination is deleted first because
        /// File.Move will not overwrite an existing file.
        /// </summary>
        public static void MoveAndReplace(string sourceFileName, string destFileName)
        {
            if (File.Exists(destFileName)) 
                File.Delete(destFileName);
            File.Move(sourceFileName, destFileName);
        }

        /// <summary>
        /// Writes list to fname, one line per entry, unless the file already holds exactly the same
        /// lines. An existing file is first rotated into "_NN" backups by Backup. Returns false on
        /// success or when nothing needed saving (RecentlySavedFileName then reads "Same File"),
        /// and true on failure, with the reason in Err. A null list returns true without touching
        /// anything.
        /// </summary>
        public static bool SaveListToFileNBackups(List<string> list, string fname)
        {
            if (list == null)
                return true;

            try
            {
                List<string> list_old = new List<string>();
                // Collapses doubled backslashes so the existence check, the backup names and the
                // write all use one normalized path.
                fname = FilterDir(fname);
                if (File.Exists(fname))
                {
                    list_old.LoadFromFile(fname);

                    if (AreSameLists(list, list_old))
                    {
                        RecentlySavedFileName = "Same File";
                        return false;
                    }

                    Backup(fname);

                    return SaveToFile(list, fname);
                }
                else
                {
                    return SaveToFile(list, fname);
                }
            }
            catch (Exception ex)
            {
                SaveException(ex);
                return true;
            }
        }

        /// <summary>
        /// Rotate the backup fname.000#
        /// </summary>
        /// <param name="list"></param>
        /// <param name="fname"></param>
        /// <returns></returns>
        public static bool SaveListToFileRotationBackup(List<string> list, string fname)
        {
            // Same change check and return values as SaveListToFileNBackups. Here, though, the
            // current file is moved to a slot name.000 to name.999 in the same folder, where name
            // is the file name without its last extension, before the new content is written.
            if (list == null)
                return true;

            try
            {
                List<string> list_old = new List<string>();
                fname = FilterDir(fname);
                if (File.Exists(fname))
                {
                    list_old.LoadFromFile(fname);

                    if (AreSameLists(list, list_old))
                    {
                        RecentlySavedFileName = "Same File";
                        return false;
                    }

                    string dir = Path.GetDirectoryName(fname);
                    string basename = Path.GetFileName(fname);
                    string[] parts = fname.Split('.');
                    string name = "?", ext = "?";
                    (name, ext) = GetNameExtension(basename);

                    // Picks the first free "name.NNN" (000..999) in dir, or the oldest of the
                    // thousand once all exist. The live file is then moved there, replacing any
                    // existing backup in that slot.
                    string backup = GetBackNumber(dir, name);

                    // Example: for C:\data\setup.txt with setup.000 and setup.001 present, the
                    // file moves to C:\data\setup.002 and a fresh setup.txt is written.
                    string bakname = name + "." + backup;

                    string fullname = Path.Combine(dir, basename);
                    string fullbakname = Path.Combine(dir, bakname);
                    MoveAndReplace(fullname, fullbakname);

                    return SaveToFile(list, fname);
                }
                else
                {
                    return SaveToFile(list, fname);
                }
            }
            catch (Exception ex)
            {
                SaveException(ex);
                return true;
            }
        }

        // If fname = "Trace.txt", then backup "Trace.txt_##".
        public static void Backup(string fname)
        {
            // Rotates "name.ext" into "name.ext_01" to "name.ext_NN", keeping at most MaxBackups
            // copies, and the live file always takes the highest number. Existing backups are
            // sorted by name and renumbered from 01 without gaps. Any error just leaves a message
            // in Err, and a path with no folder part is not rotated.
            try
            {
                string folderPath = Path.GetDirectoryName(fname);
                if (string.IsNullOrEmpty(folderPath))
                    return;

                (string fileName, string extension) = GetNameExtension(Path.GetFileName(fname));

                string newFile;

                // With no dot in the name, the live file is the bare name and the backups are
                // named "name.__NN", because extension is replaced by "_".
                if (extension == "?")
                {
                    newFile = Path.Combine(folderPath, fileName);
                    extension = "_";
                }
                else newFile = Path.Combine(folderPath, fileName + "." + extension);

                // Sorting by name orders the backups by number as long as each keeps its two-digit
                // "_NN" suffix.
                string[] files = Directory.GetFiles(folderPath, fileName + "." + extension + "_*");

                Array.Sort(files);


                int i = 0;
                // When the limit is reached, the oldest files.Length - MaxBackups + 1 backups are
                // deleted to free one slot. Example with MaxBackups 10 and _01 to _10 present: _01
                // is deleted, _02 to _10 become _01 to _09, and the live file becomes _10.
                if (files.Length >= MaxBackups)
                {
                    for (; i <= files.Length - MaxBackups; i++)
                    {
                        File.Delete(files[i]);
                    }

                    for (int j = 0; i < files.Length; i++, j++)
                    {
                        string tempfile = Path.Combine(folderPath, fileName + "." + extension + "_" + (j + 1).ToString("D2"));
                        if (files[i] != tempfile)
                            File.Move(files[i], tempfile);
                    }
                    File.Move(newFile, Path.Combine(folderPath, fileName + "." + extension + "_" + MaxBackups.ToString("D2")));
                }
                else
                {
                    // Below the limit the existing backups are compacted: _01, _03 and _04 become
                    // _01, _02 and _03, and the live file becomes _04.
                    for (; i < files.Length; i++)
                    {
                        string tempfile = Path.Combine(folderPath, fileName + "." + extension + "_" + (i + 1).ToString("D2"));
                        if (files[i] != tempfile)
                            File.Move(files[i], tempfile);
                    }

                    File.Move(newFile, Path.Combine(folderPath, fileName + "." + extension + "_" + (i + 1).ToString("D2")));
                }
            }
            catch
            {
                Err = "Exception rotate Trace Backup File for " + SelfAppName;
            }
        }

        // if baseName = "Trace.txt", then backup "Trace.txt_##".
        public static void Backup(string folderPath, string fileName, string extension, int maxBackups)
        {
            // Same rotation as Backup(string), but folder, name, extension and limit are passed in
            // separately, so the live file is folderPath\fileName.extension and MaxBackups is not
            // used.
            try
            {
                string newFile = Path.Combine(folderPath, fileName + "." + extension);
                string[] files = Directory.GetFiles(folderPath, fileName + "." + extension + "_*");
                Array.Sort(files);


                int i = 0;
                if (files.Length >= maxBackups)
                {
                    for (; i <= files.Length - maxBackups; i++)
                    {
                        File.Delete(files[i]);
                    }

                    for (int j = 0; i < files.Length; i++, j++)
                    {
                        string tempfile = Path.Combine(folderPath, fileName + "." + extension + "_" + (j + 1).ToString("D2"));
                        if (files[i] != tempfile)
                            File.Move(files[i], tempfile);
                    }
                    File.Move(newFile, Path.Combine(folderPath, fileName + "." + extension + "_" + maxBackups.ToString("D2")));
                }
                else
                {
                    for (; i < files.Length; i++)
                    {
                        string tempfile = Path.Combine(folderPath, fileName + "." + extension + "_" + (i + 1).ToString("D2"));
                        if (files[i] != tempfile)
                            File.Move(files[i], tempfile);
                    }

                    File.Move(newFile, Path.Combine(folderPath, fileName + "." + extension + "_" + (i + 1).ToString("D2")));
                }
            }
            catch
            {
                Err = "Exception rotate Trace Backup File for " + SelfAppName;
            }
        }

        /// <summary>
        /// Compares two whole files as text, ignoring letter case; both files are read fully into
        /// memory, and a missing file throws.
        /// </summary>
        public static bool FileCompare(string file1, string file2)
        {
            string text1 = File.ReadAllText(file1);
            string text2 = File.ReadAllText(file2);

            return text1.Equals(text2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// C-style string-to-int conversion: it skips leading spaces, accepts one sign, then reads
        /// digits up to the first non-digit. Null, blank or digit-free input gives 0, and "12ab"
        /// gives 12. A result that would not fit is clamped, so "-99999999999" gives int.MinValue.
        /// </summary>
        public static int atoi(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return 0;

            int i = 0;
            int sign = 1;  // +1: positive, -1: negative
            int result = 0;
            int N = str.Length;

            // 1. Ignore leading spaces (trimming)
            while (i < N && str[i] == ' ')
                i++;

            // 2. Check for optional sign
            if (i < N && (str[i] == '+' || str[i] == '-'))
            {
                sign = (str[i] == '-') ? -1 : 1;
                i++;
            }

            // 3. Parse digits
            while (i < N && str[i] >= '0' && str[i] <= '9')
            {
                int d = str[i] - '0';

                // Check overflow (Int32 range: -2147483648 to 2147483647)
                if (result > (int.MaxValue - d) / 10)
                    return (sign == 1) ? int.MaxValue : int.MinValue;

                result = result * 10 + d;
                i++;
            }

            // 4. Apply sign
            return result * sign;
        }

        /// <summary>
        /// Asks every running process with this name to close its main window, then blocks until
        /// each one exits; with no match it returns at once. The wait has no timeout, so the caller
        /// stays blocked until the process ends.
        /// </summary>
        public static void CloseProcess(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);

            if (processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    // Gracefully close the process
                    process.CloseMainWindow();
                    WriteLine("Attempting to close: " + processName + "...", true, true);
                    WriteLine("Please close " + processName + " manually if it does not close automatically.", true, true);

                    // Wait for the process to close
                    process.WaitForExit();
                    WriteLine(processName + " successfully closed", true, true);
                }
            }
        }


        /// <summary>
        /// Launches filePath with Process.Start. Returns true only when a Process object comes
        /// back, and false when none is returned or the start throws; a thrown error is reported.
        /// </summary>
        public static bool StartProcess(string filePath)
        {
            try
            {
                if (Process.Start(filePath) != null)
                    return true;
                return false;
            }
            catch (Exception e)
            {
                WriteExceptionMessage(e);
                return false;
            }
        }


        /// <summary>
        /// Creates an empty marker file dir\command.extension if it is absent; errors during
        /// creation are reported, not thrown.
        /// </summary>
        public static void WriteCommand(string dir, string command, string extension)
        {
            string path = Path.Combine(dir, command + "." + extension);

            // Use this code to create the file.
            if (!File.Exists(path))
            {
                try
                {
                    using (File.Create(path))
                    {
                        // nothing to write
                    }
                }
                catch (Exception ex)
                {
                    WriteExceptionMessage(ex);
                }
            }
        }

        /// <summary>
        /// Keeps only the countThreshold newest files matching patternNoExt + ".dat", ordered by
        /// last write time, and deletes each removed file's ".cfg" companion as well. Example: 12
        /// matches with threshold 10 removes the 2 oldest pairs. The tags "1", "2" and "3" passed
        /// to WriteExceptionMessage name the failing step: the .cfg delete, the .dat delete, or the
        /// listing.
        /// </summary>
        public static void DeleteOldComtradeFiles(string fPath, string patternNoExt, int countThreshold)
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(fPath, patternNoExt + ".dat");

                // Order files by last write time in ascending order
                if (files.Length > countThreshold)
                {
                    string[] filesByLastModifiedAscending = files.OrderBy(f => System.IO.File.GetLastWriteTime(f)).ToArray();
                    // Delete the oldest files exceeding the threshold
                    for (int i = 0; i < files.Length - countThreshold; i++)
                    {
                        string comtradeFilepath = filesByLastModifiedAscending[i];
                        try
                        {

                            // The .cfg file is only tried after its .dat file was deleted; if the
                            // .dat delete throws, the .cfg stays.
                            System.IO.File.Delete(comtradeFilepath);
                            string comtradeFilepath2 = System.IO.Path.ChangeExtension(comtradeFilepath, ".cfg");
                            try
                            {
                                if (System.IO.File.Exists(comtradeFilepath2))
                                    System.IO.File.Delete(comtradeFilepath2);
                            }
                            catch (Exception ex)
                            {
                                WriteExceptionMessage(ex, "1");
                            }
                        }
                        catch (Exception ex1)
                        {
                            WriteExceptionMessage(ex1, "2");
                        }

                    }
                }
            }
            catch (Exception ex2)
            {
                WriteExceptionMessage(ex2, "3");
            }
        }
        /// <summary>
        /// Same pruning by write time for files matching patternNoExt + ".pqd", with no companion
        /// files.
        /// </summary>
        public static void DeleteOldPqdifFiles(string fPath, string patternNoExt, int countThreshold)
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(fPath, patternNoExt + ".pqd");

                // Order files by last write time in ascending order
                if (files.Length > countThreshold)
                {
                    string[] filesByLastModifiedAscending = files.OrderBy(f => System.IO.File.GetLastWriteTime(f)).ToArray();
                    // Delete the oldest files exceeding the threshold
                    for (int i = 0; i < files.Length - countThreshold; i++)
                    {
                        string comtradeFilepath = filesByLastModifiedAscending[i];
                        try
                        {
                            System.IO.File.Delete(comtradeFilepath);
                        }
                        catch (Exception ex1)
                        {
                            WriteExceptionMessage(ex1, "2");
                        }

                    }
                }
            }
            catch (Exception ex2)
            {
                WriteExceptionMessage(ex2, "3");
            }
        }

        /// <summary>
        /// Same pruning for any search pattern; a failed delete is reported and the loop moves on
        /// to the next oldest file.
        /// </summary>
        public static void DeleteOldFiles(string fPath, string pattern, int countThreshold)
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(fPath, pattern);

                // Order files by last write time in ascending order
                if (files.Length > countThreshold)
                {
                    string[] filesByLastModifiedAscending = files.OrderBy(f => System.IO.File.GetLastWriteTime(f)).ToArray();
                    // Delete the oldest files exceeding the threshold
                    for (int i = 0; i < files.Length - countThreshold; i++)
                    {
                        string comtradeFilepath = filesByLastModifiedAscending[i];
                        try
                        {
                            System.IO.File.Delete(comtradeFilepath);
                        }
                        catch (Exception ex1)
                        {
                            WriteExceptionMessage(ex1, "2");
                        }

                    }
                }
            }
            catch (Exception ex2)
            {
                WriteExceptionMessage(ex2, "3");
            }
        }

        /// <summary>
        /// Writes a new zip at zipFilePath, replacing any file there, with one entry per input
        /// named by its file name only. Every input is checked before the archive is created, so a
        /// missing file throws before anything is written. Two inputs with the same file name
        /// become two entries with that name.
        /// </summary>
        public static void CreateZipFile(string zipFilePath, params string[] filePaths)
        {
            if (filePaths == null || filePaths.Length == 0)
                throw new ArgumentException("No file to archive.");

            foreach (var file in filePaths)
            {
                if (!File.Exists(file))
                    throw new FileNotFoundException($"File not found: {file}", file);
            }

            using (FileStream zipFileStream = new FileStream(zipFilePath, FileMode.Create))
            using (ZipArchive archive = new ZipArchive(zipFileStream, ZipArchiveMode.Create))
            {
                foreach (var file in filePaths)
                    AddFileToZip(archive, file);
            }
        }

        /// <summary>
        /// Copies one file's bytes into a new archive entry that has no folder part.
        /// </summary>
        private static void AddFileToZip(ZipArchive archive, string filePath)
        {
            string entryName = Path.GetFileName(filePath);
            var entry = archive.CreateEntry(entryName);

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (Stream es = entry.Open())
            {
                fs.CopyTo(es);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Records fname in RecentlySavedFileName, then writes each item as a line. Returns false
        /// on success and true after a write error, with the message in Err; an error opening the
        /// file is not caught here and reaches the caller's handler.
        /// </summary>
        private static bool SaveToFile(List<string> list, string fname)
        {
            RecentlySavedFileName = fname;
            using (TextWriter tw = new StreamWriter(fname))
            {
                try
                {
                    foreach (string s in list)
                        tw.WriteLine(s);
                    tw.Close();
                    return false;
                }
                catch (Exception ex)
                {
                    tw.Close();
                    SaveException(ex);
                    return true;
                }
            }
        }

        /// <summary>
        /// Collapses each run of backslashes to one, so C:\data\\\x becomes C:\data\x. A path
        /// starting with two backslashes, as a network share path does, is returned unchanged, and
        /// null gives "".
        /// </summary>
        public static string FilterDir(string dir)
        {
            if (dir == null)
                return "";

            if (dir.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return dir;
            }
            else
            {
                StringBuilder sb = new StringBuilder(dir.Length);
                for (int i = 0; i < dir.Length; i++)
                {
                    if (dir[i] == '\\' && (i == 0 || dir[i - 1] != '\\'))
                    {
                        sb.Append(dir[i]);
                    }
                    else if (dir[i] != '\\')
                    {
                        sb.Append(dir[i]);
                    }
                }

                return sb.ToString();
            }
        }

        // fnc.0001 returns (fnc, 0001)
        // fname     (fname, ?)
        private static (string name, string ext) GetNameExtension(string fname)
        {
            // Splits at the last dot: "a.b.txt" gives ("a.b", "txt"). A name without a dot gives
            // (name, "?"), and callers use "?" to detect a missing extension.
            string name = "?";
            string ext = "?";
            string[] parts = fname.Split('.');
            if (parts.Length > 1)
            {
                ext = parts[parts.Length - 1];
                name = string.Join(".", parts, 0, parts.Length - 1);
            }
            else if (parts.Length == 1)
                name = parts[0];

            return (name, ext);
        }

        /// <summary>
        /// baseName in the form of filename.ext,
        /// then its backup names are filename.ext.###,
        /// where ### is the back number string.
        /// </summary>
        /// <param name="dir">The folder where the file located.</param>
        /// <param name="baseName">the input file name</param>
        /// <returns></returns>
        private static string GetBackNumber(string dir, string baseName)
        {
            // Returns the three-digit suffix for the next rotation backup of dir\baseName. This is
            // the first of 000 to 999 that does not exist, or, when all thousand exist, the one
            // with the oldest creation time, which is then replaced. Example: with .000 and .001
            // present it returns "002".
            baseName = Path.Combine(dir, baseName);

            // Find the first backup file bak_name.### that doesn't exist.
            for (int i = 0; i <= 999; i++)
            {
                string num = i.ToString("D3");
                string filename = baseName + "." + num;
                if (!File.Exists(filename)) return num;
            }

            // All bak_name.### exist, find the oldest one by creation time.
            DateTime oldestfileTime = DateTime.MaxValue;
            string oldestnum = "";
            for (int i = 0; i <= 999; i++)
            {
                string num = i.ToString("D3");
                string name = baseName + "." + num;

                DateTime fileTime = File.GetCreationTime(name);
                // Slot 000 always seeds the search, so among equal creation times the lowest
                // number wins.
                if (i == 0 || fileTime < oldestfileTime)
                {
                    oldestfileTime = fileTime;
                    oldestnum = num;
                }
            }

            return oldestnum;
        }

        /// <summary>
        /// Removes one pair of surrounding double quotes, so "abc" in quotes becomes abc. A string
        /// quoted at one end only, or shorter than two characters, is returned as is, and null
        /// gives "".
        /// </summary>
        public static string TrimQuotes(string str)
        {
            if (str == null)
                return "";


            if (str.Length < 2)
            {
                return str;
            }
            else if (str[0] == '"' && str[str.Length - 1] == '"')
            {
                return str.Substring(1, str.Length - 2);
            }
            else
                return str;

        }

        /// <summary>
        /// True only when both lists are non-null, the same length and equal item by item with
        /// ordinal, case-sensitive comparison; two null lists count as different.
        /// </summary>
        public static bool AreSameLists(List<string> list1, List<string> list2)
        {
            if (list1 == null || list2 == null) return false;

            if (list1.Count == list2.Count)
            {
                for (int i = 0; i < list1.Count; i++)
                {
                    if (list1[i] != list2[i]) return false;
                }
                return true;
            }
            else return false;
        }
        // Add to dict for line like "parameter = value"
        public static void addAttributeByFirstSeperator(string line, Dictionary<string, string> dict, char seperator = '=')
        {
            // Splits at the first separator only, so "a=b=c" stores key "a" with value "b=c". Key
            // and value are not trimmed, so "a = b" gives "a " and " b". Lines without a separator
            // are skipped, and a repeated key overwrites the earlier value.
            int sep = line.IndexOf(seperator);
            if (sep >= 0)
            {
                dict[line.Substring(0, sep)] = line.Substring(sep + 1);
            }
        }
        // Add to dict for line like "parameter = value"
        public static void addAttributeByOnlyOneSeperator(string line, Dictionary<string, object> dict, char seperator = '=')
        {
            // Stores the two halves only when the separator occurs exactly once; zero or several
            // occurrences throw. The value is stored as a string, and each accepted pair is echoed
            // to the log box when one exists.
            string[] arr = line.Split(seperator);

            // Check if exactly one '=' is present
            if (arr.Length == 2)
            {
                dict[arr[0]] = arr[1];
                if (LogTextBox != null)
                    WriteLine($"{arr[0]} >> {arr[1]}", true, true);
            }
            else
            {
                // Handle the case where the line doesn't have exactly one '='
                throw new Exception("The separator doesn't appear exactly once.");
            }
        }


        /// <summary>
        /// Hides quotes, commas and spaces inside a comma-separated field by swapping each for a
        /// substitute character, and DecodeCommaText maps them back. The round trip restores the
        /// text only when the input holds none of the substitute characters already.
        /// </summary>
        public static string EncodeCommaText(string ctxt)
        {
            char[] cari = ctxt.ToCharArray();
            for (int i = 0; i < cari.Length; i++)
            {
                switch (cari[i])
                {
                    case '\"':
                        cari[i] = (char)126;
                        break;
                    case ',':
                        cari[i] = (char)124;
                        break;
                    case ' ':
                        cari[i] = (char)94;
                        break;
                }
            }

            return new string(cari);
        }


        /// <summary>
        /// Second escaping scheme with '@', '#' and '$' as substitutes, reversed by
        /// Decode2ndCommaText under the same condition that the input holds none of them already.
        /// </summary>
        public static string Encode2ndCommaText(string ctxt)
        {
            char[] cari = ctxt.ToCharArray();
            for (int i = 0; i < cari.Length; i++)
            {
                switch (cari[i])
                {
                    case '\"':
                        cari[i] = '@';
                        break;
                    case ',':
                        cari[i] = '#';
                        break;
                    case ' ':
                        cari[i] = '$';
                        break;
                }
            }

            return new string(cari);
        }


        /// <summary>
        /// Reverse of EncodeCommaText: every '~', '|' and '^' becomes a quote, comma or space,
        /// whether or not the encoder produced it.
        /// </summary>
        public static string DecodeCommaText(string ctxt)
        {
            char[] cari = ctxt.ToCharArray();
            for (int i = 0; i < cari.Length; i++)
            {
                switch (cari[i])
                {
                    case '~':
                        cari[i] = '\"';
                        break;
                    case '|':
                        cari[i] = ',';
                        break;
                    case '^':
                        cari[i] = ' ';
                        break;
                }
            }

            return new string(cari);
        }
        /// <summary>
        /// Reverse of Encode2ndCommaText: every '@', '#' and '$' in the text is converted back.
        /// </summary>
        public static string Decode2ndCommaText(string ctxt)
        {
            char[] cari = ctxt.ToCharArray();
            for (int i = 0; i < cari.Length; i++)
            {
                switch (cari[i])
                {
                    case '@':
                        cari[i] = '\"';
                        break;
                    case '#':
                        cari[i] = ',';
                        break;
                    case '$':
                        cari[i] = ' ';
                        break;
                }
            }

            return new string(cari);
        }

        public static byte[] ReadIP(string _IP)
        {
            string[] sin = _IP.Split('.');
            byte[] IP = new byte[4];

            if (sin.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (byte.TryParse(sin[i], out byte result))
                    {
                        IP[i] = result;
                    }
                }

            }
            return IP;
        }

        public static string PrintIP(byte[] _ip)
        {
            if (_ip.Length != 4)
            {
                throw new ArgumentException("Invalid IP address format: the byte array must have exactly 4 elements.");
            }

            // Convert the byte array to a string separated by periods
            return string.Join(".", _ip);
        }


        /// <summary>
        /// Accepts whole-hour UTC offsets from -12 to +14 inclusive.
        /// </summary>
        public static bool IsNHrOffUTCValid(int nHrOffUTC)
        {
            return (-12 <= nHrOffUTC && nHrOffUTC <= 14);
        }

        /// <summary>
        /// Gives the offset as a plain signed number such as "-5", or "" when it is out of range.
        /// </summary>
        public static string TimeCodeToString(int nHrOffUTC)
        {
            if (IsNHrOffUTCValid(nHrOffUTC))
            {
                return nHrOffUTC.ToString();
            }
            else return "";
        }

        /// <summary>
        /// Local offset from UTC in TimeSpan format, for example "-05:00:00".
        /// </summary>
        public static string TimeCodePC()
        {
            return DateTimeOffset.Now.Offset.ToString();
        }



        /// <summary>
        /// Whole-hour part of the local UTC offset at dt, so daylight saving at dt is included and
        /// a +05:30 offset gives 5.
        /// </summary>
        public static int TimeCodeOf(DateTime dt)
        {
            var timeZone = TimeZoneInfo.Local;
            return timeZone.GetUtcOffset(dt).Hours;
        }

        // Valid value is from 0 to 7, or 100 (Free-Run).
        public static bool IsSync(int tQ)
        {
            // Accepts 100 as well as 0 to 7; 100 is also the value ParseTimeCode returns when no
            // valid offset is found.
            return (tQ == 100 || (0 <= tQ && tQ <= 7));
        }

        /// <summary>
        /// Returns the parsed offset when it is a whole number from -12 to 14, and 100 otherwise;
        /// so "3" gives 3, while "15" and "abc" give 100.
        /// </summary>
        public static int ParseTimeCode(string nHrOffUTCStr)
        {
            const int NOT_SYNC = 100;
            if (AppMath.TryParseIntSimple(nHrOffUTCStr, out int nHrOffUTC, 0))
            {
                if (IsNHrOffUTCValid(nHrOffUTC))
                {
                    return nHrOffUTC;
                }
                else
                {
                    return NOT_SYNC;
                }
            }
            else return NOT_SYNC;
        }

        #endregion
    }

    /// <summary>
    /// Loads Recorder.inf from a given folder into a key/value dictionary. initialized reports the
    /// outcome: -1 before loading, -2 when the file is missing, -3 when it is too large, and 0 once
    /// read. Looking up an absent key returns "".
    /// </summary>
    public class RecInf
    {
        private const string RecInfName = "Recorder.inf";
        private const string RecInfNotFound = "Recorder inf file not found. Please check program folderPath.";
        public string recInfDir { get; private set; } = "";
        public bool fileFound { get; private set; } = false;
        public int initialized { get; private set; } = -1;

        private Dictionary<string, string> attributes { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Returns the stored value, or "" when the key is absent; a null name throws inside the
        /// lookup and also gives "".
        /// </summary>
        public string GetAttributes(string variableName)
        {
            try
            {
                if (attributes.ContainsKey(variableName))
                    return attributes[variableName];

                // The element doesn't exist.
                return "";  // must return something, otherwise compile error
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Adds or overwrites a value in memory only; nothing is written back to the file.
        /// </summary>
        public void SetAttributes(string variableName, string value)
        {
            try
            {
                attributes[variableName] = value;
            }
            catch
            {
                // The element doesn't exist.
            }
        }

        // Constructor
        public RecInf(string _dir)
        {
            // recInfDir holds the full normalized path of Recorder.inf, not just the folder.
            recInfDir = Share.FilterDir(Path.Combine(_dir, RecInfName));

            // --------------- Check if Recorder.inf present ---------------
            if (File.Exists(recInfDir))
            {
                fileFound = true;
                Share.WriteLine("Recorder inf path set to: " + recInfDir, false, false);
            }
            else
            {
                fileFound = false;
                if (Share.LogTextBox != null)
                {
                    Share.WriteLine(RecInfNotFound, false, true);
                }
                else
                {
                    // Without a log box the missing file is reported in a modal message box, which
                    // holds the constructor until it is dismissed.
                    MessageBox.Show(RecInfNotFound, "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                initialized = -2;
                return;
            }

            initialize();
        }

        private void initialize()
        {

            System.IO.FileInfo fInfo = new FileInfo(recInfDir);
            long filesize_inByte = fInfo.Length;

            // Check filesize of Recorder.inf file to avoid stalled app    
            if (filesize_inByte > 10485760)  // 10MB
            {
                initialized = -3;
                return;
            }

            // ---------------------------- Read lines of Recorder.inf ----------------------------
            // Initialize the dictionary of attributes
            try
            {
                // Lines are streamed. A line that fails to parse is reported and skipped, while a
                // read error stops the loop but still ends with initialized at 0 and whatever was
                // read.
                foreach (var line in File.ReadLines(recInfDir))
                {
                    try
                    {
                        Share.addAttributeByFirstSeperator(line, attributes);
                    }
                    catch (Exception ex)
                    {
                        Share.WriteExceptionMessage(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex);
            }

            // Log the main settings.
            Share.WriteLine("DataPath = " + GetAttributes("DataPath"), false, false);
            Share.WriteLine("SetupPath = " + GetAttributes("SetupPath"), false, false);
            Share.WriteLine("RecID = " + GetAttributes("RecID"), false, false);

            initialized = 0;
        }
    }

    /// <summary>
    /// Counterpart of RecInf for any .inf file name: it reads "key=value" lines into a dictionary
    /// and reports the outcome through Status rather than messages. Values can be read and changed
    /// in memory, and missing keys read as "".
    /// </summary>
    public class InfFile
    {
        private const string _infNotFound = ".inf file not found. Please check program folderPath.";
        public string InfPath { get; private set; } = "";
        public InfFileStatus Status { get; private set; } = InfFileStatus.NotInitialized;

        private string _infName = "";
        private Dictionary<string, string> _settings = new Dictionary<string, string>();

        // Constructor
        public InfFile(string dir, string fName)
        {
            // The path is stored before the existence check, so InfPath is set even when Status
            // becomes FileNotFound.
            _infName = fName;
            InfPath = Share.FilterDir(Path.Combine(dir, _infName));

            // --------------- Check if the .inf file is present ---------------
            if (!File.Exists(InfPath))
            {
                Status = InfFileStatus.FileNotFound;
            }
            else
                Status = Initialize();
        }

        private InfFileStatus Initialize()
        {

            // Files over 10 MB give FileTooLarge without being read.
            System.IO.FileInfo fInfo = new FileInfo(InfPath);
            long filesize_inByte = fInfo.Length;

            // Check filesize of the .inf file to avoid stalled app    
            if (filesize_inByte > 10485760)  // 10MB
            {
                return InfFileStatus.FileTooLarge;
            }

            // ---------------------------- Read lines of the .inf file ----------------------------
            // Initialize the dictionary of settings
            try
            {
                // Unlike RecInf, any exception here ends loading with NotInitialized; entries
                // parsed before the error stay in _settings.
                foreach (var line in File.ReadLines(InfPath))
                {
                    Share.addAttributeByFirstSeperator(line, _settings);
                }
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex);
                return InfFileStatus.NotInitialized;
            }
            return InfFileStatus.Initialized;
        }

        public string GetValue(string key)
        {
            if (_settings.TryGetValue(key, out string value))
            {
                return value;
            }
            else return "";
        }

        /// <summary>
        /// Adds or overwrites in memory only; the file is not rewritten.
        /// </summary>
        public void SetValue(string key, string value)
        {
            _settings[key] = value;
        }
    }

    /// <summary>
    /// Mutable pair of integers that is zero after construction and after Clear.
    /// </summary>
    public class C2int
    {
        public int X;
        public int Y;

        public void Clear()
        {
            X = 0;
            Y = 0;
        }

        public C2int()
        {
            Clear();
        }
    }

}


namespace ValviTor
{
    /// <summary>
    /// Holds per-alarm bit masks for 18 alarm kinds. Each alarm has a fixed LED bit chosen in
    /// AssignHex and a list of output numbers from 0 to 8 that index DspAlarmHex. AlarmHex is the
    /// OR of those output bits, and Hex combines it with the LED bit. Number 0 maps to no bit, so
    /// an alarm left at the default 0 adds only its LED bit.
    /// </summary>
    public class CDspAlarm
    {
        // Alarm_N & Hex
        public static readonly uint[] DspAlarmHex = { 0x00000000, // from 0
                                                      0x00010000, // to 8
                                                      0x00020000,
                                                      0x00040000,
                                                      0x00080000,
                                                      0x00100000,
                                                      0x00200000,
                                                      0x00400000,
                                                      0x00800000};

        //alarm_Desc
        public static readonly string[] AlarmDesc = new string[] {"Power",
                                "Online",
                                "Offline",
                                "Sync Loss",
                                "Disk Full",
                                "Master Comm. Error",
                                "Chassis Comm. Error",
                                "Transient Record",
                               "Disturbance Record",
                               "SER Record",
                               "DSP Board Temperature",
                               "Continuous Record",
                               "PC Health",
                               "Analog Fail",
                               "Cross Trig",
                               "TW Fail",
                               "PRC030",
                               "Harm. Compliance"
        };

        // Alarm_N & Hex
        public List<int>[] AlarmNum = new List<int>[18];

        /// <summary>
        /// These arrays, like AlarmNum, are indexed by the integer value of ENUM_ALARM, one entry
        /// per alarm, matching the 18 AlarmDesc labels.
        /// </summary>
        public uint[] LedHex = new uint[18];
        public uint[] AlarmHex = new uint[18];
        public uint[] AlarmHexState = new uint[18];
        public uint[] AlarmHexSer = new uint[18];
        public uint[] Hex = new uint[18];
        public uint AlarmsOnDefault;

        #region public function
        /// <summary>
        /// Gives the first eight alarm indexes outputs 1 to 8 and the other ten output 0, then
        /// builds every mask; AlarmsOnDefault is then the output bits of the power and offline
        /// alarms.
        /// </summary>
        public CDspAlarm()
        {
            for (int i = 0; i < 18; i++)
            {
                LedHex[i] = 0x00000000;
                AlarmHex[i] = 0x00000000;
                AlarmHexState[i] = 0x00000000;
                AlarmHexSer[i] = 0x00000000;
                Hex[0] = 0x00000000;
            }

            for (int i = 0; i < 18; i++) AlarmNum[i] = new List<int>();

            // Example: index 0 gets number 1, whose DspAlarmHex bit is 0x00010000, and index 7
            // gets 8, bit 0x00800000.
            for (int i = 0; i < 8; i++) AlarmNum[i].Add(i + 1);
            for (int i = 8; i < 18; i++) AlarmNum[i].Add(0);

            for (int i = 0; i < 18; i++) AssignHex((ENUM_ALARM)(uint)i);
            // Load default values
            AlarmsOnDefault = AlarmHex[(int)ENUM_ALARM.ALARM_POWER] | AlarmHex[(int)ENUM_ALARM.ALARM_OFFLINE];
        }

        /// <summary>
        /// Replaces output numbers from a list of 18 configuration lists. An entry whose first
        /// number is above 8 keeps its current setting; otherwise its list is taken over and its
        /// masks rebuilt. Every list must be non-empty, and since only the first number is checked,
        /// all numbers must lie in 0 to 8 to stay inside DspAlarmHex.
        /// </summary>
        public void Initialize(List<int>[] alarm_n)
        {
            int i = (int)ENUM_ALARM.ALARM_POWER;
            while (i < 18)
            {
                if (alarm_n[i][0] > 8)
                {
                    // type 0 means logic; this is designed for backward compatibility
                }
                else
                {
                    // type 1 means hardware
                    ElmeVo.ListExtensions.Assign(AlarmNum[i], alarm_n[i]);
                    AssignHex((ENUM_ALARM)(uint)i);
                }
                i++;
            }
            // Recomputed because Initialize may have changed the power or offline outputs.
            AlarmsOnDefault = AlarmHex[(int)ENUM_ALARM.ALARM_POWER] | AlarmHex[(int)ENUM_ALARM.ALARM_OFFLINE];
        }

        /// <summary>
        /// Text label for an alarm, looked up in AlarmDesc by its integer value.
        /// </summary>
        public string Desc(ENUM_ALARM alarm)
        {
            return AlarmDesc[(int)alarm];
        }

        /// <summary>
        /// Rebuilds AlarmHex for one alarm as the OR of the DspAlarmHex bits of its numbers;
        /// numbers {1, 3} give 0x00010000 | 0x00040000 = 0x00050000.
        /// </summary>
        public void SetAlarmHex(ENUM_ALARM alarm)
        {
            AlarmHex[(int)alarm] = 0x00000000;
            for (int i = 0; i < AlarmNum[(int)alarm].Count; i++)
                AlarmHex[(int)alarm] |= DspAlarmHex[AlarmNum[(int)alarm][i]];
        }
        #endregion

        #region protected function
        /// <summary>
        /// Picks the LED bit for an alarm; only the nine listed alarms have one, and all others get
        /// 0.
        /// </summary>
        protected void AssignHex(ENUM_ALARM alarm)
        {
            switch (alarm)
            {
                case ENUM_ALARM.ALARM_POWER:
                    AssignHex(alarm, 0x00008000);
                    break;
                case ENUM_ALARM.ALARM_ONLINE:
                    AssignHex(alarm, 0x00004000);
                    break;
                case ENUM_ALARM.ALARM_OFFLINE:
                    AssignHex(alarm, 0x00001000);
                    break;
                case ENUM_ALARM.ALARM_SYNC_LOSS:
                    AssignHex(alarm, 0x00000800);
                    break;
                case ENUM_ALARM.ALARM_DISKFULL:
                    AssignHex(alarm, 0x00000400);
                    break;
                case ENUM_ALARM.ALARM_MSTR_COMM_ERR:
                    AssignHex(alarm, 0x00000200);
                    break;
                case ENUM_ALARM.ALARM_CHSS_COMM_ERR:
                    AssignHex(alarm, 0x00000100);
                    break;
                case ENUM_ALARM.ALARM_TRANS_REC:
                    AssignHex(alarm, 0x00000040);
                    break;
                case ENUM_ALARM.ALARM_CONT_REC:
                    AssignHex(alarm, 0x00000020);
                    break;
                default:
                    AssignHex(alarm, 0x00000000);
                    break;
            }
        }


        /// <summary>
        /// Stores the LED bit, refreshes AlarmHex, and sets Hex to their union. Example: LED
        /// 0x00008000 with output 1 gives Hex 0x00018000.
        /// </summary>
        protected void AssignHex(ENUM_ALARM alarm, uint led)
        {
            LedHex[(int)alarm] = led;
            SetAlarmHex(alarm);
            Hex[(int)alarm] = LedHex[(int)alarm] | AlarmHex[(int)alarm];
        }
        #endregion
    }



}
