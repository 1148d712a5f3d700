/*
 * Holds the settings for one SFTP server start: login, port, the local folders behind the virtual
 * folders, and the address lists. Login and port have defaults, but the three folder paths default
 * to empty and must be set before Validate passes. Validate is called by both AppSftpServer.Start
 * and AppSftpVirtualFileSystemFactory.Create.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SolmeTo.Recorder.Comm.SFTP
{
    internal sealed class AppSftpServerOptions
    {
        public const string DefaultUserName = "DalvoBex";
        public const string DefaultPassword = "AppDefaultPassword";
        public const int DefaultPort = 22;
        /// <summary>
        /// These names become root folders. AppSftpServer also matches the Data name in path
        /// authorization, so renaming it changes both the mount and the read grant.
        /// </summary>
        public const string VirtualDataFolderName = "Data";
        public const string VirtualSetupFolderName = "Setup";
        public const string VirtualRecorderFolderName = "Recorder";

        /// <summary>
        /// Throws InvalidOperationException at the first failing check. It does not check that
        /// folders exist or that address lists are non-empty.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(UserName))
                throw new InvalidOperationException("SFTP user name is empty.");

            if (string.IsNullOrWhiteSpace(Password))
                throw new InvalidOperationException("SFTP password is empty.");

            // Accepts ports 1 to 65535.
            if (Port <= 0 || Port > 65535)
                throw new InvalidOperationException("SFTP port number is invalid.");

            if (string.IsNullOrWhiteSpace(LocalDataPath))
                throw new InvalidOperationException("SFTP Data path is empty.");

            if (string.IsNullOrWhiteSpace(LocalSetupPath))
                throw new InvalidOperationException("SFTP Setup path is empty.");

            if (string.IsNullOrWhiteSpace(LocalRecorderPath))
                throw new InvalidOperationException("SFTP APP Recorder path is empty.");
        }

        public string UserName { get; set; } = DefaultUserName;

        public string Password { get; set; } = DefaultPassword;

        public int Port { get; set; } = DefaultPort;

        public string LocalDataPath { get; set; } = "";

        public string LocalSetupPath { get; set; } = "";

        public string LocalRecorderPath { get; set; } = "";

        /// <summary>
        /// Each address is bound on Port for both SFTP and shell; an empty list makes Start fail.
        /// </summary>
        public List<IPAddress> BindAddresses { get; set; } = new List<IPAddress>();

        public List<IPAddress> ChassisNetworkAddresses { get; set; } = new List<IPAddress>();

        /// <summary>
        /// An empty list means any client address is accepted.
        /// </summary>
        public List<IPAddress> AllowedClientAddresses { get; set; } = new List<IPAddress>();
    }
}
