// Issue 4: the rules of the CookComputing.XmlRpc stand-in that the cloud and device calls rest on.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using BRILERO.CYREVOServerInterface;
using CookComputing.XmlRpc;
using Xunit;

public class XmlRpcTests
{
    /// <summary>
    /// The device side of ITVAInterface1, answering from values made here.
    /// </summary>
    private class DeviceService : XmlRpcListenerService, ITVAInterface1
    {
        public CYREVOFileInfo[] pcVideoList_v1(CYREVOAuth auth, string startDate)
        {
            return new[] { new CYREVOFileInfo(auth.user + ".mp4", null, 5000000000L, new DateTime(2007, 9, 8, 14, 39, 21)) };
        }

        public string pcVideoDelete_v1(CYREVOAuth auth, string fileName)
        {
            throw new XmlRpcFaultException(5, "No such file " + fileName);
        }

        public string pcVideoVersion_v1()
        {
            throw new InvalidOperationException("broken");
        }
    }

    private static object Read(string value, Type type)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(value);
        return XmlRpcSerializer.ReadValue(doc.DocumentElement, type);
    }

    private static string Write(XmlRpcSerializer serializer, object o)
    {
        StringWriter text = new StringWriter();
        XmlTextWriter xtw = new XmlTextWriter(text);
        serializer.Serialize(xtw, o, MappingAction.Ignore);
        xtw.Flush();
        return text.ToString();
    }

    [Fact]
    public void IntoObjectStructsAreXmlRpcStructsAndArraysObjectArraysUnlessAllStrings()
    {
        object[] read = (object[])Read("<value><array><data>"
            + "<value><array><data><value>M1</value><value><string>E2</string></value></data></array></value>"
            + "<value><array><data><value><i4>1</i4></value><value>x</value></data></array></value>"
            + "<value><struct><member><name>n</name><value><int>7</int></value></member><member><name>b</name><value><boolean>1</boolean></value></member></struct></value>"
            + "</data></array></value>", typeof(object[]));

        Assert.Equal(new[] { "M1", "E2" }, Assert.IsType<string[]>(read[0]));
        Assert.Equal(new object[] { 1, "x" }, Assert.IsType<object[]>(read[1]));
        XmlRpcStruct members = Assert.IsType<XmlRpcStruct>(read[2]);
        Assert.Equal(7, members["n"]);
        Assert.Equal(true, members["b"]);
    }

    [Fact]
    public void DeclaredTypesAreFilledByFieldNameAndWrittenBackTheSameWay()
    {
        // SubscriptionStub's text number and its extra member reach a Subscription as the server reads them.
        XmlRpcSerializer serializer = new XmlRpcSerializer();
        Subscription sub = ((Subscription[])Read(Write(serializer, new[] { new SubscriptionStub() }), typeof(Subscription[]))).Single();
        Assert.Equal(new object[] { 4, "", "S00293" }, new object[] { sub.number, sub.last, sub.showUUID });

        string written = Write(serializer, new Subscription { number = 4 });
        Assert.Contains("<i4>4</i4>", written);
        Assert.Contains("<name>last</name><value><string /></value>", written);
        serializer.UseIntTag = true;
        Assert.Equal("<value><int>4</int></value>", Write(serializer, 4));
    }

    [Fact]
    public void ListenerCallsMethodsThroughTheirInterfaceAndAnswersFaults()
    {
        string url = CloudServerTests.FreePrefix();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        DeviceService service = new DeviceService();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                service.ProcessRequest(listener.GetContext());
            }
        });
        try
        {
            ITVAInterface2 device = XmlRpcProxyGen.Create<ITVAInterface2>();
            device.Url = url;
            CYREVOAuth auth = new CYREVOAuth("alice", "tok-alice", "device-1");

            CYREVOFileInfo file = device.pcVideoList_v1(auth, "").Single();
            Assert.Equal(new object[] { "alice.mp4", "", 5000000000L, "2007-09-08 14:39:21" },
                new object[] { file.FileName, file.FileMetadata, file.FileLengthInBytes, file.FileDateTime });

            XmlRpcFaultException fault = Assert.Throws<XmlRpcFaultException>(() => device.pcVideoDelete_v1(auth, "a.mp4"));
            Assert.Equal(new object[] { 5, "No such file a.mp4" }, new object[] { fault.FaultCode, fault.FaultString });
            Assert.Equal("broken", Assert.Throws<XmlRpcFaultException>(() => device.pcVideoVersion_v1()).FaultString);
        }
        finally
        {
            listener.Close();
        }
    }
}
