// The cloud client's jobs (CYREVOCloudServer) and the queue items it gives, against the CloudServer stand-in on a free loopback port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOVideoModel;
using CloudServer;
using CookComputing.XmlRpc;
using Xunit;

public class CloudServerTests : IDisposable
{
    private readonly CloudServerService _server;
    private readonly string _url = string.Format("http://127.0.0.1:{0}/xmlrpc/", DeviceServiceTests.FreePort());
    private readonly CYREVOCloudServer _cloud = new CYREVOCloudServer();
    private readonly CYREVOAuth _alice = new CYREVOAuth("alice", "tok-alice", "device-1");

    public CloudServerTests()
    {
        // The tokens, titles, locations and lengths the tests expect come from this CloudData.xml;
        // each test gets a fresh server on a new port.
        _server = new CloudServerService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudData.xml"));
        _server.Start(_url);
    }

    public void Dispose()
    {
        _server.Stop();
    }

    /// <summary>
    /// Queues uuid, takes it as the next video and removes it again, so the queue must be empty
    /// beforehand and is empty after.
    /// </summary>
    private IVideoQueueItem Next(string uuid)
    {
        _cloud.AddVideosToQueueNoSubscriptionSupport(_alice, new[] { uuid }, _url);
        IVideoQueueItem item = (IVideoQueueItem)_cloud.GetNextVideo(_alice, new List<string>(), _url);
        _cloud.RemoveVideoFromQueue(_alice, uuid, _url, true, "");
        return item;
    }

    private static List<object> ReadResponse(string text)
    {
        string methodName;
        return XmlRpcSerializer.ReadMessage(new MemoryStream(Encoding.UTF8.GetBytes(text)), out methodName)
            .Select(value => XmlRpcSerializer.ReadValue(value, typeof(object))).ToList();
    }

    /// <summary>
    /// Decodes metadata structs read back from XML-RPC text the way a record.next answer is decoded.
    /// </summary>
    private static IVideoQueueItem Decode(params object[] structs)
    {
        // Wrapped as a record.next answer: a leading 1, then the metadata structs.
        return (IVideoQueueItem)CYREVODeserializeCloudResponse.DeserializeRecordNextResponse(new object[] { 1, structs });
    }

    [Fact]
    public void TokenFetchGivesTheAccountsToken()
    {
        Assert.Equal("tok-1001", _cloud.TokenFetch("5678", _url));
    }

    [Fact]
    public void QueuedVideosAndSubscriptionsComeBackWithTheQueue()
    {
        _cloud.AddVideosToQueueNoSubscriptionSupport(_alice, new[] { "M00001", "E00001" }, _url);
        _cloud.AddSubscriptionsToQueue(_alice, new[] { new Subscription { number = 7, last = "E00001", showUUID = "S00293" } }, _url);
        // A call to another server just before does not redirect the queue request.
        Assert.ThrowsAny<Exception>(() => _cloud.TokenFetch("5678", string.Format("http://127.0.0.1:{0}/xmlrpc/", DeviceServiceTests.FreePort())));

        UserQueueItems queue = _cloud.GetUserVideoQueue(_alice, _url);

        Assert.Equal(new[] { "M00001", "E00001" }, queue.UUID);
        Assert.Equal(new[] { "4 /S00293", "7 E00001/S00293" }, queue.subscriptions.Select(s => s.number + " " + s.last + "/" + s.showUUID));
        Assert.Empty(queue.element3);
    }

    [Fact]
    public void NextVideoFollowsTheQueueAsVideosAreRemoved()
    {
        _cloud.AddVideosToQueueNoSubscriptionSupport(_alice, new[] { "M00001", "E00002" }, _url);

        MovieQueueItem movie = Assert.IsType<MovieQueueItem>(_cloud.GetNextVideo(_alice, new List<string>(), _url));
        Assert.Equal("The Long Road", movie.GetTitle());
        _cloud.RemoveVideoFromQueue(_alice, "M00001", _url, true, "recorded");

        ShowEpisodeQueueItem episode = Assert.IsType<ShowEpisodeQueueItem>(_cloud.GetNextVideo(_alice, new List<string>(), _url));
        Assert.Equal("S00293", episode.GetShowUUID());
        Assert.Equal("E00002", episode.GetOutputFileName());
        // A video reported as failed is removed all the same, so nothing is left next.
        _cloud.RemoveVideoFromQueue(_alice, "E00002", _url, false, "failed");

        Assert.Null(_cloud.GetNextVideo(_alice, new List<string>(), _url));
    }

