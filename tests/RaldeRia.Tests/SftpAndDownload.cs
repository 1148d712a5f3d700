using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using RaldeRia;
using RaldeRia.Services;
using SolmeTo.Recorder.Comm.SFTP;
using Xunit;

/// <summary>
/// A test host on this machine: a network namespace joined to it by a veth pair, so the SFTP
/// server has a usable adapter (HostIp) and a client on another address (ClientIp). The host key
/// goes to a temporary Mono registry; the DPAPI machine key Mono makes is removed if it was new.
/// Needs root and iproute2.
/// </summary>
public sealed class TestHost : IDisposable
{
    private static readonly int Id = Process.GetCurrentProcess().Id;
    private static readonly string KeyPairs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ".mono", "keypairs");
    private readonly string ns = "rrt" + Id;
    private readonly string registry = Path.Combine(Path.GetTempPath(), "RaldeRiaReg_" + Id);
    private readonly string[] keyPairsBefore;
    public readonly string Net = "10.213." + (Id % 200 + 20) + ".";
    public IPAddress HostIp => IPAddress.Parse(Net + "1");
    public IPAddress ClientIp => IPAddress.Parse(Net + "2");

    public TestHost()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        keyPairsBefore = Directory.Exists(KeyPairs) ? Directory.GetFiles(KeyPairs) : new string[0];
        try
        {
            Ip($"netns add {ns}");
            Ip($"link add rrh{Id} type veth peer name rrc{Id} netns {ns}");
            Ip($"addr add {HostIp}/24 dev rrh{Id}");
            Ip($"link set rrh{Id} up");
            Ip($"-n {ns} addr add {ClientIp}/24 dev rrc{Id}");
            Ip($"-n {ns} link set rrc{Id} up");
            Assert.True(SftpAndDownload.WaitFor(() => File.ReadAllText($"/sys/class/net/rrh{Id}/operstate").Trim() == "up"));
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    private static int Run(string file, string args)
    {
        using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
        {
            if (!p.WaitForExit(10000)) p.Kill();
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    private static void Ip(string args) => Assert.Equal(0, Run("ip", args));

    /// <summary>Opens a TCP connection and closes it at once, from the test host or from this machine.</summary>
    public bool Connect(IPEndPoint server, bool fromTestHost)
    {
        if (fromTestHost)
            return Run("ip", $"netns exec {ns} timeout 5 bash -c \"exec 3<>/dev/tcp/{server.Address}/{server.Port}\"") == 0;
        using (TcpClient c = new TcpClient())
        {
            try { c.Connect(server); return true; }
            catch (SocketException) { return false; }
        }
    }

    public IPEndPoint FreeEndPoint()
    {
        TcpListener l = new TcpListener(HostIp, 0);
        l.Start();
        IPEndPoint ep = (IPEndPoint)l.LocalEndpoint;
        l.Stop();
        return ep;
    }

    public void Dispose()
    {
        Run("ip", $"netns del {ns}");
        try { Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\APP", false); } catch { }
        try { Directory.Delete(registry, true); } catch { }
        if (Directory.Exists(KeyPairs))
            foreach (string f in Directory.GetFiles(KeyPairs).Except(keyPairsBefore)) File.Delete(f);
    }
}

/// <summary>
/// A one-shot web service on 127.0.0.1: takes one request, answers it with the given status line
/// and body, and keeps the request text.
/// </summary>
sealed class LocalListener : IDisposable
{
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    public readonly Task<string> Request;
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public LocalListener(string status, string body)
    {
        listener.Start();
        Request = Task.Run(() =>
        {
            // Polled rather than a blocking accept, which Mono does not end cleanly on Stop.
            Stopwatch sw = Stopwatch.StartNew();
            while (!listener.Pending())
            {
                if (sw.ElapsedMilliseconds > 15000) return null;
                Thread.Sleep(20);
            }
            using (TcpClient c = listener.AcceptTcpClient())
            {
                NetworkStream s = c.GetStream();
                s.ReadTimeout = 10000;
                byte[] buf = new byte[8192];
                int n = 0, len = -1, head = -1;
                while (head < 0 || n < head + len)
                {
                    int r = s.Read(buf, n, buf.Length - n);
                    if (r == 0) break;
                    n += r;
                    string text = Encoding.ASCII.GetString(buf, 0, n);
                    head = text.IndexOf("\r\n\r\n");
                    if (head >= 0)
                    {
                        head += 4;
                        string cl = text.Split('\n').FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
                        len = cl == null ? 0 : int.Parse(cl.Substring(15).Trim());
                    }
                }
                byte[] answer = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
                s.Write(answer, 0, answer.Length);
                return Encoding.ASCII.GetString(buf, 0, n);
            }
        });
    }

    public void Dispose() => listener.Stop();
}

/// <summary>
/// The SFTP server and the download request, as Initialize and the Falt command run them, then the
/// rules: the bind plan, the allowed-client check, the host key, and the request's token and errors.
/// </summary>
public class SftpAndDownload : IClassFixture<TestHost>, IDisposable
{
    private const string KeyPath = @"SOFTWARE\APP\RaldeRia\SFTP";
    private readonly TestHost host;
    private readonly Env env = new Env();
    private MainService service;

    public SftpAndDownload(TestHost host)
    {
        this.host = host;
        SftpLog.Clear();
    }

    public void Dispose()
    {
        service?.Shutdown();
        env.Dispose();
    }

    public static bool WaitFor(Func<bool> done)
    {
        Stopwatch sw = Stopwatch.StartNew();
        while (!done())
        {
            if (sw.ElapsedMilliseconds > 10000) return false;
            Application.DoEvents();
            Thread.Sleep(50);
        }
        return true;
    }

    /// <summary>Recorder.inf lines that turn the server on, bound to the test host on a free port.</summary>
    private string SftpInf(IPEndPoint ep, string more = "") =>
        env.Inf($"SftpIp={ep.Address}\nSftpPort={ep.Port}\nSftpUsername=tester\nSftpPassword=pw1\n{more}").Replace("EnCW-WS=0", "EnCW-WS=1");

    private MainService Service(string inf) => service = env.Service(inf);

    private string Trace() => File.ReadAllText(Path.Combine(env.Setup, "HTrace01.wri"));

    private static string StoredKey() => Registry.LocalMachine.OpenSubKey(KeyPath)?.GetValue("HostPrivateKey") as string;

    [Fact]
    public void SftpServer_StartsFromRecorderInf_AcceptsAllowedClient_RefusesOther_StopsOnReinitializeAndClose()
    {
        IPEndPoint ep = host.FreeEndPoint();
        MainForm f = env.Start(SftpInf(ep, $"SftpAllowedIp={host.ClientIp}\n"));

        Assert.Contains($"SFTP listener bound to {ep}.", SftpLog.Text);
        Assert.Contains($"SFTP server started on {ep}.", SftpLog.Text);
        string key = StoredKey();
        Assert.False(string.IsNullOrEmpty(key));

        Assert.True(host.Connect(ep, fromTestHost: true));
        Assert.True(host.Connect(ep, fromTestHost: false));
        Assert.True(WaitFor(() => SftpLog.Text.Contains($"Rejected SFTP client {host.HostIp}:")));
        Assert.True(WaitFor(() => SftpLog.Text.Contains($"Client connecting from {host.ClientIp}:")));

        Env.Click(f, "sftpLogToolStripMenuItem_Click");
        Form window = (Form)typeof(MainForm).GetField("SftpLogForm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        string shown = ((TextBox)window.Controls[0]).Text;
        Assert.Contains($"Client connecting from {host.ClientIp}:", shown);
        Assert.Contains($"Rejected SFTP client {host.HostIp}:", shown);
        window.Close();

        SftpLog.Clear();
        Env.Click(f, "reinitializeToolStripMenuItem_Click");
        Assert.Contains("SFTP server stopped.", SftpLog.Text);
        Assert.Contains($"SFTP server started on {ep}.", SftpLog.Text);
        Assert.Equal(key, StoredKey());
        // The restarted listener still serves once the first run's leftovers are finalized.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.True(host.Connect(ep, fromTestHost: true));
        Assert.True(WaitFor(() => SftpLog.Text.Contains($"Client connecting from {host.ClientIp}:")));

        f.Close();
        Assert.Contains("SFTP server stopped.", SftpLog.Text);
        Assert.False(host.Connect(ep, fromTestHost: true));
    }

    [Fact]
    public void FaltCommand_PostsTheDownloadRequestToTheWebService_AndLogsTheAnswer()
    {
        using (LocalListener web = new LocalListener("200 OK", "queued"))
        {
            MainForm f = env.Start(SftpInf(host.FreeEndPoint(), $"CwWsApiPtc=http\nCwWsApiAddr=127.0.0.1\nCwWsApiPort={web.Port}\n"));
            File.WriteAllText(Path.Combine(Env.BaseDir, "Falt.hcmd"), "");
            Env.Set(f, "Beat", 10);
            Env.Click(f, "timer_Main_Tick");

            Assert.True(web.Request.Wait(10000));
            string request = web.Request.Result;
            Assert.StartsWith("POST /api/v1/devices/download HTTP/1.1", request);
            Assert.Contains("Content-Type: application/json", request);
            Assert.Contains("Authorization: Bearer ", request);
            Assert.EndsWith("\r\n\r\n{\"serialNo\":\"1\"}", request);
            Assert.True(WaitFor(() => Env.Log(f).Contains("ClearView-WS API (Retrive Data): queued")));
        }
    }

    [Fact]
    public void BindPlan_TakesSftpIpOrEveryUsableAdapter_NeverAChassisSubnetOrLoopback()
    {
        IPAddress hostIp = host.HostIp;
        SftpLog.Clear();

        AppSftpBindingPlan plan = AppSftpNetworkBinding.GetBindingPlan(new[] { "127.0.0.1" }, new[] { hostIp.ToString() });
        Assert.Equal(new[] { hostIp }, plan.AllowedAddresses);
        Assert.Empty(plan.ChassisNetworkAddresses);

        plan = AppSftpNetworkBinding.GetBindingPlan(new[] { "127.0.0.1" }, null);
        Assert.Contains(hostIp, plan.AllowedAddresses);
        Assert.DoesNotContain(plan.AllowedAddresses, IPAddress.IsLoopback);

        // A chassis on the test host's subnet takes that adapter out, even when SftpIp names it.
        plan = AppSftpNetworkBinding.GetBindingPlan(new[] { host.Net + "9" }, new[] { hostIp.ToString(), "127.0.0.1" });
        Assert.Empty(plan.AllowedAddresses);
        Assert.Equal(new[] { hostIp }, plan.ChassisNetworkAddresses);
        Assert.Contains($"SFTP skipped local address {hostIp}: chassis IP {host.Net}9 is on the same subnet.", SftpLog.Text);
        Assert.Contains($"SFTP listener address {hostIp} is configured but not available on a usable local adapter.", SftpLog.Text);
        Assert.Contains("SFTP listener address 127.0.0.1 is configured but not available on a usable local adapter.", SftpLog.Text);
    }

    [Fact]
    public void BindPlan_WithNothingToBind_TheServerDoesNotStart()
    {
        string par = Path.Combine(env.Setup, "R01.par");
        File.WriteAllText(par, File.ReadAllText(par).Replace(",127.0.0.1,", "," + host.Net + "9,"));
        IPEndPoint ep = host.FreeEndPoint();
        Service(SftpInf(ep));

        Assert.Contains("Error: SFTP server could not start: SFTP server could not bind to any allowed local network address.", SftpLog.Text);
        Assert.False(host.Connect(ep, fromTestHost: true));
    }

    [Fact]
    public void Mounts_AFolderFromRecorderInfThatIsMissing_StopsTheStart()
    {
        IPEndPoint ep = host.FreeEndPoint();
        string gone = Path.Combine(env.Root, "gone");
        Service(SftpInf(ep).Replace($"BINDir={env.Root}", $"BINDir={gone}"));

        Assert.Contains("Error: SFTP server could not start: SFTP local path does not exist: " + gone, SftpLog.Text);
        Assert.False(host.Connect(ep, fromTestHost: true));
    }

    [Fact]
    public void AllowedClients_AnEmptyListAcceptsEveryone_InvalidEntriesAreIgnored()
    {
        IPEndPoint ep = host.FreeEndPoint();
        Service(SftpInf(ep, "SftpAllowedIp=10.0.0.300\n"));

        Assert.Contains("Ignored invalid SFTP allowed client IP address '10.0.0.300'.", Trace());
        Assert.True(host.Connect(ep, fromTestHost: false));
        Assert.True(WaitFor(() => SftpLog.Text.Contains($"Client connecting from {host.HostIp}:")));
        Assert.DoesNotContain("Rejected", SftpLog.Text);
    }

    [Fact]
    public void HostKey_AnUnreadableStoredKeyIsReplaced()
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            key.SetValue("HostPrivateKey", "not a key");
        Service(SftpInf(host.FreeEndPoint()));

        Assert.Contains("SFTP host private key could not be read. A new host key will be generated.", Trace());
        Assert.NotEqual("not a key", StoredKey());
        Assert.Contains("SFTP server started on", SftpLog.Text);
    }

    [Fact]
    public void DownloadRequest_CarriesThePbkdf2TokenOfPasswordUserAndUnpaddedRecId()
    {
        using (LocalListener web = new LocalListener("200 OK", "ok"))
        {
            Service(SftpInf(host.FreeEndPoint(), $"CwWsApiPtc=HTTP\nCwWsApiAddr=127.0.0.1\nCwWsApiPort={web.Port}\n")).TriggerClearViewWsDownload();
            Assert.True(web.Request.Wait(10000));
            // PBKDF2-HMAC-SHA256("pw1" + "tester", "<company-secret>" + "1", 100000, 32), worked out
            // outside .NET (Python hashlib); the salt with "01" would give 84d88059...
            Assert.Contains("Authorization: Bearer e41cb25aa0971e87142f46b73ccab7fdc3af4ec67f3d4b00e4a06505c8822528\r\n", web.Request.Result);
        }
    }

    [Fact]
    public void DownloadRequest_AnErrorAnswerOrNoListenerIsLogged()
    {
        using (LocalListener web = new LocalListener("503 Service Unavailable", "busy"))
        {
            Service(SftpInf(host.FreeEndPoint(), $"CwWsApiPtc=http\nCwWsApiAddr=127.0.0.1\nCwWsApiPort={web.Port}\n")).TriggerClearViewWsDownload();
            Assert.True(WaitFor(() => Trace().Contains("ClearView-WS API (Retrive Data) failed. HTTP 503 ServiceUnavailable: busy")));

            web.Dispose();
            service.TriggerClearViewWsDownload();
            Assert.True(WaitFor(() => Trace().Contains("ClearView-WS API (Retrive Data) failed: ")));
        }
    }

    [Theory]
    [InlineData("CwWsApiAddr=127.0.0.1\n", "ClearView-WS API disabled.")]
    [InlineData("CwWsApiPtc=http\n", "ClearView-WS API disabled: Invalid ClearView-WS address (0.0.0.0).")]
    public void DownloadRequest_WithoutProtocolOrAddress_NothingIsSent_AndTheLogSaysWhy(string settings, string why)
    {
        using (LocalListener web = new LocalListener("200 OK", "ok"))
        {
            Service(SftpInf(host.FreeEndPoint(), $"{settings}CwWsApiPort={web.Port}\n")).TriggerClearViewWsDownload();
            Assert.Contains(why, Trace());
            Assert.False(web.Request.Wait(1500));
        }
    }
}
