// The transfer service's jobs through DeviceService.OnStart, each service in an AppDomain of its own with its own .config, against the CloudServer stand-in on free loopback ports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Bonjour;
using BRILERO.CYREVOFileIO;
using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOSockets;
using CloudServer;
using CookComputing.XmlRpc;
using CYREVODeviceService;
using Xunit;

/// <summary>
/// One fixture, and so one running service and one set of files, is shared by every test of this
/// class.
/// </summary>
public class DeviceServiceTests : IClassFixture<DeviceServiceTests.Fixture>
{
    /// <summary>
    /// The service as mono-service runs it, with calls the test needs made inside its AppDomain.
    /// </summary>
    public class Host : DeviceService
    {
        public void Start()
        {
            OnStart(null);
        }

        public void End()
        {
            OnStop();
        }

        /// <summary>
        /// Runs inside the service's AppDomain, where DNSSDService's registrations are kept; only
        /// the strings cross back.
        /// </summary>
        public string[] Published()
        {
            lock (DNSSDService.Registrations)
            {
                return DNSSDService.Registrations.Select(r => r.Name + ":" + r.Port).ToArray();
            }
        }

        public void TestRestart()
        {
            TcpFileSend.GetInstance().TestRestart();
        }
    }

    /// <summary>
    /// A service started on free ports with root as its CYREVORootDirectory.
    /// </summary>
    public class Running : IDisposable
    {
        public readonly int XmlRpcPort;
        public readonly int TcpPort = FreePort();
        public readonly Host Service;
        private readonly AppDomain _domain;

        public Running(string root, int xmlRpcPort = 0)
        {
            XmlRpcPort = xmlRpcPort == 0 ? FreePort() : xmlRpcPort;
            // One config per XmlRpc port, named after it, because each AppDomain reads root and
            // ports from its own configuration file.
            string config = Path.Combine(root, "service" + XmlRpcPort + ".config");
            File.WriteAllText(config, string.Format("<configuration><appSettings><add key=\"CYREVORootDirectory\" value=\"{0}\" />" +
                "<add key=\"TCPPort\" value=\"{1}\" /><add key=\"XmlRpcServerPort\" value=\"{2}\" /></appSettings></configuration>", root, TcpPort, XmlRpcPort));
            _domain = AppDomain.CreateDomain("service" + XmlRpcPort, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Host is created inside the new domain and Service is a proxy to it, so Start, End
            // and the other calls run there.
            Service = (Host)_domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
            try
            {
                Service.Start();
            }
            catch
            {
                // Unloads the domain when OnStart throws, as when the XmlRpc port is taken, so no
                // half-started service stays loaded.
                AppDomain.Unload(_domain);
                throw;
            }
        }

        public void Dispose()
        {
            // OnStop runs before the unload so the service releases its ports itself.
            Service.End();
            AppDomain.Unload(_domain);
        }
    }

    /// <summary>
    /// User 1001's folder with a dated file, a new one and one without metadata; the cloud knows
    /// 1001 by token "tok"; the service runs for the whole class.
    /// </summary>
    public class Fixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "cyrevo-service-" + Guid.NewGuid().ToString("N"));
        public readonly CloudServerService Cloud;
        public readonly Running Running;

        public Fixture()
        {
            Directory.CreateDirectory(Path.Combine(Root, "Videos", "misc"));
            Video("old.mp4", new DateTime(2010, 1, 1, 10, 0, 0), "<old/>");
            Video("new.mp4", DateTime.Now, "<new/>");
            // No metadata is appended to this file, so the video list leaves it out.
            File.WriteAllBytes(Path.Combine(Root, "Videos", "1001", "plain.mp4"), Enumerable.Repeat((byte)1, 100).ToArray());
            string data = Path.Combine(Root, "CloudData.xml");
            File.WriteAllText(data, "<CloudData><Accounts><Account User=\"1001\" Code=\"1\" Token=\"tok\" /></Accounts></CloudData>");
            int cloudPort = FreePort();
            Cloud = new CloudServerService(data);
            Cloud.Start(string.Format("http://127.0.0.1:{0}/xmlrpc/", cloudPort));
            File.WriteAllText(Path.Combine(Root, "Preferences.xml"), string.Format("<Preferences><BrileroUrl>http://127.0.0.1:{0}</BrileroUrl></Preferences>", cloudPort));
            Running = new Running(Root);
            // Added after the first publication: the next minute's publication brings it.
            Directory.CreateDirectory(Path.Combine(Root, "Videos", "1002"));
        }

        public string Video(string name, DateTime made, string metadata)
        {
            string path = Path.Combine(Root, "Videos", "1001", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray());
            FileIO.AppendMetadatToFile(new FileInfo(path), metadata);
            // Set after the metadata is appended, because appending would move the write time
            // again.
            File.SetLastWriteTime(path, made);
            return path;
        }

