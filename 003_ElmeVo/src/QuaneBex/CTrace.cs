using ElmeVo;
using System;
using System.IO;

namespace QuaneBex
{
    /// <summary>
    /// Appends timestamped messages to a trace file, collapses repeats within 10 s, rotates the
    /// file past a size limit and flags a burst of errors.
    /// </summary>
    public class CTrace
    {
        // Public Properties
        public string Err { get; set; } = "";   // This is the string that holds the error (last or first) since last time it cleared to "no error"
        public bool IsErrorRateTooLarge { get; set; } = false;

        // Private Read-Only Var
        private readonly string FolderPath;
        private readonly string FileName;
        private readonly string Extension;
        private readonly string TraceFileName;

        // attribute to implement state machine to monitor error rate.
        private DateTime[] ErrorCounterArray;
        private int ErrorCounterIndex;
        private readonly int ErrorMax;
        private readonly int ErrorPeriod;


        private const long MaxFileSize = 512000L;
        private readonly int MaxBackups;

        // attributes use for detecting duplicate entries:
        private string LastMsg;
        private DateTime LastDateTime;
        private int RepeatCounter;


        // Public Methods
        // Constructor
        public CTrace(string folderPath, string fileName, int maxBackups = 20, int errorMax = 15, int errorPeriod = 90, string extension = "wri")
        {
            FolderPath = folderPath;    // Trace folder path
            FileName = fileName;        // Trace file name
            MaxBackups = maxBackups;    // Maximum number of backup files
            Extension = extension;

            TraceFileName = Path.Combine(folderPath, fileName + "." + extension);

            ErrorMax = errorMax;
            ErrorPeriod = errorPeriod; // in second
            // Ring of the last errorMax error times; errorMax must be at least 1 or the
            // constructor throws. Slots start at DateTime.MinValue, so the first errorMax errors
            // can never trip the flag.
            ErrorCounterArray = new DateTime[errorMax] ;
            ErrorCounterIndex = 0;

            LastMsg = "";
            LastDateTime = DateTime.MinValue;
            RepeatCounter = 0;
            // Create trace folder if not exist
            try
            {
                Directory.CreateDirectory(folderPath);
            }
            catch (Exception ex)
            {
                // A failed folder create is only recorded; later writes will then fail and set Err
                // again.
                Err = "Exception (Create Trace Directory): " + ex.Message;
            }
        }

        /// <summary>
        /// Add message into trace
        /// </summary>
        /// <returns>0 is success</returns>
        public int Add(string msg, bool isError = true)
        {
            DateTime now = DateTime.Now;

            // check error rate
            if (isError)
                CheckErrorRate(now);

            // check for repeated value
            if (LastMsg == msg)
            {
                // A repeat within 10 s writes only a marker on the same line. LastDateTime is not
                // refreshed, so the window is measured from the first occurrence.
                if (Math.Abs((now - LastDateTime).TotalSeconds) < 10.0)
                {
                    RepeatCounter++;
                    // The first repeat writes " Repeated "; later repeats each append a single
                    // 'R'.
                    if (RepeatCounter == 1)
                        return WriteToTrace(" Repeated ", false);
                    else
                        return WriteToTrace("R", false);
                }
            }

            RepeatCounter = 0;
            LastMsg = msg;
            LastDateTime = now;
            string datetime = now.ToString("[M/d/yyyy h:mm:ss tt]");
            string fullMsg = datetime + " " + msg;

            return WriteToTrace(fullMsg);
        }

        /// <summary>
        /// Only check the error rate
        /// </summary>
        public int Add()
        {
            DateTime now = DateTime.Now;
            return CheckErrorRate(now) ? 1 : 0;
        }
        // Private Methods

        /// <summary>
        /// This function increment the error counter and check the error rate
        /// in the predefined time.
        /// </summary>
        /// <param name="now"></param>
        /// <returns>true if the error rate is too large</returns>
        private bool CheckErrorRate(DateTime now)
        {
            // Read the oldest entry of the array and see if it is within the error time period.
            if (Math.Abs((now - ErrorCounterArray[ErrorCounterIndex]).TotalSeconds) < ErrorPeriod)
                IsErrorRateTooLarge = true;

            // Overwrite the oldest entry time with now, update the index of oldest entry to next value, and wrap it when equal to the length of array.
            ErrorCounterArray[ErrorCounterIndex] = now;
            ErrorCounterIndex = ++ErrorCounterIndex % ErrorMax;

            return IsErrorRateTooLarge;
        }


        /// <summary>
        /// Private: Write message into trace file
        /// </summary>
        /// <returns>0 is success</returns>
        private int WriteToTrace(string message, bool isNewLine = true)
        {
            try
            {
                // Write to trace file
                if (isNewLine)
                    File.AppendAllText(TraceFileName, Environment.NewLine + message);
                else
                    File.AppendAllText(TraceFileName, message);

                // Check file size
                var fileInfo = new FileInfo(TraceFileName);
                // The size check runs after the append, so the file may exceed MaxFileSize by one
                // message before rotation.
                if (fileInfo.Length > MaxFileSize)
                {
                    return RotateFile();
                }
            }
            catch(Exception ex)
            {
                Err = "Exception (write to trace): " + ex.Message;
                return 1;
            }

            return 0;
        }

        private int RotateFile()
        {
            // Create backup file
            try
            {
                Share.Backup(FolderPath, FileName, Extension, MaxBackups);
            }
            catch (Exception ex)
            {
                Err = "Exception (create backup file): " + ex.Message;
                return 1;
            }
            return 0;
        }

    }
}
