/*
 * Supplies a persistent SSH host key for the server. The key is kept in a registry value under
 * HKEY_LOCAL_MACHINE as base64 text protected with DPAPI at machine scope. If the value is missing
 * or can't be read or decrypted, a new 2048-bit RSA key is generated and saved over it. A save
 * failure is rethrown, so server start fails rather than running with a key that was not stored.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography;
using Rebex.Net;
using SolmeTo.Shared;

namespace SolmeTo.Recorder.Comm.SFTP
{
    internal static class AppSftpServerKey
    {
        private const string RegistrySubKey = @"SOFTWARE\APP\RaldeRia\SFTP";
        private const string HostPrivateKeyValueName = "HostPrivateKey";

        /// <summary>
        /// A read failure is logged and not thrown; the new key replaces the unreadable value. The
        /// empty passphrase matches the one used by ExportKeyBytes.
        /// </summary>
        public static SshPrivateKey GetServerPrivateKey()
        {
            byte[] keyBytes = null;

            try
            {
                keyBytes = ReadProtectedKeyBytes();

                if (keyBytes != null)
                    return new SshPrivateKey(keyBytes, string.Empty);
            }
            catch (Exception ex)
            {
                Share.WriteLine("SFTP host private key could not be read. A new host key will be generated. SFTP clients may show a host key changed warning. Error: " + ex.Message, true, true);
            }

            SshPrivateKey newKey = SshPrivateKey.Generate(SshHostKeyAlgorithm.RSA, 2048);

            try
            {
                SaveProtectedKeyBytes(ExportKeyBytes(newKey));
            }
            catch (Exception ex)
            {
                Share.WriteExceptionMessage(ex, "Save SFTP private key", false, nameof(GetServerPrivateKey));
                throw;
            }

            return newKey;
        }

        private static byte[] ReadProtectedKeyBytes()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistrySubKey, false))
            {
                string protectedKeyText = key?.GetValue(HostPrivateKeyValueName) as string;
                // A missing key or an empty value yields null, which triggers key generation.
                if (string.IsNullOrWhiteSpace(protectedKeyText))
                    return null;

                byte[] protectedKeyBytes = Convert.FromBase64String(protectedKeyText);
                // Machine-scope protection ties the stored bytes to this machine, so a copied
                // value won't decrypt elsewhere and falls back to generating a new key.
                return ProtectedData.Unprotect(protectedKeyBytes, null, DataProtectionScope.LocalMachine);
            }
        }

        private static void SaveProtectedKeyBytes(byte[] keyBytes)
        {
            byte[] protectedKeyBytes = ProtectedData.Protect(keyBytes, null, DataProtectionScope.LocalMachine);
            string protectedKeyText = Convert.ToBase64String(protectedKeyBytes);

            // Creates the subkey if absent and needs write access to HKEY_LOCAL_MACHINE.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistrySubKey))
            {
                key.SetValue(HostPrivateKeyValueName, protectedKeyText, RegistryValueKind.String);
            }
        }

        private static byte[] ExportKeyBytes(SshPrivateKey key)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Saved with an empty passphrase, in the newer OpenSSH format; at-rest protection
                // comes from DPAPI in SaveProtectedKeyBytes.
                key.Save(stream, string.Empty, SshPrivateKeyFormat.NewOpenSsh);
                return stream.ToArray();
            }
        }

    }
}
