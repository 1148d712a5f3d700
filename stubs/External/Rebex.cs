// Stand-in for the Rebex file server and SSH key classes (a paid library, not used here).
// It binds the given endpoints, raises Connecting for each client so the caller's accept/deny
// runs, logs through the LogWriter, then closes the connection: no SSH or SFTP is served.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Rebex.IO;
using Rebex.IO.FileSystem;

namespace Rebex
{
    public enum LogLevel { Verbose, Debug, Info, Error, Off }

    public abstract class LogWriterBase
    {
        public LogLevel Level { get; set; } = LogLevel.Info;

        public virtual void Write(LogLevel level, Type objectType, int objectId, string area, string message)
        {
            if (level >= Level)
                WriteMessage($"{level} {objectType?.Name}({objectId}) {area}: {message}");
        }

        public virtual void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
        {
            Write(level, objectType, objectId, area, message + " " + BitConverter.ToString(buffer, offset, length));
        }

        protected abstract void WriteMessage(string message);
    }
}

namespace Rebex.IO
{
    public enum FileSystemType { ReadOnly, ReadWrite }
}

namespace Rebex.IO.FileSystem
{
    public abstract class FileSystemProvider
    {
    }

    /// <summary>A folder on this machine, shown read-only or read-write.</summary>
    public class LocalFileSystemProvider : FileSystemProvider
    {
        public LocalFileSystemProvider(string rootPath, FileSystemType type)
        {
            RootPath = rootPath;
            Type = type;
        }

        internal string RootPath { get; }

        internal FileSystemType Type { get; }
    }

    /// <summary>A virtual tree whose folders are other providers mounted at virtual paths.</summary>
    public class MountCapableFileSystemProvider : FileSystemProvider
    {
        internal Dictionary<string, FileSystemProvider> Mounts { get; } = new Dictionary<string, FileSystemProvider>();

        public void Mount(string virtualPath, FileSystemProvider provider)
        {
            Mounts.Add(virtualPath, provider);
        }
    }
}

namespace Rebex.Net
{
    public enum SshHostKeyAlgorithm { RSA }

    /// <summary>The stand-in saves keys as the .NET RSA XML text, whatever format is asked for.</summary>
    public enum SshPrivateKeyFormat { NewOpenSsh }

    [Flags]
    public enum SshAuthenticationMethod { None = 0, Password = 1 }

    public class SshPrivateKey
    {
        private readonly string _xml;

        /// <summary>Loads a key saved by Save. The stand-in keeps keys unencrypted, so the password is not used.</summary>
        public SshPrivateKey(byte[] data, string password)
        {
            using (RSA rsa = new RSACryptoServiceProvider())
            {
                // Throws on bytes that are not a saved key, as a bad key file would.
                rsa.FromXmlString(Encoding.UTF8.GetString(data));
                _xml = rsa.ToXmlString(true);
            }
        }

        private SshPrivateKey(string xml)
        {
            _xml = xml;
        }

        public static SshPrivateKey Generate(SshHostKeyAlgorithm algorithm, int keySize)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize))
            {
                rsa.PersistKeyInCsp = false;
                return new SshPrivateKey(rsa.ToXmlString(true));
            }
        }

        public void Save(Stream output, string password, SshPrivateKeyFormat format)
        {
            byte[] data = Encoding.UTF8.GetBytes(_xml);
            output.Write(data, 0, data.Length);
        }
    }
}

namespace Rebex.Net.Servers
{
    public enum FileServerProtocol { Sftp, Shell }

    [Flags]
    public enum AuthenticationMethods { None = 0, Password = 1 }

    [Flags]
    public enum FileSystemOperation { None = 0, Read = 1, List = 2 }

    public class SshParameters
    {
        public Rebex.Net.SshAuthenticationMethod AuthenticationMethods { get; set; }
    }

    /// <summary>
    /// Nothing in this stub reads these settings, so they change nothing here. In Rebex they govern
    /// the sessions the server runs, such as which authentication methods a client may use.
    /// </summary>
    public class FileServerSettings
    {
        public FileShare FileShareMode { get; set; }

        public AuthenticationMethods AllowedAuthenticationMethods { get; set; }

        public SshParameters SshParameters { get; } = new SshParameters();
    }

    public class FileServerUser
    {
        public FileServerUser(string name, string password)
        {
            Name = name;
            Password = password;
        }

        internal string Name { get; }

        internal string Password { get; }

        internal FileSystemProvider FileSystem { get; private set; }

        public void SetFileSystem(FileSystemProvider fileSystem, string virtualRoot)
        {
            FileSystem = fileSystem;
        }
    }

    public class ConnectingEventArgs : EventArgs
    {
        public ConnectingEventArgs(IPEndPoint clientEndPoint)
        {
            ClientEndPoint = clientEndPoint;
        }