        public void Dispose()
        {
            Running.Dispose();
            Cloud.Stop();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// 10000 data bytes, the 6 characters of "&lt;new/&gt;" or "&lt;old/&gt;", and 12 more that
    /// come with the appended metadata; metadata of another length changes it.
    /// </summary>
    private const long VideoLength = 10000 + 6 + 12;
    private readonly Fixture _fixture;
    private readonly ITVAInterface2 _device = XmlRpcProxyGen.Create<ITVAInterface2>();
    private readonly CYREVOAuth _auth = new CYREVOAuth("1001", "tok", "device-1");

    public DeviceServiceTests(Fixture fixture)
    {
        _fixture = fixture;
        _device.Url = string.Format("http://127.0.0.1:{0}/xmlrpc/", fixture.Running.XmlRpcPort);
    }

    /// <summary>
    /// A loopback port that was free a moment ago.
    /// </summary>
    internal static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // Port 0 lets the system pick; the listener is stopped again so the caller can bind the
        // port, though another socket may take it first.
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Runs action and waits a moment for the cloud stand-in to print expected.
    /// </summary>
    private static void AssertPrinted(string expected, Action action)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            action();
            // Usage reports arrive asynchronously: up to 50 × 100 ms, 5 s, for the line to appear.
            for (int wait = 0; wait < 50 && !printed.ToString().Contains(expected); wait++)
            {
                Thread.Sleep(100);
            }
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains(expected, printed.ToString());
    }

    /// <summary>
    /// Downloads serverName into localPath as a device does; retries while the port does not
    /// accept connections yet.
    /// </summary>
    private long Download(CYREVOAuth auth, string serverName, string localPath)
    {
        for (int attempt = 0; ; attempt++)
        {
            // A fresh ReceiveFile each attempt, closed in finally, so a refused attempt leaves no
            // file open.
            ReceiveFile file = new ReceiveFile(localPath, serverName, VideoLength);
            file.OpenReceiveFile();
            try
            {
                // Gives the bytes received, which for a resumed copy is only the remainder.
                return new TcpFileReceive(auth, file, "127.0.0.1", _fixture.Running.TcpPort).ReceiveFile(count => false);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused && attempt < 50)
            {
                // Only refusals are retried, up to 50 times 100 ms while the listener starts; any
                // other failure propagates.
                Thread.Sleep(100);
            }
            finally
            {
                file.CloseReceiveFile();
            }
        }
    }

    private int Fault(Action call)
    {
        return Assert.Throws<XmlRpcFaultException>(call).FaultCode;
    }

    [Fact]
    public void VideoListGivesTheVideosMadeAfterTheDateWithTheirMetadata()
    {
        Assert.Equal(new[] { "new.mp4:<new/>", "old.mp4:<old/>" }, _device.pcVideoList_v1(_auth, "").Select(f => f.FileName + ":" + f.FileMetadata).OrderBy(s => s));
        // Strictly after: old.mp4 was last written exactly at this time and is left out.
        CYREVOFileInfo[] recent = _device.pcVideoList_v1(_auth, "2010-01-01 10:00:00");
        Assert.Equal("new.mp4", Assert.Single(recent).FileName);
        Assert.Equal(VideoLength, recent[0].FileLengthInBytes);
    }

    [Fact]
    public void VideoListRefusesABadDateAndABadToken()
    {
        // Fault 6 for a date the service cannot read, fault 4 for a wrong token.
        Assert.Equal(6, Fault(() => _device.pcVideoList_v1(_auth, "1 Jan 2010")));
        Assert.Equal(4, Fault(() => _device.pcVideoList_v1(new CYREVOAuth("1001", "wrong", "device-1"), "")));
    }

