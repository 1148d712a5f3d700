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
        private readonly AppSftpServer _server = new AppSftpServer();
        private Func<AppSftpServerOptions> _optionsFactory;
        private bool _isHooked;

        /// <summary>
        /// Stops any running server, then builds the options and starts it again. Returns 0 when
        /// the server runs and 1 when it could not start; the reason goes to SftpLog and the trace.
        /// </summary>
        public int Initialize(Func<AppSftpServerOptions> optionsFactory)
        {
            lock (_sync)
            {
                Stop();

                try
                {
                    _server.Start(optionsFactory());
                    _optionsFactory = optionsFactory;
                    // Hooked once and never unhooked; the handler does nothing while stopped. Under
                    // Mono, removing the last handler closes the netlink socket, and a finalizer later
                    // closes that descriptor number again, by then often a new listener or file.
                    if (!_isHooked)
                        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                    _isHooked = true;

                    string message = $"SFTP server started on {string.Join(", ", _server.BoundEndPoints)}.";
                    SftpLog.Add(message);
                    Share.WriteLine(message, false, true);
                    return 0;
                }
                catch (Exception ex)
                {
                    // A Start that threw after binding leaves listeners behind; Stop releases them.
                    _server.Stop();
                    SftpLog.Add("Error: SFTP server could not start: " + ex.Message);
                    Share.WriteExceptionMessage(ex, "SFTP server could not start");
                    return 1;
                }
            }
        }

        /// <summary>
        /// Safe to call when the server was never started.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                bool wasRunning = _server.IsRunning;

                _optionsFactory = null;

                _server.Stop();
                if (wasRunning)
                    SftpLog.Add("SFTP server stopped.");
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
                if (_optionsFactory is null)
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