    [Fact]
    public void IncompleteRecordingIsReportedAsUsageAndStaysQueued()
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            _cloud.AddVideosToQueueNoSubscriptionSupport(_alice, new[] { "E00001" }, _url);
            _cloud.UpdateRecordingIncomplete(_alice, "E00001", _url, "capture stopped");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("pcusage alice: uuid=E00001 type=E msg=capture stopped", printed.ToString());
        // An incomplete recording is only reported; E00001 is still the next video.
        Assert.IsType<ShowEpisodeQueueItem>(_cloud.GetNextVideo(_alice, new List<string>(), _url));
    }

    [Fact]
    public void GetVersionGivesTheServersVersionStrings()
    {
        Assert.Equal("1.2.0.0", _cloud.GetVersion(_alice, _url)[0]);
    }

    [Fact]
    public void WrongTokenOrAccessCodeGivesAFault()
    {
        CYREVOAuth wrong = new CYREVOAuth("alice", "tok-1001", "device-1");
        Assert.Equal(4, Assert.Throws<XmlRpcFaultException>(() => _cloud.GetVersion(wrong, _url)).FaultCode);
        Assert.Equal(4, Assert.Throws<XmlRpcFaultException>(() => _cloud.GetNextVideo(wrong, new List<string>(), _url)).FaultCode);
        // Fault 4 when the token is not alice's (tok-1001 belongs to access code 5678), fault 3
        // for an unknown access code.
        Assert.Equal(3, Assert.Throws<XmlRpcFaultException>(() => _cloud.TokenFetch("0000", _url)).FaultCode);
    }

    [Fact]
    public void UrlsCycleThroughTheLocations()
    {
        IVideoQueueItem movie = Next("M00001");
        // Indexes wrap: M00001 has two locations, so index 2 gives the first again.
        Assert.Equal(new[] { "http://127.0.0.1/watch/m1", "http://127.0.0.1/mirror/m1", "http://127.0.0.1/watch/m1" },
            new[] { movie.GetUrl(0), movie.GetUrl(1), movie.GetUrl(2) });
        Assert.Equal("http://127.0.0.1/watch/e1", Next("E00001").GetUrl(3));
    }

    [Fact]
    public void EstimatedLengthIsHalfAgainOrThreeHoursWhenUnknown()
    {
        // Known length times 3/2: 90 min gives 8100 s, 44 min gives 3960 s; M00002 has no length
        // and gives 10800 s.
        Assert.Equal(90 * 60 * 3 / 2, Next("M00001").GetEstimatedLengthInSeconds());
        Assert.Equal(44 * 60 * 3 / 2, Next("E00001").GetEstimatedLengthInSeconds());
        Assert.Equal(3 * 60 * 60, Next("M00002").GetEstimatedLengthInSeconds());
    }

    [Fact]
    public void DisplayTitlesJoinShowEpisodeAndSeason()
    {
        IVideoQueueItem episode = Next("E00002");
        // Form is "show : title. Season s, Episode e"; a movie gives only its title.
        Assert.Equal("Night Desk : Deadline. Season 1, Episode 2", episode.GetDisplayTitle());
        Assert.Equal("Deadline. Season 1, Episode 2", episode.GetTitleSeasonEpisode());
        Assert.Equal("The Long Road", Next("M00001").GetDisplayTitle());
    }

    [Fact]
    public void MetaDataHoldsTypeShowInfoVersionAndParentControl()
    {
        MovieQueueItem movie = (MovieQueueItem)Next("M00001");
        // Elements are type, show struct ("" for a movie), video struct, 0 and "".
        Assert.Equal(new object[] { "movie", "", movie.movieInfo, 0, "" }, (object[])movie.CreateMetaData());
        ShowEpisodeQueueItem episode = (ShowEpisodeQueueItem)Next("E00001");
        Assert.Equal(new object[] { "episode", episode.showInfo, episode.episodeInfo, 0, "" }, (object[])episode.CreateMetaData());
    }

    [Fact]
    public void SerializeForIPhoneReadsBackToTheSameValues()
    {
        foreach (string uuid in new[] { "M00001", "E00002" })
        {
            IVideoQueueItem item = Next(uuid);
            object[] read = (object[])ReadResponse(item.SerializeForIPhone()).Single();

            Assert.Equal(new object[] { 0, "" }, read.Skip(3));
            // A movie decodes from its video struct alone, an episode from its show and episode
            // structs.
            IVideoQueueItem back = uuid.StartsWith("M") ? Decode(read[2]) : Decode(read[1], read[2]);
            Assert.Equal(item.SerializeForIPhone(), back.SerializeForIPhone());
        }

        // Stored in a video file as ISO-8859-1 bytes, both forms read back with their accents.
        MovieQueueItem accented = (MovieQueueItem)Next("M00001");
        accented.movieInfo.name = "Caf\u00e9 Ol\u00e9";
        foreach (string text in new[] { accented.SerializeForIPhone(), CYREVODeserializeCloudResponse.SerializeItems(accented.CreateMetaData()) })
        {
            var document = new XmlDocument();
            // XmlDocument decodes by the encoding the declaration names, so the accents read back
            // only if that declaration matches these ISO-8859-1 bytes.
            document.Load(new MemoryStream(Encoding.GetEncoding(28591).GetBytes(text)));
            Assert.Contains("Caf\u00e9 Ol\u00e9", document.InnerText);
        }
    }

    [Fact]
    public void SerializeItemsWritesTheMetaDataAsAMethodResponse()
    {
        foreach (string uuid in new[] { "M00001", "E00002" })
        {
            IVideoQueueItem item = Next(uuid);
            string text = CYREVODeserializeCloudResponse.SerializeItems(item.CreateMetaData());
            object[] read = (object[])ReadResponse(text).Single();

            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><methodResponse>", text);
            // Compares the type and the two trailing values, skipping the show and video structs
            // checked below.
            Assert.Equal(new object[] { uuid.StartsWith("M") ? "movie" : "episode", 0, "" }, read.Take(1).Concat(read.Skip(3)));
            IVideoQueueItem back = uuid.StartsWith("M") ? Decode(read[2]) : Decode(read[1], read[2]);
            Assert.Equal(item.SerializeForIPhone(), back.SerializeForIPhone());
        }
    }
}
