/*
 * Keeps the last 500 timestamped SFTP log lines in memory for the whole process. Add writes into a
 * circular buffer, overwriting the oldest line when full, and Text returns the lines oldest first.
 * LineAdded fires after each stored line and once with an empty line after Clear.
 */
using System;

namespace SolmeTo.Recorder.Comm.SFTP
{
    internal static class SftpLog
    {
        private const int MaxLines = 500;
        private static readonly object Sync = new object();
        /// <summary>
        /// Circular buffer: StartIndex is the oldest slot and LineCount the number filled, up to
        /// MaxLines.
        /// </summary>
        private static readonly string[] Lines = new string[MaxLines];
        private static int StartIndex;
        private static int LineCount;

        public static event EventHandler<SftpLogEventArgs> LineAdded;

        public static string Text
        {
            get
            {
                lock (Sync)
                {
                    string[] copiedLines = new string[LineCount];

                    for (int i = 0; i < LineCount; i++)
                        copiedLines[i] = Lines[(StartIndex + i) % MaxLines];

                    return string.Join(Environment.NewLine, copiedLines);
                }
            }
        }

        public static void Add(string message)
        {
            // Blank messages are dropped and raise no event.
            if (string.IsNullOrWhiteSpace(message))
                return;

            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}  {message}";

            lock (Sync)
            {
                // Example: when full with StartIndex 3, the slot is (3+500)%500 = 3, so the oldest
                // line is overwritten and StartIndex moves to 4.
                int index = (StartIndex + LineCount) % MaxLines;
                Lines[index] = line;

                if (LineCount < MaxLines)
                {
                    LineCount++;
                }
                else
                {
                    StartIndex = (StartIndex + 1) % MaxLines;
                }
            }

            // Raised after the lock is released, so slow handlers don't block other writers.
            LineAdded?.Invoke(null, new SftpLogEventArgs(line));
        }

        public static void Clear()
        {
            lock (Sync)
            {
                Array.Clear(Lines, 0, Lines.Length);
                StartIndex = 0;
                LineCount = 0;
            }

            LineAdded?.Invoke(null, new SftpLogEventArgs(""));
        }
    }

    internal sealed class SftpLogEventArgs : EventArgs
    {
        public SftpLogEventArgs(string line)
        {
            Line = line;
        }

        public string Line { get; private set; }
    }
}
