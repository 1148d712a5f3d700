/*
 * Appends timestamped messages to a trace file and collapses a message repeated within ten seconds
 * into short markers on the same line. Each error call also feeds a ring buffer of timestamps,
 * which sets IsErrorRateTooLarge when errors come too fast. After each write the file size is
 * checked, and once it passes 512000 bytes ElmeVo.Share.Backup rotates the file. Write failures go
 * into Err and make the call return 1; otherwise it returns 0.
 */
using System;
using System.IO;

namespace QuaneBex
{
    public class CTrace
    {
        private readonly string FolderPath;
        private readonly string FileName;
        private readonly string Extension;
        private readonly string TraceFileName;

        private DateTime[] ErrorCounterArray;
        private int ErrorCounterIndex;
        private readonly int ErrorMax;
        private readonly int ErrorPeriod;


        private const long MaxFileSize = 512000;  // maximum file size in bytes
        private readonly int MaxBackups;  // maximum backups

        private string LastMsg;
        private DateTime LastDateTime;
        private int RepeatCounter;

        public string Err { get; set; } = "";
        public bool IsErrorRateTooLarge { get; set; } = false;

        public CTrace(string folderPath, string fileName, int maxBackups = 20,
                          int errorMax = 15, int errorPeriod = 90, string extension = "wri")
        {
            FolderPath = folderPath;
            FileName = fileName;
            MaxBackups = maxBackups;
            Extension = extension;
            TraceFileName = Path.Combine(folderPath, fileName + "." + extension);
            ErrorMax = errorMax;
            ErrorPeriod = errorPeriod;
            // Ring buffer of the last errorMax error times; its slots start at DateTime.MinValue,
            // so the rate cannot trip until the buffer has wrapped once.
            ErrorCounterArray = new DateTime[errorMax];
            ErrorCounterIndex = 0;
            // repeated message should be ignored within a very short time
            LastMsg = "";
            LastDateTime = DateTime.MinValue;
            RepeatCounter = 0;
            try
            {
                // Ensure the directory exists
                Directory.CreateDirectory(folderPath);
            }
            catch (Exception e)
            {
                Err = "Exception (Create Trace Directory): " + e.Message;
            }
        }

        public int Add(string msg, bool isError = true)
        {
            DateTime now = DateTime.Now;
            // The rate check runs before repeat suppression, so suppressed repeats still count as
            // errors.
            if (isError) CheckErrorRate(now);
            if (LastMsg == msg)
            {
                // same msg, do not write again within 10 seconds
                if (Math.Abs((now - LastDateTime).TotalSeconds) < 10d)
                {
                    RepeatCounter++;
                    if (RepeatCounter == 1)
                        return WriteToTrace(" Repeated ", false);
                    else
                        return WriteToTrace("R", false);
                }
            }
            RepeatCounter = 0;
            LastMsg = msg;
            LastDateTime = now;

            string nowString = now.ToString("[M/d/yyyy h:mm:ss tt]");
            string message = nowString + " " + msg;
            return WriteToTrace(message);
        }

        public int Add()
        {
            DateTime now = DateTime.Now;
            // Counts an error without writing anything, and returns 1 once the rate flag is set.
            if (CheckErrorRate(now)) return 1;
            return 0;
        }

        private bool CheckErrorRate(DateTime now)
        {
            // The slot about to be overwritten holds the time of the error from errorMax calls
            // ago; with the defaults 15 and 90, a 16th error arriving less than 90 seconds after
            // the 1st sets the flag, and nothing in this class clears it.
            if (Math.Abs((now - ErrorCounterArray[ErrorCounterIndex]).TotalSeconds) < ErrorPeriod)
                IsErrorRateTooLarge = true;
            ErrorCounterArray[ErrorCounterIndex] = now;
            ErrorCounterIndex = (++ErrorCounterIndex) % ErrorMax;
            return IsErrorRateTooLarge;
        }

        private int WriteToTrace(string message, bool isNewLine = true)
        {
            try
            {
                if (isNewLine)
                    File.AppendAllText(TraceFileName, Environment.NewLine + message);
                else
                    File.AppendAllText(TraceFileName, message);
                FileInfo info = new FileInfo(TraceFileName);
                // Size is checked after the write, so the file can exceed the limit by one message
                // before rotation.
                if (info.Length > MaxFileSize)
                    return RotateFile();
            }
            catch (Exception e)
            {
                Err = "Exception (write to trace): " + e.Message;
                return 1;
            }
            return 0;
        }

        private int RotateFile()
        {
            try
            {
                ElmeVo.Share.Backup(FolderPath, FileName, Extension, MaxBackups);
            }
            catch (Exception e)
            {
                Err = "Exception (create backup file): " + e.Message;
                return 1;
            }
            return 0;
        }
    }
}
