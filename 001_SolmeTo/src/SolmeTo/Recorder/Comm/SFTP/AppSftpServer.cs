/*
 * Hosts a Rebex FileServer that serves SFTP and shell on each bind address. It uses password-only
 * login and a single user whose root is the virtual file system from
 * AppSftpVirtualFileSystemFactory. Start builds a new server every time, stopping any running one
 * first, binds every address, and fails if none bound. While running, UpdateBindings brings the
 * bound endpoints in line with a new address plan and replaces the client allow-list, which the
 * Connecting handler checks. Stop and Dispose tear down and reset all state so Start can be called
 * again.
 */
using Rebex.IO.FileSystem;
using Rebex.Net.Servers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SolmeTo.Recorder.Comm.SFTP
{
    internal sealed class AppSftpServer : IDisposable
    {
        /// <summary>
        /// Holds only endpoints where both protocols bound. The BoundEndPoints property returns a
        /// copy.
        /// </summary>
        private readonly List<IPEndPoint> _boundEndPoints = new List<IPEndPoint>();
        /// <summary>
        /// Also serves as the lock object, because the Connecting handler reads this list while
        /// updates replace its contents.
        /// </summary>
        private readonly List<IPAddress> _allowedClientAddresses = new List<IPAddress>();
        private FileServer _server;
        private FileServerUser _user;
        private bool _isRunning;

        public bool IsRunning => _isRunning;

        public List<IPEndPoint> BoundEndPoints => _boundEndPoints.ToList();

        public void Start(AppSftpServerOptions options)
        {
            if (_isRunning)
                Stop();

            options.Validate();

            _server = new FileServer();
            // Lets other openers of the same files read, write or delete them while the server has
            // them open.
            _server.Settings.FileShareMode = FileShare.Read | FileShare.Write | FileShare.Delete;
            _server.LogWriter = new SftpLogWriter(Rebex.LogLevel.Error);
            _server.Settings.AllowedAuthenticationMethods = AuthenticationMethods.Password;
            _server.Settings.SshParameters.AuthenticationMethods = Rebex.Net.SshAuthenticationMethod.Password;
            _server.Keys.Add(AppSftpServerKey.GetServerPrivateKey());
            // Filled before the Connecting handler is attached and before Start, so the first
            // connection already sees the list.
            UpdateAllowedClientAddresses(options.AllowedClientAddresses);
            _server.Connecting += OnClientConnecting;
            _server.PathAccessAuthorization += OnPathAccessAuthorization;

            _server.Disconnected += (s, e) =>
            {
                SftpLog.Add($"Client disconnected from {e.ClientEndPoint}");
            };

            _server.ErrorOccurred += (s, e) =>
            {
                SftpLog.Add("Error: " + e.Error?.Message);
            };

            _user = new FileServerUser(options.UserName, options.Password);
            _user.SetFileSystem(AppSftpVirtualFileSystemFactory.Create(options), "/");
            _server.Users.Add(_user);

            // A null bind list is treated as empty, which then fails the check below.
            foreach (IPAddress address in options.BindAddresses ?? Enumerable.Empty<IPAddress>())
                BindEndPoint(new IPEndPoint(address, options.Port));

            if (_boundEndPoints.Count == 0)
                throw new InvalidOperationException("SFTP server could not bind to any allowed local network address.");

            // Starts only after at least one endpoint is bound.
            _server.Start();
            _isRunning = true;
        }

        public bool UpdateBindings(IEnumerable<IPAddress> allowedAddresses, IEnumerable<IPAddress> chassisNetworkAddresses, IEnumerable<IPAddress> allowedClientAddresses, int port)
        {
            bool bindingsChanged = false;

            // Does nothing and returns false unless Start has completed.
            if (_server is null || !_isRunning)
                return false;

            UpdateAllowedClientAddresses(allowedClientAddresses);

            // Endpoints compare by address and port. Example: changing the port from 22 to 2222
            // unbinds every :22 endpoint as disallowed, then binds each address on :2222.
            HashSet<IPEndPoint> chassisEndpoints = new HashSet<IPEndPoint>((chassisNetworkAddresses ?? Enumerable.Empty<IPAddress>()).Select(address => new IPEndPoint(address, port)));
            HashSet<IPEndPoint> allowedEndpoints = new HashSet<IPEndPoint>((allowedAddresses ?? Enumerable.Empty<IPAddress>()).Select(address => new IPEndPoint(address, port)));

            foreach (IPEndPoint endpoint in _boundEndPoints.ToList())
            {
                if (chassisEndpoints.Contains(endpoint))
                    bindingsChanged |= UnbindEndPoint(endpoint, "SFTP listener removed from chassis network address");
                else if (!allowedEndpoints.Contains(endpoint))
                    bindingsChanged |= UnbindEndPoint(endpoint, "SFTP listener removed from unavailable or disallowed address");
            }

            // Snapshot taken after the removals, so endpoints that failed to unbind are still
            // treated as bound and are not bound again.
            HashSet<IPEndPoint> boundEndpoints = new HashSet<IPEndPoint>(_boundEndPoints);
            foreach (IPEndPoint endpoint in allowedEndpoints)
            {
                if (!boundEndpoints.Contains(endpoint))
                    bindingsChanged |= BindEndPoint(endpoint);
            }

            // True if any bind or unbind succeeded; failures are only logged.
            return bindingsChanged;
        }

        public void Stop()
        {
            if (_server is null)
                return;

            try
            {
                // The server is stopped before its listeners are unbound. If either step throws,
                // the finally block still resets state and the exception propagates.
                if (_isRunning)
                    _server.Stop();

                foreach (IPEndPoint endPoint in _boundEndPoints)
                    _server.Unbind(endPoint);
            }
            finally
            {
                _server = null;
                _user = null;
                _boundEndPoints.Clear();
                UpdateAllowedClientAddresses(null);
                _isRunning = false;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Binds SFTP and then Shell on the same endpoint. If Shell fails after SFTP succeeded,
        /// SFTP is unbound again, ignoring errors, so a half-bound endpoint is never recorded.
        /// Returns false and logs on failure.
        /// </summary>
        private bool BindEndPoint(IPEndPoint endPoint)
        {
            bool shellBound = false;

            try
            {
                _server.Bind(endPoint, FileServerProtocol.Sftp);
                shellBound = true;
                _server.Bind(endPoint, FileServerProtocol.Shell);
                _boundEndPoints.Add(endPoint);
                SftpLog.Add($"SFTP listener bound to {endPoint}.");
                return true;
            }
            catch (Exception ex)
            {
                if (shellBound)
                {
                    try { _server.Unbind(endPoint); } catch { }
                }

                string message = $"Error: SFTP could not bind to {endPoint}: {ex.Message}";
                SftpLog.Add(message);
                Shared.Share.WriteLine(message, false, true);
                return false;
            }
        }

        /// <summary>
        /// An empty allow-list accepts every client. Otherwise the client address must be in the
        /// list, and rejection happens after the lock is released.
        /// </summary>
        private void OnClientConnecting(object sender, ConnectingEventArgs e)
        {
            lock (_allowedClientAddresses)
            {
                if (_allowedClientAddresses.Count == 0)
                {
                    SftpLog.Add($"Client connecting from {e.ClientEndPoint}");
                    return;
                }

                if (_allowedClientAddresses.Contains(e.ClientAddress))
                {
                    SftpLog.Add($"Client connecting from {e.ClientEndPoint}");
                    return;
                }
            }

            e.Accept = false;
            e.CustomMessage = "Client IP address is not allowed.";
            SftpLog.Add($"Rejected SFTP client {e.ClientEndPoint}: IP address is not allowed.");
        }

        /// <summary>
        /// Only paths under the virtual Data folder get an explicit read-and-list grant; other
        /// paths keep the server's default handling. Both the relative and the full path are
        /// checked.
        /// </summary>
        private void OnPathAccessAuthorization(object sender, PathAccessAuthorizationEventArgs e)
        {
            if (IsDataVirtualPath(e.Path) || IsDataVirtualPath(e.FullPath))
                e.Allow(FileSystemOperation.Read | FileSystemOperation.List);
        }

        private static bool IsDataVirtualPath(string path)
        {
            // Example: "\Data\log.csv" becomes "Data/log.csv" and matches. "DataOld" does not
            // match, because only "Data" itself or a "Data/" prefix counts, ignoring case.
            string normalizedPath = (path ?? string.Empty).Replace('\\', '/').TrimStart('/');
            return normalizedPath.Equals(AppSftpServerOptions.VirtualDataFolderName, StringComparison.OrdinalIgnoreCase)
                || normalizedPath.StartsWith(AppSftpServerOptions.VirtualDataFolderName + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Passing null clears the list, which makes OnClientConnecting accept all clients.
        /// </summary>
        private void UpdateAllowedClientAddresses(IEnumerable<IPAddress> allowedClientAddresses)
        {
            lock (_allowedClientAddresses)
            {
                _allowedClientAddresses.Clear();
                if (allowedClientAddresses != null)
                    _allowedClientAddresses.AddRange(allowedClientAddresses);
            }
        }

        /// <summary>
        /// The endpoint is removed from the list only when unbinding succeeds, so a failed endpoint
        /// is tried again on the next UpdateBindings.
        /// </summary>
        private bool UnbindEndPoint(IPEndPoint endPoint, string reason)
        {
            try
            {
                _server.Unbind(endPoint);
                _boundEndPoints.Remove(endPoint);
                SftpLog.Add($"{reason}: {endPoint}.");
                Shared.Share.WriteLine($"{reason}: {endPoint}.", false, true);
                return true;
            }
            catch (Exception ex)
            {
                string message = $"Error: SFTP could not unbind {endPoint}: {ex.Message}";
                SftpLog.Add(message);
                Shared.Share.WriteLine(message, false, true);
                return false;
            }
        }
    }
}
