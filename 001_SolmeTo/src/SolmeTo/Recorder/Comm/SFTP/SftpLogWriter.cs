/*
 * Forwards Rebex library log output into SftpLog, skipping entries below the configured level. The
 * overload with a data buffer logs only the text and drops the bytes.
 */
using Rebex;
using System;

namespace SolmeTo.Recorder.Comm.SFTP
{
    internal sealed class SftpLogWriter : LogWriterBase
    {
        public SftpLogWriter(Rebex.LogLevel level)
        {
            Level = level;
        }

        public override void Write(Rebex.LogLevel level, Type objectType, int objectId, string area, string message)
        {
            // With the Error level set by AppSftpServer, only Error entries and above reach the
            // log.
            if (level < Level)
                return;

            SftpLog.Add($"{level}: {area} {message}".Trim());
        }

        public override void Write(Rebex.LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
        {
            Write(level, objectType, objectId, area, message);
        }

        protected override void WriteMessage(string message)
        {
            SftpLog.Add(message);
        }
    }
}