        public IPEndPoint ClientEndPoint { get; }

        public IPAddress ClientAddress => ClientEndPoint.Address;

        public bool Accept { get; set; } = true;

        public string CustomMessage { get; set; }
    }

    public class DisconnectedEventArgs : EventArgs
    {
        public DisconnectedEventArgs(IPEndPoint clientEndPoint)
        {
            ClientEndPoint = clientEndPoint;
        }

        public IPEndPoint ClientEndPoint { get; }
    }

    public class ErrorOccurredEventArgs : EventArgs
    {
        public ErrorOccurredEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; }
    }

    /// <summary>Raised per file access; the stand-in serves no files, so it never raises it.</summary>
    public class PathAccessAuthorizationEventArgs : EventArgs
    {
        public string Path { get; set; }

        public string FullPath { get; set; }

        internal FileSystemOperation Allowed { get; private set; }

        public void Allow(FileSystemOperation operations)
        {
            Allowed |= operations;
        }
    }

    public class FileServer
    {
        private readonly Dictionary<IPEndPoint, TcpListener> _listeners = new Dictionary<IPEndPoint, TcpListener>();
        private bool _started;
        private int _nextClientId;

        public FileServerSettings Settings { get; } = new FileServerSettings();

        public LogWriterBase LogWriter { get; set; }

        public List<Rebex.Net.SshPrivateKey> Keys { get; } = new List<Rebex.Net.SshPrivateKey>();

        /// <summary>
        /// These users are stored but never read, because no client gets as far as logging in here.
        /// Rebex checks password logins against this list.
        /// </summary>
        public List<FileServerUser> Users { get; } = new List<FileServerUser>();

        public event EventHandler<ConnectingEventArgs> Connecting;
        public event EventHandler<PathAccessAuthorizationEventArgs> PathAccessAuthorization;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        /// <summary>
        /// Opens the listening socket at once, so a bad endpoint throws here. Both protocols share
        /// one listener per endpoint.
        /// </summary>
        public void Bind(IPEndPoint endPoint, FileServerProtocol protocol)
        {
            lock (_listeners)
            {
                if (_listeners.ContainsKey(endPoint))
                    return;

                TcpListener listener = new TcpListener(endPoint);
                listener.Start();
                _listeners.Add(endPoint, listener);
                Log(LogLevel.Info, 0, $"Listening on {endPoint}.");
                if (_started)
                    Accept(listener);
            }
        }

        public void Unbind(IPEndPoint endPoint)
        {
            lock (_listeners)
            {
                if (!_listeners.TryGetValue(endPoint, out TcpListener listener))
                    return;

                _listeners.Remove(endPoint);
                listener.Stop();
                Log(LogLevel.Info, 0, $"Stopped listening on {endPoint}.");
            }
        }

        public void Start()
        {
            lock (_listeners)
            {
                _started = true;
                foreach (TcpListener listener in _listeners.Values)
                    Accept(listener);
            }
        }

        public void Stop()
        {
            lock (_listeners)
            {
                _started = false;
                foreach (TcpListener listener in _listeners.Values)
                    listener.Stop();
                _listeners.Clear();
            }
        }

        private void Accept(TcpListener listener)
        {
            listener.BeginAcceptTcpClient(OnAccepted, listener);
        }

        private void OnAccepted(IAsyncResult result)
        {
            TcpListener listener = (TcpListener)result.AsyncState;
            TcpClient client;

            try
            {
                client = listener.EndAcceptTcpClient(result);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException || ex is InvalidOperationException)
            {
                // The listener was stopped (Stop or Unbind).
                return;
            }

            lock (_listeners)
            {
                if (_started && _listeners.ContainsValue(listener))
                    Accept(listener);
            }

            int clientId = System.Threading.Interlocked.Increment(ref _nextClientId);
            using (client)
            {
                try
                {
                    IPEndPoint clientEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
                    ConnectingEventArgs e = new ConnectingEventArgs(clientEndPoint);
                    Connecting?.Invoke(this, e);

                    if (!e.Accept)
                    {
                        Log(LogLevel.Info, clientId, $"Refused {clientEndPoint}: {e.CustomMessage}");
                        return;
                    }

                    Log(LogLevel.Info, clientId, $"Accepted {clientEndPoint}; the stand-in serves no SSH and closes the connection.");
                    Disconnected?.Invoke(this, new DisconnectedEventArgs(clientEndPoint));
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, clientId, ex.Message);
                    ErrorOccurred?.Invoke(this, new ErrorOccurredEventArgs(ex));
                }
            }
        }

        private void Log(LogLevel level, int objectId, string message)
        {
            LogWriter?.Write(level, typeof(FileServer), objectId, "Server", message);
        }
    }
}
