/*
 * Builds the virtual root seen by the SFTP user: /Data read-only, and /Setup and /Recorder
 * read-write, each mapped to a local directory from the options. Creation fails with an exception
 * if options are invalid or any local directory is missing, so no partial file system is returned.
 */
using Rebex.IO;
using Rebex.IO.FileSystem;
using System;
using System.IO;

namespace SolmeTo.Recorder.Comm.SFTP
{
    internal static class AppSftpVirtualFileSystemFactory
    {
        public static FileSystemProvider Create(AppSftpServerOptions options)
        {
            options.Validate();

            MountCapableFileSystemProvider fileSystem = new MountCapableFileSystemProvider();
            MountVirtualFolder(fileSystem, AppSftpServerOptions.VirtualDataFolderName, options.LocalDataPath, FileSystemType.ReadOnly);
            MountVirtualFolder(fileSystem, AppSftpServerOptions.VirtualSetupFolderName, options.LocalSetupPath, FileSystemType.ReadWrite);
            MountVirtualFolder(fileSystem, AppSftpServerOptions.VirtualRecorderFolderName, options.LocalRecorderPath, FileSystemType.ReadWrite);

            return fileSystem;
        }

        private static void MountVirtualFolder(
            MountCapableFileSystemProvider fileSystem,
            string virtualFolderName,
            string localPath,
            FileSystemType fileSystemType)
        {
            // Checked before resolving, so a relative path is tested and resolved against the
            // process's current directory.
            if (!Directory.Exists(localPath))
                throw new DirectoryNotFoundException("SFTP local path does not exist: " + localPath);

            string fullPath = Path.GetFullPath(localPath);
            fileSystem.Mount(
                GetVirtualFolderPath(virtualFolderName),
                new LocalFileSystemProvider(fullPath, fileSystemType));
        }

        /// <summary>
        /// Example: " Data/ " becomes "/Data", and "a\b" becomes "/a/b"; a name made only of
        /// slashes or spaces throws.
        /// </summary>
        private static string GetVirtualFolderPath(string virtualFolderName)
        {
            string normalizedName = virtualFolderName.Trim().Trim('/', '\\');

            if (normalizedName.Length == 0)
                throw new InvalidOperationException("SFTP virtual folder name cannot be empty.");

            return "/" + normalizedName.Replace('\\', '/');
        }
    }
}