    [Fact]
    public void VideoDeleteAnswersOkAndReportsUsage()
    {
        string path = _fixture.Video("gone.mp4", DateTime.Now, "<gone/>");
        // The usage uuid is the file name without .mp4.
        AssertPrinted("pcusage 1001: uuid=gone type=D", () => Assert.Equal("OK", _device.pcVideoDelete_v1(_auth, "gone.mp4")));
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void VideoDeleteRefusesAMissingFileAndANameLeavingTheFolder()
    {
        string outside = Path.Combine(_fixture.Root, "Videos", "outside.mp4");
        File.WriteAllText(outside, "x");
        Assert.Equal(5, Fault(() => _device.pcVideoDelete_v1(_auth, "missing.mp4")));
        // The same fault 5 for a name that climbs out of the user folder; the file there is left
        // alone.
        Assert.Equal(5, Fault(() => _device.pcVideoDelete_v1(_auth, "..\\outside.mp4")));
        Assert.True(File.Exists(outside));
    }

    [Fact]
    public void VideoVersionIsTheProtocolVersion()
    {
        Assert.Equal("0.1.0.1", _device.pcVideoVersion_v1());
    }

    [Fact]
    public void DownloadSendsTheFileReportsUsageAndResumesAPartialCopy()
    {
        string local = Path.Combine(_fixture.Root, "copy.mp4");
        string server = Path.Combine(_fixture.Root, "Videos", "1001", "new.mp4");
        AssertPrinted("pcusage 1001: uuid=new type=X", () => Assert.Equal(VideoLength, Download(_auth, "new.mp4", local)));
        Assert.Equal(File.ReadAllBytes(server), File.ReadAllBytes(local));
        using (FileStream partial = File.OpenWrite(local))
        {
            // Cut to 4000 bytes, so the next download resumes and sends VideoLength - 4000, 6018
            // bytes.
            partial.SetLength(4000);
        }
        Assert.Equal(VideoLength - 4000, Download(_auth, "new.mp4", local));
        Assert.Equal(File.ReadAllBytes(server), File.ReadAllBytes(local));
    }

    [Fact]
    public void DownloadRefusesAMissingFileABadTokenAndANameLeavingTheFolder()
    {
        string local = Path.Combine(_fixture.Root, "refused.mp4");
        // A first download waits until the transfer port listens.
        Download(_auth, "old.mp4", local);
        using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        {
            socket.Connect(IPAddress.Loopback, _fixture.Running.TcpPort);
            CYREVOSocket device = new CYREVOSocket(socket);
            device.SendMessageList(new List<string> { "1001", "tok", "d" });
            Assert.Equal(new[] { "OK" }, device.ReceiveMessageList());
            device.SendMessageList(new List<string> { "missing.mp4", "0" });
            Assert.Equal(new[] { "FAIL", "FileDoesNotExist" }, device.ReceiveMessageList());
            device.Close();
            // Close disposes the underlying socket as well.
            Assert.Throws<ObjectDisposedException>(() => socket.Available);
        }
        Assert.Contains("AUTH_FAIL", Assert.Throws<Exception>(() => Download(new CYREVOAuth("1001", "wrong", "d"), "new.mp4", local)).Message);
        // The server drops the connection (and restarts its listener) on a name outside the user's folder.
        Assert.ThrowsAny<Exception>(() => Download(_auth, "..\\..\\Preferences.xml", local));
        // The first download filled local; after the refused ones it is empty.
        Assert.Equal(0, new FileInfo(local).Length);
    }

    [Fact]
    public void TransferServerListensAgainAfterTestRestart()
    {
        string local = Path.Combine(_fixture.Root, "restart.mp4");
        Download(_auth, "old.mp4", local);
        _fixture.Running.Service.TestRestart();
        // Deleted so the second download sends the whole file rather than resuming.
        File.Delete(local);
        Assert.Equal(VideoLength, Download(_auth, "old.mp4", local));
    }

    [Fact]
    public void EachUserFolderIsPublishedTwiceOnceAndALaterOneAtTheNextMinute()
    {
        Func<string, string[]> publishedFor = user => _fixture.Running.Service.Published().Where(p => p.Contains("-" + user + ":")).OrderBy(p => p).ToArray();
        Assert.Equal(new[] { string.Format("{0}-XmlRpc-1001:{1}", Environment.MachineName, _fixture.Running.XmlRpcPort), string.Format("{0}-Xfer-1001:{1}", Environment.MachineName, _fixture.Running.TcpPort) }.OrderBy(p => p), publishedFor("1001"));
        Assert.Empty(publishedFor("misc"));
        // Publication repeats each minute, so this waits up to 70 s for 1002 to appear.
        for (int wait = 0; wait < 70 && publishedFor("1002").Length == 0; wait++)
        {
            Thread.Sleep(1000);
        }
        Assert.Equal(2, publishedFor("1002").Length);
        // Republishing does not add a second pair for 1001.
        Assert.Equal(2, publishedFor("1001").Length);
    }

    [Fact]
    public void StartFailsWhenItsXmlRpcPortIsTaken()
    {
        // Same XmlRpc port as the fixture's service; the constructor unloads its own domain on the
        // failure.
        Assert.ThrowsAny<Exception>(() => new Running(_fixture.Root, _fixture.Running.XmlRpcPort));
    }

    [Fact]
    public void StopFreesBothPorts()
    {
        using (Running second = new Running(_fixture.Root))
        {
            second.Service.End();
            foreach (int port in new[] { second.XmlRpcPort, second.TcpPort })
            {
                // IPAddress.Any, so a listener left on the port at any address makes Start throw.
                TcpListener probe = new TcpListener(IPAddress.Any, port);
                probe.Start();
                probe.Stop();
            }
        }
    }
}
