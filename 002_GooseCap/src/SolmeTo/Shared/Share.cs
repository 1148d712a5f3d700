using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Odbc;
using System.Data;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.IO.Compression;
using QuaneBex;
using ElvoVo;
using ElmeVo;

namespace SolmeTo.Shared
{
    /// <summary>
    /// All state here is static and shared by the whole process. Paths default to "", so
    /// Path.Combine with an unset BINDir gives a path relative to the working directory.
    /// </summary>
    public static class Share
    {
        /// <summary>
        /// Default number of retries after the first attempt, used by every *WithRetry helper.
        /// </summary>
        public const int FileIoRetryCount = 10;
        public const int FileIoRetryDelayMs = 50;

        public static string DataPath { get; set; } = "";
        public static string SetupPath { get; set; } = "";
        public static int RecID { get; set; } = 0;
        public static string RecIdStr = "";
        public static string RecorderName { get; set; }
        public static string BINDir { get; set; } = ""; //recording BIN
        public static string GdrvDir { get; set; } = ""; //Use SharedData as Gdrv
        public static string GdrvBackupDir { get; set; } = ""; //Use SharedData as Gdrv for Backup
        public static string GdatDir { get; set; } = ""; //goose monitoring
        public static string SelfAppName { get; set; } = "";
        public static int MaxBackups { get; set; } = 10;
        public static TextBox LogTextBox { get; set; } = null;
        public static bool AutoDST { get; set; } = false;
        public static bool IsShareAskClosing { get; set; } = false;
        public static string RecentlySavedFileName { get; set; } = "";
        public static uint[] ip { get; set; } = { 192, 168, 203, 0 };
        public static string Err { get; set; } = ""; //Set this for last Error
        public static int ErrCode { get; set; } = 0; //Set this for last Error
        public static CTrace Trace = null;

        /// <summary>
        /// The first attempt has no delay. Each retry sleeps first. With the defaults this is up to
        /// 11 attempts and 10 × 50 ms = 500 ms of waiting before the last error is rethrown.
        /// </summary>
        public static FileStream OpenFileWithRetry(string path, FileMode mode, FileAccess access,
            FileShare share = FileShare.Read,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            try
            {
                return new FileStream(path, mode, access, share);
            }
            catch (Exception ex)
            {
                // retryCount of 1 or less means a single attempt. Errors that are not IO or access
                // errors are never retried.
                if (!IsRetryFileException(ex) || retryCount <= 1)
                    throw;
            }

            if (retryDelayMs <= 0)
                retryDelayMs = 1;

            for (int attempt = 1; attempt <= retryCount; attempt++)
            {
                Thread.Sleep(retryDelayMs);
                try
                {
                    return new FileStream(path, mode, access, share);
                }
                catch (Exception ex)
                {
                    if (!IsRetryFileException(ex) || attempt >= retryCount)
                        throw;
                }
            }

            // Satisfies the compiler's return rule. The loop above always returns or throws first.
            return new FileStream(path, mode, access, share);
        }

        public static string ReadAllTextWithRetry(string path,
            FileShare share = FileShare.ReadWrite,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            // FileShare.ReadWrite lets this read a file another process still has open for
            // writing.
            using (FileStream stream = OpenFileWithRetry(
                path, FileMode.Open, FileAccess.Read, share, retryCount, retryDelayMs))
            using (StreamReader reader = new StreamReader(stream))
            {
                // StreamReader detects a byte order mark and otherwise reads UTF-8.
                return reader.ReadToEnd();
            }
        }

        public static string[] ReadAllLinesWithRetry(string path,
            FileShare share = FileShare.ReadWrite,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            List<string> lines = new List<string>();
            using (FileStream stream = OpenFileWithRetry(
                path, FileMode.Open, FileAccess.Read, share, retryCount, retryDelayMs))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                // ReadLine splits on \r, \n and \r\n. An empty file gives an empty array.
                while ((line = reader.ReadLine()) != null)
                    lines.Add(line);
            }

            return lines.ToArray();
        }

