using SolmeTo.Shared;
using System;
using System.Net.NetworkInformation;

namespace SolmeTo.Recorder.Comm.SFTP
{
    /// <summary>
    /// Owns the one AppSftpServer of the program. The options come from a factory, so a change of
    /// local addresses can build them again and move the listeners without a restart.
    /// </summary>
    internal sealed class SftpService
    {
        private readonly object _sync = new object();
        private AppSftpServer _server;
        private Func<AppSftpServerOptions> _optionsFactory;

        /// <summary>
        /// Stops any running server, then builds the options and starts a new one. Returns 0 when
        /// the server runs and 1 when it could not start; the reason goes to SftpLog and the trace.
        /// </summary>
        public int Initialize(Func<AppSftpServerOptions> optionsFactory)
        {
            lock (_sync)
            {
                Stop();

                try
                {
                    AppSftpServerOptions options = optionsFactory();
                    _server = new AppSftpServer();
                    _server.Start(options);
                    _optionsFactory = optionsFactory;
                    NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;

                    string message = $"SFTP server started on {string.Join(", ", _server.BoundEndPoints)}.";
                    SftpLog.Add(message);
                    Share.WriteLine(message, false, true);
                    return 0;
                }
                catch (Exception ex)
                {
                    // Start leaves no half-built server: Stop resets whatever it created.
                    _server?.Stop();
                    _server = null;
                    SftpLog.Add("Error: SFTP server could not start: " + ex.Message);
                    Share.WriteExceptionMessage(ex, "SFTP server could not start");
                    return 1;
                }
            }
        }

        /// <summary>
        /// Does nothing when no server was started.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                if (_server is null)
                    return;

                NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                _optionsFactory = null;

                try
                {
                    _server.Stop();
                    SftpLog.Add("SFTP server stopped.");
                }
                finally
                {
                    _server = null;
                }
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread. The options are built again, so an adapter that came up
        /// or went away, or moved onto a chassis subnet, is bound or unbound.
        /// </summary>
        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            lock (_sync)
            {
                if (_server is null || _optionsFactory is null)
                    return;

                try
                {
                    AppSftpServerOptions options = _optionsFactory();
                    if (_server.UpdateBindings(options.BindAddresses, options.ChassisNetworkAddresses, options.AllowedClientAddresses, options.Port))
                        SftpLog.Add($"SFTP listeners now on {string.Join(", ", _server.BoundEndPoints)}.");
                }
                catch (Exception ex)
                {
                    SftpLog.Add("Error: SFTP bindings could not be updated: " + ex.Message);
                    Share.WriteExceptionMessage(ex, "SFTP bindings could not be updated");
                }
            }
        }
    }
}