        public static void WriteAllTextWithRetry(string path, string contents,
            FileShare share = FileShare.Read,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            // FileMode.Create truncates an existing file. Without an encoding, StreamWriter writes
            // UTF-8 with no byte order mark.
            using (FileStream stream = OpenFileWithRetry(
                path, FileMode.Create, FileAccess.Write, share, retryCount, retryDelayMs))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.Write(contents);
            }
        }

        public static void WriteAllLinesWithRetry(string path, IEnumerable<string> contents,
            FileShare share = FileShare.Read,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            using (FileStream stream = OpenFileWithRetry(
                path, FileMode.Create, FileAccess.Write, share, retryCount, retryDelayMs))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                foreach (string line in contents)
                    writer.WriteLine(line);
            }
        }

        public static void AppendAllTextWithRetry(string path, string contents,
            FileShare share = FileShare.Read,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            // FileMode.Append creates the file if it is missing.
            using (FileStream stream = OpenFileWithRetry(
                path, FileMode.Append, FileAccess.Write, share, retryCount, retryDelayMs))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.Write(contents);
            }
        }

        public static void AppendAllTextWithRetry(string path, string contents, Encoding encoding,
            FileShare share = FileShare.Read,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            // StreamWriter skips the encoding's preamble when the stream is not at position 0. A
            // BOM is written only into an empty file.
            using (FileStream stream = OpenFileWithRetry(
                path, FileMode.Append, FileAccess.Write, share, retryCount, retryDelayMs))
            using (StreamWriter writer = new StreamWriter(stream, encoding))
            {
                writer.Write(contents);
            }
        }

        public static void WriteAllTextWithRetry(string path, string contents, Encoding encoding,
            FileShare share = FileShare.Read,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            using (FileStream stream = OpenFileWithRetry(
                path, FileMode.Create, FileAccess.Write, share, retryCount, retryDelayMs))
            using (StreamWriter writer = new StreamWriter(stream, encoding))
            {
                writer.Write(contents);
            }
        }

        /// <summary>
        /// Retries nest. Each open retries on its own, and the whole copy is retried again, so the
        /// worst-case wait multiplies.
        /// </summary>
        public static void CopyFileWithRetry(string sourceFileName, string destFileName, bool overwrite = false,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            Action copyAction = () =>
            {
                // An existing destination throws IOException, which the outer retry treats as
                // transient. It is rethrown only after all retries.
                if (!overwrite && File.Exists(destFileName))
                    throw new IOException("Destination file already exists.");

                // CreateNew also refuses a destination that appears after the Exists check.
                var destMode = overwrite ? FileMode.Create : FileMode.CreateNew;
                using (FileStream source = OpenFileWithRetry(
                    sourceFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, retryCount, retryDelayMs))
                using (FileStream dest = OpenFileWithRetry(
                    destFileName, destMode, FileAccess.Write, FileShare.Read, retryCount, retryDelayMs))
                {
                    source.CopyTo(dest);
                }
            };

            RunFileActionWithRetry(copyAction, retryCount, retryDelayMs);
        }

        public static void MoveFileWithRetry(string sourceFileName, string destFileName,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            RunFileActionWithRetry(() => File.Move(sourceFileName, destFileName), retryCount, retryDelayMs);
        }

        public static void MoveAndReplaceWithRetry(string sourceFileName, string destFileName,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            Action moveAction = () =>
            {
                // Delete and move are two steps. Between them the destination is absent, and if
                // the move fails the old destination is already gone.
                if (File.Exists(destFileName))
                    File.Delete(destFileName);
                File.Move(sourceFileName, destFileName);
            };

            RunFileActionWithRetry(moveAction, retryCount, retryDelayMs);
        }

        public static void DeleteFileWithRetry(string path,
            int retryCount = FileIoRetryCount, int retryDelayMs = FileIoRetryDelayMs)
        {
            try
            {
                // A missing file is not an error. Only a failed delete is retried.
                if (File.Exists(path))
                    File.Delete(path);
                return;
            }
            catch (Exception ex)
            {
                if (!IsRetryFileException(ex) || retryCount <= 1)
                    throw;
            }

            if (retryDelayMs <= 0)
                retryDelayMs = 1;

            for (int attempt = 1; attempt <= retryCount; attempt++)
            {
                Thread.Sleep(retryDelayMs);
                try
                {
                    if (File.Exists(path))
                        File.Delete(path);
                    return;
                }
                catch (Exception ex)
                {
                    if (!IsRetryFileException(ex) || attempt >= retryCount)
                        throw;
                }
            }
        }

        /// <summary>
        /// Same retry rule as OpenFileWithRetry, applied to a whole action. The action must be safe
        /// to run again after a partial failure.
        /// </summary>
        private static void RunFileActionWithRetry(Action action, int retryCount, int retryDelayMs)
        {
            try
            {
                action();
                return;
            }
            catch (Exception ex)
            {
                if (!IsRetryFileException(ex) || retryCount <= 1)
                    throw;
            }

            if (retryDelayMs <= 0)
                retryDelayMs = 1;

            for (int attempt = 1; attempt <= retryCount; attempt++)
            {
                Thread.Sleep(retryDelayMs);
                try
                {
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    if (!IsRetryFileException(ex) || attempt >= retryCount)
                        throw;
                }
            }
        }

        private static bool IsRetryFileException(Exception ex)
        {
            // FileNotFoundException and DirectoryNotFoundException derive from IOException. A
            // missing file is therefore retried and fails only after the full delay.
            return ex is IOException || ex is UnauthorizedAccessException;
        }

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, which is prefixed to the
        /// message.
        /// </summary>
        public static void WriteExceptionMessage(Exception ex, string msg="", bool showMsgBox=false,
            [CallerMemberName] string caller = "")
        {
            if (ex == null) return;

            try
            {
                string errMsg = "Exception";
                if (!string.IsNullOrEmpty(caller))
                    errMsg += "(" + caller + ")";
                if (!string.IsNullOrEmpty(msg))
                    errMsg += " - " + msg;
                string fmsg = errMsg + ": " + ex.Message;

                if (Trace != null)
                {
                    Trace.Add(fmsg, true);
                    // IsShareAskClosing makes this exit request happen only once, however many
                    // errors follow.
                    if (Trace.IsErrorRateTooLarge && !IsShareAskClosing)
                    {
                        Trace.Add("Exceed error rate. Close " + SelfAppName, false);
                        IsShareAskClosing = true;
                        Application.Exit();
                    }
                }
                // A message box appears only when no log TextBox is set and showMsgBox is true.
                // Otherwise the text goes to the TextBox and not to the trace, since the trace
                // already received it above.
                if (Share.LogTextBox == null & showMsgBox)
                    MessageBox.Show(fmsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    Share.WriteLine(fmsg, true, false);
            }
            catch
            {
                // Any failure while reporting an error ends the application.
                Share.IsShareAskClosing = true;
                Application.Exit();
            }
        }

        public static void SaveException(Exception ex, [CallerMemberName] string caller = "")
        {
            if (!string.IsNullOrEmpty(caller))
                Err = "Exception(" + caller + "): " + ex.Message;
            else
                Err = "Exception: " + ex.Message;
        }

        public static void WriteLine(string text, bool isError = true, bool isTrace = true)
        {
            if (isTrace && Trace != null) Trace.Add(text, isError);

            TextBox textBox = Share.LogTextBox;
            if (textBox == null || textBox.IsDisposed)
                return;

            if (textBox.InvokeRequired)
            {
                // BeginInvoke throws when the control has no window handle yet. Messages sent
                // before the handle exists are dropped.
                if (!textBox.IsHandleCreated)
                    return;

                // Queued asynchronously, so the caller never waits for the UI thread.
                textBox.BeginInvoke(new Action<TextBox, string>(AppendLogText), textBox, text);
            }
            else
            {
                AppendLogText(textBox, text);
            }
        }

        private static void AppendLogText(TextBox textBox, string text)
        {
            // Checked again because the queued call may run after the TextBox was disposed.
            if (textBox == null || textBox.IsDisposed)
                return;

            CheckTextLimit(textBox);
            textBox.AppendText(text + Environment.NewLine);
        }

        public static void WriteToTrace(string text, bool isError = true)
        {
            if (Trace != null)
                Trace.Add(text, isError);
        }

        public static void CheckTextLimit(TextBox textBox)
        {
            // Above 50000 characters, about the first half is dropped. With 60000 characters and
            // the first newline after index 30000 at 30012, the text keeps from 30013 on.
            if (textBox.TextLength > 50000)
            {
                int target = textBox.TextLength / 2;
                int remove = target;
                int safetyCounter = 0;

                // Searches at most 1000 characters for a newline. If none is found in that range,
                // the cut lands one character past the stop point, inside a line.
                while (remove < textBox.Text.Length && textBox.Text[remove] != '\n' && safetyCounter < 1000)
                {
                    remove++;
                    safetyCounter++;
                }
                // When no newline exists before the end, the cut falls back to the exact midpoint.
                if (remove < textBox.Text.Length) remove++;
                else remove = target;

                textBox.Text = textBox.Text.Substring(remove);
            }
        }

        /// <summary>
        /// The file's existence is the command. An existing file is left untouched, and msg is
        /// written only when given, so a null msg leaves an empty file.
        /// </summary>
        public static void SendCmdFile(string cmd, string msg = null)
        {
            string fullPath = System.IO.Path.Combine(BINDir, cmd);
            if (!System.IO.File.Exists(fullPath))
            {
                using (FileStream file = OpenFileWithRetry(
                    fullPath, FileMode.Create, FileAccess.Write, FileShare.Read, FileIoRetryCount, FileIoRetryDelayMs))
                {
                    if (msg != null)
                    {
                        using (StreamWriter sw = new StreamWriter(file))
                        {
                            sw.WriteLine(msg);
                        }
                    }
                }
            }
        }

        public static bool CmdExists(string cmd)
        {
            string fullPath = System.IO.Path.Combine(BINDir, cmd);
            return System.IO.File.Exists(fullPath);
        }

        // Utility method to extract the first consecutive sequence of digits at the start of a string, DO NOT LOG OUTPUT
        // Returns 0 or a positive integer if successful, or -1 if no digits are found at the start of the input
        public static int ExtractFirstPositiveInteger(string input)
        {
            // input must not be null. "123abc" gives 123, "007x" gives 7, and "abc" or "" gives
            // -1.
            int result = 0;
            int i = 0;

            // Loop through the string while characters are consecutive digits
            while (i < input.Length && AppMath.IsAsciiDigit(input[i]))
            {
                i++; // Move to the next character
            }

            // No consecutive digits were found at the start
            if (i == 0) return -1;

            // Extract the numeric value from the string
            for (int j = 0; j < i; j++)
            {
                int digit = input[j] - '0'; // Convert character digit to integer
                result = result * 10 + digit;
            }
            return result;
        }

        public static void MoveAndReplace(string sourceFileName, string destFileName)
        {
            MoveAndReplaceWithRetry(sourceFileName, destFileName, FileIoRetryCount, FileIoRetryDelayMs);
        }

        // keeps up to MaxBackups numbered backups of the existing file
        public static bool SaveListToFileNBackups(List<string> list, string fname)
        {
            // Returns true on error and false on success or an unchanged file. A null list counts
            // as an error and leaves the file as it is.
            if (list == null) return true;//file is not missed by stopped by delete file
            try
            {
                List<string> existingList = new List<string>(); // existing list from the file

                //make sure teh dir format is okay
                fname = Share.FilterDir(fname);
                if (File.Exists(fname))//backup with last number is the latest with small number is oldest
                {
                    existingList.LoadFromFile(fname);
                    // Identical content is not rewritten and no backup is made.
                    // RecentlySavedFileName then holds the marker "Same File" and not a path.
                    if (AreSameLists(list, existingList))
                    {
                        RecentlySavedFileName = "Same File";
                        return false;
                    }
                    // Backup moves the file away before the new one is written, so a failed write
                    // leaves no file under fname.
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
                return true; //isErr = true
            }
        }

        // moves the existing file to the first free .NNN number (or the oldest one if all are taken)
        public static bool SaveListToFileRotationBackup(List<string> list, string fname)
        {
            // Same return convention as SaveListToFileNBackups. Backups use a .NNN suffix in place
            // of the extension: "trace.log" goes to "trace.000", "trace.001", and so on.
            if (list == null) return true;//file is not missed by stopped by delete file
            try
            {
                //create and save the trace file with no number is the latest
                List<string> existingList = new List<string>(); // existing list from the file

                //make sure teh dir format is okay
                fname = Share.FilterDir(fname);
                if (File.Exists(fname))
                {
                    existingList.LoadFromFile(fname);
                    if (AreSameLists(list, existingList))
                    {
                        RecentlySavedFileName = "Same File";
                        return false;
                    }
                    //backup existing file
                    string dirName = Path.GetDirectoryName(fname);
                    string fileName = Path.GetFileName(fname);

                    string[] words = fname.Split('.');

                    string name = "?"; string fext = "?";
                    (name, fext) = Share.GetNameExtension(fileName);

                    // Takes the first free number from 000 to 999. When all are taken, the oldest
                    // by creation time is reused, and MoveAndReplaceWithRetry then replaces the
                    // existing target.
                    string newName = Share.GetBackNumber(dirName, name);

                    string newFileName = name + "." + newName;

                    string sourceFile = Path.Combine(dirName, fileName);
                    string destFile = Path.Combine(dirName, newFileName);

                    Share.MoveAndReplaceWithRetry(sourceFile, destFile);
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
                return true; //isErr = true
            }
        }

        /// <summary>
        /// Moves fname itself into the numbered set, so fname no longer exists afterwards. Any
        /// failure is swallowed and only sets Err, so callers go on and write the new file anyway.
        /// </summary>
        public static void Backup(string fname)
        {
            try
            {
                string folderPath = Path.GetDirectoryName(fname);
                if (string.IsNullOrEmpty(folderPath)) return;

                string name = "?"; string ext = "?";
                (name, ext) = Share.GetNameExtension(Path.GetFileName(fname));

                // Determine the original file path
                string file;
                // GetNameExtension returns "?" when there is no dot. Such a file gets "_" as its
                // extension, so "trace" is backed up as "trace.__01".
                if (ext == "?")
                {
                    file = Path.Combine(folderPath, name);
                    ext = "_";
                }
                else
                    file = Path.Combine(folderPath, name + "." + ext);

                // Get all backup files in the folder
                string[] backupFiles = Directory.GetFiles(folderPath, name + "." + ext + "_*");

                // Sort backup files by name to ensure ascending order
                Array.Sort(backupFiles);

                int i = 0;

                // Delete only the oldest backup files if more than MaxBackups exist
                if (backupFiles.Length >= Share.MaxBackups)
                {
                    // Deletes the (count - MaxBackups + 1) lowest-numbered files. This leaves
                    // MaxBackups - 1 files, so the current file can take slot MaxBackups.
                    for (; i <= backupFiles.Length - Share.MaxBackups; i++)
                    {
                        DeleteFileWithRetry(backupFiles[i]);
                    }

                    // Rename the existing backup files in ascending order
                    for (int j = 0; i < backupFiles.Length; i++, j++)
                    {
                        // Renames run in ascending order, so each target name was already freed by
                        // the delete or by the previous rename. Running this loop in descending
                        // order would collide with files still in place.
                        string newBackupFile = Path.Combine(folderPath, name + "." + ext + "_" + (j + 1).ToString("D2"));
                        if (backupFiles[i] != newBackupFile)
                        {
                            MoveFileWithRetry(backupFiles[i], newBackupFile);
                        }
                    }
                    MoveFileWithRetry(file, Path.Combine(folderPath, name + "." + ext + "_" + Share.MaxBackups.ToString("D2")));
                }
                else//just rename all
                {
                    for (; i < backupFiles.Length; i++)
                    {
                        string newBackupFile = Path.Combine(folderPath, name + "." + ext + "_" + (i + 1).ToString("D2"));
                        if (backupFiles[i] != newBackupFile)
                        {
                            MoveFileWithRetry(backupFiles[i], newBackupFile);
                        }
                    }
                    // Here i equals the backup count, so the current file takes the next number.
                    // With 3 backups it becomes _04.
                    MoveFileWithRetry(file, Path.Combine(folderPath, name + "." + ext + "_" + (i + 1).ToString("D2")));
                }
            }
            catch
            {
                Err = "Exception rotate Trace Backup File for " + Share.SelfAppName;
            }
        }

        /// <summary>
        /// Same rotation as Backup(fname), but with an explicit folder, extension and limit.
        /// maxBackups is expected to be at least 1.
        /// </summary>
        public static void Backup(string folderPath, string fileName, string extension, int maxBackups)
        {
            try
            {
                // Determine the original file path
                string file = Path.Combine(folderPath, fileName + "." + extension);

                // Get all backup files in the folder
                string[] backupFiles = Directory.GetFiles(folderPath, fileName + "." + extension + "_*");

                // Sort backup files by name to ensure ascending order
                Array.Sort(backupFiles);

                int i = 0;

                // Delete only the oldest backup files if more than maxBackups exist
                if (backupFiles.Length >= maxBackups)
                {
                    for (; i <= backupFiles.Length - maxBackups; i++)
                    {
                        DeleteFileWithRetry(backupFiles[i]);
                    }

                    // Rename the existing backup files in ascending order
                    for (int j = 0; i < backupFiles.Length; i++, j++)
                    {
                        string newBackupFile = Path.Combine(folderPath, fileName + "." + extension + "_" + (j + 1).ToString("D2"));
                        if (backupFiles[i] != newBackupFile)
                        {
                            MoveFileWithRetry(backupFiles[i], newBackupFile);
                        }
                    }
                    MoveFileWithRetry(file, Path.Combine(folderPath, fileName + "." + extension + "_" + maxBackups.ToString("D2")));
                }
                else//just rename all
                {
                    for (; i < backupFiles.Length; i++)
                    {
                        string newBackupFile = Path.Combine(folderPath, fileName + "." + extension + "_" + (i + 1).ToString("D2"));
                        if (backupFiles[i] != newBackupFile)
                        {
                            MoveFileWithRetry(backupFiles[i], newBackupFile);
                        }
                    }
                    MoveFileWithRetry(file, Path.Combine(folderPath, fileName + "." + extension + "_" + (i + 1).ToString("D2")));
                }
            }
            catch
            {
                Err = "Exception rotate Trace Backup File for " + Share.SelfAppName;
            }
        }

        // compare whether the two files are same
        // prerequisite: there are only several lines, so the compare is simple
        public static bool FileCompare(string file1, string file2)
        {
            string content1 = ReadAllTextWithRetry(file1);
            string content2 = ReadAllTextWithRetry(file2);

            return content1.Equals(content2, StringComparison.OrdinalIgnoreCase);
        }

        private static bool SaveToFile(List<string> list, string fname)
        {
            // Set before writing, so it names the file even when the write fails.
            RecentlySavedFileName = fname;
            using (TextWriter tw = new StreamWriter(
                OpenFileWithRetry(fname, FileMode.Create, FileAccess.Write, FileShare.Read)))
            {
                try
                {
                    foreach (var line in list)
                        tw.WriteLine(line);
                    tw.Close();
                    return false;
                }
                catch (Exception ex)
                {
                    tw.Close();
                    Share.SaveException(ex);
                    return true; //isErr = true;
                }
            }
        }

        //filtereDir is not 100% safe, can be used to handle just only "//" or "\" + user input such as abc\\\\\\def
        public static string FilterDir(string dir)
        {
            // Runs of backslashes collapse to one. "C:\\\\data\\\\x" becomes "C:\data\x". Forward
            // slashes are untouched and null gives "".
            if (dir == null)
                return "";

            // A leading double backslash is kept as-is, and so is the rest of the string.
            if (dir.StartsWith(@"\\", StringComparison.Ordinal))//network path
                return dir;

            StringBuilder sb = new StringBuilder(dir.Length);
            for (int i = 0; i < dir.Length; i++)
            {
                if (dir[i] == '\\' && (i == 0 || dir[i - 1] != '\\'))//keep only the first of repeated backslashes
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

        private static (string name, string extension) GetNameExtension(string fname)//can express fname and extension
        {
            // Split the file name by '.'
            string name = "?";
            string extension = "?";
            string[] words = fname.Split('.');

            // Get the extension if exists
            if (words.Length > 1)
            {
                // Splits at the last dot. "a.b.log" gives ("a.b", "log"), "trace." gives ("trace",
                // ""), and "trace" gives ("trace", "?"). "?" is the no-extension marker that
                // Backup tests for.
                extension = words[words.Length - 1];
                name = string.Join(".", words, 0, words.Length - 1);
            }
            else if (words.Length == 1)
                name = words[0];

            return (name, extension);
        }

        private static string GetBackNumber(string dir, string baseName)
        {
            baseName = Path.Combine(dir, baseName);
            // Find the oldest file based on name and creation date

            for (int i = 0; i <= 999; i++)
            {
                // Three digits, so "trace" with dir "C:\t" probes "C:\t\trace.000" through
                // "trace.999", up to 1000 existence checks.
                string newNameStr = i.ToString("D3");
                string newName = baseName + "." + newNameStr;
                if (!File.Exists(newName))
                    return newNameStr;
            }
            //all takens
            DateTime oldestDate = DateTime.MaxValue;
            // Reached only when all 1000 names exist. Picks the earliest creation time, and the
            // first one wins a tie.
            string suggestedStr = "";
            for (int i = 0; i <= 999; i++)
            {
                string newNameStr = i.ToString("D3");
                string newName = baseName + "." + newNameStr;
                DateTime creation = File.GetCreationTime(newName);
                if (i == 0 || creation < oldestDate)
                {
                    oldestDate = creation;
                    suggestedStr = newNameStr;
                }
            }
            return suggestedStr;
        }

        /// <summary>
        /// Strips one pair only, and only when both ends are quotes. "\"a\"" gives a, while a lone
        /// quote or "\"a" is returned unchanged.
        /// </summary>
        public static string TrimQuotes(string str)
        {
            if (str == null)
                return "";

            // If the string is shorter than two characters, return it as is
            if (str.Length < 2)
                return str;

            // Check if both the first and last characters are the two quotes
            if (str[0] == '"' && str[str.Length - 1] == '"')
            {
                // Return the substring that excludes the first and last characters
                return str.Substring(1, str.Length - 2);
            }

            // If the quot pattern is not found, return the original string
            return str;
        }

        //to check whether two list is th same or otherwise
        public static bool AreSameLists(List<string> list1, List<string> list2)
        {
            // Ordinal, case-sensitive and order-sensitive. Two null lists also count as different.
            if (list1 == null || list2 == null) return false;//null is not same

            if (list1.Count == list2.Count)
            {
                for (int i = 0; i < list1.Count; i++)
                {
                    if (list1[i] != list2[i]) return false;
                }
                return true;
            }
            else
                return false;
        }

        public static void addAttributeByFirstSeperator(string line, Dictionary<string, string> dict, char seperator = '=')
        {
            // Splits at the first separator, so "a=b=c" stores key "a" with value "b=c". A line
            // without a separator is ignored, and a repeated key keeps the last value.
            int ind = line.IndexOf(seperator);
            if (ind >= 0)
            {
                dict[line.Substring(0, ind)] = line.Substring(ind + 1);
            }
        }

        public static void addAttributeByOnlyOneSeperator(string line, Dictionary<string, object> dict, char seperator = '=')
        {
            // Exactly one separator is required. "a=b=c" and "abc" both throw.
            string[] keyValue = line.Split(seperator);

            // Check if the separator appears exactly once
            if (keyValue.Length == 2)
            {
                dict[keyValue[0]] = keyValue[1];

                //log
                if (LogTextBox != null) WriteLine(keyValue[0] + " >> " + keyValue[1], true, true);
            }
            else
            {
                throw new Exception("The separator doesn't appear exactly once.");
            }
        }

        /// <summary>
        /// One character maps to one character. Decoding restores the text only if it held no ~, |
        /// or ^ before encoding.
        /// </summary>
        public static string EncodeCommaText(string ctxt)//For imp/exp, Encode "/, /space -> ~|^
        {
            // Convert the string to a char array for in-place modification
            char[] chars = ctxt.ToCharArray();
            // Iterate through the char array and replace characters
            for (int i = 0; i < chars.Length; i++)
            {
                switch (chars[i])
                {
                    case '\"':
                        chars[i] = '~'; //Replace " with ~
                        break;
                    case ',':
                        chars[i] = '|'; //Replace , with |
                        break;
                    case ' ':
                        chars[i] = '^'; //Replace space with ^
                        break;
                    default:
                        // Leave other characters unchanged
                        break;
                }
            }
            // Convert the char array back to a string
            return new string(chars);
        }

        /// <summary>
        /// Uses @, # and $, a set disjoint from the first level, so text already passed through
        /// EncodeCommaText can be encoded again and decoded in reverse order. Decoding is exact
        /// only if the text had none of @, # or $.
        /// </summary>
        public static string Encode2ndCommaText(string ctxt)//For contact email, Encode "/,/space -> @#$ handle just one more nested comma text
        {
            // Convert the string to a char array for in-place modification
            char[] chars = ctxt.ToCharArray();
            // Iterate through the char array and replace characters
            for (int i = 0; i < chars.Length; i++)
            {
                switch (chars[i])
                {
                    case '\"':
                        chars[i] = '@'; //Replace " with @
                        break;
                    case ',':
                        chars[i] = '#'; //Replace , with #
                        break;
                    case ' ':
                        chars[i] = '$'; //Replace space with $
                        break;
                    default:
                        // Leave other characters unchanged
                        break;
                }
            }
            // Convert the char array back to a string
            return new string(chars);
        }

        /// <summary>
        /// Inverse of EncodeCommaText. Every ~, | and ^ becomes ", comma and space.
        /// </summary>
        public static string DecodeCommaText(string ctxt)
        {
            // Convert the string to a char array for in-place modification
            char[] chars = ctxt.ToCharArray();
            // Iterate through the char array and replace characters
            for (int i = 0; i < chars.Length; i++)
            {
                switch (chars[i])
                {
                    case '~':
                        chars[i] = '\"'; //Replace ~ with "
                        break;
                    case '|':
                        chars[i] = ',';  //Replace | with ,
                        break;
                    case '^':
                        chars[i] = ' '; //Replace ^ with space
                        break;
                    default:
                        // Leave other characters unchanged
                        break;
                }
            }
            // Convert the char array back to a string
            return new string(chars);
        }

        public static string Decode2ndCommaText(string ctxt)
        {
            // Convert the string to a char array for in-place modification
            char[] chars = ctxt.ToCharArray();
            // Iterate through the char array and replace characters
            for (int i = 0; i < chars.Length; i++)
            {
                switch (chars[i])
                {
                    case '@':
                        chars[i] = '\"'; //Replace @ with "
                        break;
                    case '#':
                        chars[i] = ',';  //Replace # with ,
                        break;
                    case '$':
                        chars[i] = ' '; //Replace $ with space
                        break;
                    default:
                        // Leave other characters unchanged
                        break;
                }
            }
            // Convert the char array back to a string
            return new string(chars);
        }

        public static byte[] ReadIP(string _IP)
        {
            string[] strArr = _IP.Split('.');
            byte[] numbers = new byte[4]; // initializes to 0
            // Anything other than four dot-separated parts gives 0.0.0.0. An octet that fails to
            // parse as 0–255 stays 0, so "10.0.x.5" gives 10.0.0.5. Null input throws.
            if (strArr.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (byte.TryParse(strArr[i], out byte result))
                    {
                        numbers[i] = result;
                    }
                }
            }
            return numbers;
        }

        public static string PrintIP(byte[] _ip)
        {
            if (_ip.Length != 4)
            {
                throw new ArgumentException("Invalid IP address format: the byte array must have exactly 4 elements.");
            }

            // Convert the byte array to an IP address string
            return string.Join(".", _ip);
        }

        /// <summary>
        /// Whole-hour offsets from -12 to +14 only.
        /// </summary>
        public static bool IsNHrOffUTCValid(int nHrOffUTC)//true = valid hour offset from UTC
        {
            // Validation: only -12 to +14 allowed, otherwise treat as GPS
            if (nHrOffUTC < -12 || nHrOffUTC > 14)//out of range is taken as GPS
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Out-of-range codes, including 100, give "".
        /// </summary>
        public static string TimeCodeToString(int nHrOffUTC)
        {
            if (IsNHrOffUTCValid(nHrOffUTC))
            {
                return nHrOffUTC.ToString();
            }
            return "";
        }

        //return such as 08:00:00
        public static string TimeCodePC()
        {
            // A TimeSpan string such as "08:00:00" or "-05:00:00". It follows daylight saving at
            // the moment of the call.
            return DateTimeOffset.Now.Offset.ToString(); //this is not a fixed value, because of daylight saving time
        }

        public static int TimeCodeOf(DateTime dt)//returns the hours of the local UTC offset at dt
        {
            TimeZoneInfo systemTimeZone = TimeZoneInfo.Local; // Get the system's local time zone
            // Hours drops the minutes, truncating toward zero. +05:30 gives 5 and -03:30 gives -3.
            return systemTimeZone.GetUtcOffset(dt).Hours;
        }

        // 100 is GPS, 0 ~ 7 is internal clock sync
        // we cannot distinguish GPS with internal for the 100 case
        public static bool IsSync(int tQ)//true = synced to UTC
        {
            // 100 and 0 to 7 count as synced. Any other value, including negatives, does not.
            return (tQ == 100 || (tQ >= 0 && tQ <= 7));
        }

        /// <summary>
        ///  returns the hour offset from UTC, or 100 (taken as GPS) if the text is not a number
        ///  or is out of the -12 ~ 14 range
        /// </summary>
        public static int ParseTimeCode(string nHrOffUTCStr)
        {
            int timeCode;
            // Both a non-numeric string and an out-of-range number give 100. "15" and "x" both
            // return 100.
            if (AppMath.TryParseIntSimple(nHrOffUTCStr, out timeCode))
            {
                if (IsNHrOffUTCValid(timeCode))
                {
                    return timeCode;
                }
                else//it is gps if 100 is returned, see note
                {
                    return 100;
                }
            }
            else
                return 100;
        }

        public static int atoi(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return 0;

            // Like C atoi. Only spaces are skipped, not tabs. Parsing stops at the first non-digit
            // and any following text is ignored: "42abc" gives 42, "-7" gives -7, and "+" gives 0.
            int i = 0;
            int sign = 1;
            int result = 0;
            int n = str.Length;

            // Skip leading whitespaces
            while (i < n && str[i] == ' ')
                i++;

            // Handle optional '+' or '-' sign
            if (i < n && (str[i] == '+' || str[i] == '-'))
            {
                sign = (str[i] == '-') ? -1 : 1;
                i++;
            }

            // Process digits only
            while (i < n && str[i] >= '0' && str[i] <= '9')
            {
                // Overflow saturates. "2147483647" parses exactly, "2147483648" gives
                // int.MaxValue, and "-2147483648" returns int.MinValue through the saturation
                // path.
                int digit = str[i] - '0';

                // Overflow check (positive)
                if (result > (int.MaxValue - digit) / 10)
                    return (sign == 1) ? int.MaxValue : int.MinValue;

                result = result * 10 + digit;
                i++;
            }

            return result * sign;
        }

        /// <summary>
        /// CloseMainWindow only asks the process to close. WaitForExit has no timeout, so the
        /// calling thread blocks until each process exits. On the UI thread, the form stops
        /// responding meanwhile.
        /// </summary>
        public static void CloseProcess(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    process.CloseMainWindow();
                    WriteLine("Attempting to close: " + processName + "...", true);
                    WriteLine("Please close " + processName + " manually if it does not close automatically.", true);
                    process.WaitForExit();
                    WriteLine(processName + " successfully closed", true);
                }
            }
        }

        public static bool StartProcess(string filePath)
        {
            try
            {
                // Process.Start returns null when no new process is started. That case returns
                // false just as a thrown error does.
                if (Process.Start(filePath) != null)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// The empty file is the command. An existing file is left as-is, and errors are logged,
        /// not thrown.
        /// </summary>
        public static void WriteCommand(string dir, string command, string extension)
        {
            // Save to file
            string path = Path.Combine(dir, command + "." + extension);
            // creating txt file/sent command to start extraction can have different methods
            if (!File.Exists(path))
            {
                try
                {
                    using (FileStream stream = OpenFileWithRetry(
                        path, FileMode.Create, FileAccess.Write, FileShare.Read, FileIoRetryCount, FileIoRetryDelayMs))
                    {
                    }
                }
                catch (Exception ex)
                {
                    Share.WriteExceptionMessage(ex);
                }
            }
        }

        /// <summary>
        /// Checks the folder fPath for files matching the pattern patternNoExt + ".dat".
        /// If the count exceeds countThreshold, the oldest files (by last write time) are deleted 
        /// until the remaining count equals countThreshold.
        /// </summary>
        /// <param name="fPath">The folder path to check.</param>
        /// <param name="patternNoExt">The filename pattern to match (without extension).</param>
        /// <param name="countThreshold">The maximum number of files allowed.</param>
        public static void DeleteOldComtradeFiles(string fPath, string patternNoExt, int countThreshold)
        {
            // Keeps the countThreshold newest .dat files by last write time. With 12 files and a
            // threshold of 10, the 2 oldest go. A threshold of 0 removes every match.
            try
            {
                // Get files that match the word search pattern.
                string[] files = Directory.GetFiles(fPath, patternNoExt + ".dat");

                // When the file count exceeds the threshold, delete the oldest ones.
                if (files.Length > countThreshold)
                {
                    // Sort files by LastWriteTime (oldest first).
                    string[] sortedFiles = files.OrderBy(f => File.GetLastWriteTime(f)).ToArray();

                    // Calculate how many files to delete.
                    int deleteCount = files.Length - countThreshold;
                    // OrderBy is stable, so files with equal write times keep their directory
                    // order.
                    for (int i = 0; i < deleteCount; i++)
                    {
                        string fileToDelete = sortedFiles[i];
                        try
                        {
                            // The matching .cfg is deleted only after its .dat is gone. A failed
                            // .dat delete (tag "2") leaves the .cfg in place.
                            DeleteFileWithRetry(fileToDelete);

                            // Also delete the associated .cfg file.
                            string correspondingCfgFile = Path.ChangeExtension(fileToDelete, ".cfg");
                            // A .cfg failure is logged with tag "1" and does not stop the loop.
                            try
                            {
                                DeleteFileWithRetry(correspondingCfgFile);
                            }
                            catch (Exception ex)
                            {
                                WriteExceptionMessage(ex, "1");
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteExceptionMessage(ex, "2");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteExceptionMessage(ex, "3");
            }
        }

        /// <summary>
        /// Same rule as DeleteOldComtradeFiles for .pqd files, with no paired file.
        /// </summary>
        public static void DeleteOldPqdifFiles(string fPath, string patternNoExt, int countThreshold)
        {
            try
            {
                // Get files that match the word search pattern.
                string[] files = Directory.GetFiles(fPath, patternNoExt + ".pqd");

                // When the file count exceeds the threshold, delete the oldest ones.
                if (files.Length > countThreshold)
                {
                    // Sort files by LastWriteTime (oldest first).
                    string[] sortedFiles = files.OrderBy(f => File.GetLastWriteTime(f)).ToArray();

                    // Calculate how many files to delete.
                    int deleteCount = files.Length - countThreshold;
                    for (int i = 0; i < deleteCount; i++)
                    {
                        string fileToDelete = sortedFiles[i];
                        try
                        {
                            DeleteFileWithRetry(fileToDelete);
                        }
                        catch (Exception ex)
                        {
                            WriteExceptionMessage(ex, "2");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteExceptionMessage(ex, "3");
            }
        }

        /// <summary>
        /// Same rule for any search pattern. The message tags "2" and "3" mark a single-file
        /// failure and a listing failure.
        /// </summary>
        public static void DeleteOldFiles(string fPath, string pattern, int countThreshold)
        {
            try
            {
                // Get files that match the word search pattern.
                string[] files = Directory.GetFiles(fPath, pattern);

                // When the file count exceeds the threshold, delete the oldest ones.
                if (files.Length > countThreshold)
                {
                    // Sort files by LastWriteTime (oldest first).
                    string[] sortedFiles = files.OrderBy(f => File.GetLastWriteTime(f)).ToArray();

                    // Calculate how many files to delete.
                    int deleteCount = files.Length - countThreshold;
                    for (int i = 0; i < deleteCount; i++)
                    {
                        string fileToDelete = sortedFiles[i];
                        try
                        {
                            DeleteFileWithRetry(fileToDelete);
                        }
                        catch (Exception ex)
                        {
                            WriteExceptionMessage(ex, "2");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteExceptionMessage(ex, "3");
            }
        }

        public static void CreateZipFile(string zipFilePath, params string[] filePaths)
        {
            // Every path is checked before the zip is created, so a missing file leaves no zip
            // behind. The check does not hold if a file disappears later.
            if (filePaths == null || filePaths.Length == 0)
                throw new ArgumentException("No file to archive.");

            // Validate file paths.
            foreach (var filePath in filePaths)
            {
                if (!File.Exists(filePath))
                    throw new FileNotFoundException("File not found: " + filePath, filePath);
            }

            using (FileStream zipFileStream = OpenFileWithRetry(
                zipFilePath, FileMode.Create, FileAccess.Write, FileShare.Read, FileIoRetryCount, FileIoRetryDelayMs))
            {
                // Disposing the archive writes the zip directory and closes zipFileStream. The
                // archive must be disposed before the stream is used.
                using (ZipArchive archive = new ZipArchive(zipFileStream, ZipArchiveMode.Create))
                {
                    foreach (var filePath in filePaths)
                    {
                        AddFileToZip(archive, filePath);
                    }
                }
            }
        }

        // Helper method to add a file to the archive.
        private static void AddFileToZip(ZipArchive archive, string filePath)
        {
            // Get just the file name.
            string entryName = Path.GetFileName(filePath);
            // Only the file name is kept. Two paths with the same name produce two entries with
            // the same name.
            var entry = archive.CreateEntry(entryName);
            using (FileStream fs = OpenFileWithRetry(
                filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite,
                FileIoRetryCount, FileIoRetryDelayMs))
            using (Stream entryStream = entry.Open())
            {
                fs.CopyTo(entryStream);
            }
        }

        public static List<IPAddress> SanitizeIpv4AddressList(string ipText, string fieldName)
        {
            List<IPAddress> ips = new List<IPAddress>();
            // Null gives an empty list. Blank parts such as "a,,b" or a trailing comma are skipped
            // silently.
            foreach (var part in (ipText ?? "").Split(','))
            {
                string candidate = part.Trim();
                if (candidate == "")
                {
                    continue;
                }

                IPAddress ip;
                // Only IPv4 is kept. TryParse also accepts short forms, so "10.1" becomes
                // 10.0.0.1.
                if (IPAddress.TryParse(candidate, out ip) &&
                    ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    // IPAddress compares by value, so a repeated address is kept once and the
                    // first occurrence keeps its position.
                    if (!ips.Contains(ip))
                        ips.Add(ip);
                }
                else
                {
                    Share.WriteLine("Ignored invalid " + fieldName + " IP address '" + candidate + "'.", true);
                }
            }

            return ips;
        }

    }
}
