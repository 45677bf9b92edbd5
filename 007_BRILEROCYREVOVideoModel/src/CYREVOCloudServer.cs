/*
 * Sends every request through one XML-RPC proxy, generated with CookComputing.XmlRpc and shared by
 * every instance. Each public method first points that proxy at the serverURI it was given. It
 * then makes one remote call with the caller's credentials. The next-recording and queue responses
 * are turned into model objects by CYREVODeserializeCloudResponse. Usage reports are built here
 * from a uuid, the local time and a status letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRILERO.CYREVOServerInterface;

namespace BRILERO.CYREVOVideoModel
{
    public class CYREVOCloudServer : ITVACloudServer
    {
        static object _lock = new object();
        private static ITVAAuthServer _server;

        /// <summary>
        /// Creates the proxy on first use and sets UseIntTag only then. The Url is reassigned on
        /// every call, so the last serverURI given wins. The lock covers creation and the Url
        /// assignment; the remote call made on the returned proxy runs outside it.
        /// </summary>
        private static ITVAAuthServer GetInstance(string serverURI)
        {
            lock (_lock)
            {
                if (_server == null)
                {
                    _server = CookComputing.XmlRpc.XmlRpcProxyGen.Create<ITVAAuthServer>();
                    ((CookComputing.XmlRpc.IXmlRpcProxy)_server).UseIntTag = true;
                }
                ((CookComputing.XmlRpc.IXmlRpcProxy)_server).Url = serverURI;
                return _server;
            }
        }

        public object GetNextVideo(CYREVOAuth credentials, List<string> episodeList, string serverURI)
        {
            ITVAAuthServer server = GetInstance(serverURI);
            // An empty list is sent as a one-element array holding an empty string. The empty
            // string is added to the caller's own list, so the caller sees it afterwards.
            if (episodeList.Count == 0)
            {
                episodeList.Add("");
            }
            var episodeParam = episodeList.ToArray();
            object[] response = server.CYREVO1_RecordNext(credentials, episodeParam);
            object result = CYREVODeserializeCloudResponse.DeserializeRecordNextResponse(response);
            return result;
        }

        public void RemoveVideoFromQueue(CYREVOAuth credentials, string uuid, string serverURI, bool sentOK, string message)
        {
            ITVAAuthServer server = GetInstance(serverURI);
            // The status letter is R when the video was sent and E otherwise. The timestamp is
            // local time, formatted by the current culture.
            CYREVOUsage theUsage = new CYREVOUsage(uuid, DateTime.Now.ToString(), sentOK ? "R" : "E", message, 0);
            server.CYREVO1_RecordDone(credentials, theUsage);
        }

        public void UpdateRecordingIncomplete(CYREVOAuth credentials, string uuid, string serverURI, string message)
        {
            ITVAAuthServer server = GetInstance(serverURI);
            CYREVOUsage[] theUsage = new CYREVOUsage[] { new CYREVOUsage(uuid, DateTime.Now.ToString(), "E", message, 0) };
            server.CYREVO1_PCUsagePut(credentials, theUsage);

        }

        public string TokenFetch(string accessCode, string serverURI)
        {
            ITVAAuthServer server = GetInstance(serverURI);
            return server.CYREVO1_TokenFetch(accessCode);
        }

        public void AddVideosToQueueNoSubscriptionSupport(CYREVOAuth credentials, string[] uuid, string serverURI)
        {
            ITVAAuthServer server = GetInstance(serverURI);
            SubscriptionStub stub = new SubscriptionStub();
            SubscriptionStub[] subs = new SubscriptionStub[] { stub };
            // this puts standalone show on the server
            server.CYREVO1_QueuePutNoSub(credentials, uuid, subs);
        }

        public void AddSubscriptionsToQueue(CYREVOAuth credentials, Subscription[] subs, string serverURI)
        {
            ITVAAuthServer server = GetInstance(serverURI);

            // this puts Subscription videos on the server
            string[] uuids = new string[] { "" };
            // Only the subscriptions carry content here; the uuid argument is a one-element array
            // holding an empty string.
            server.CYREVO1_QueuePut(credentials, uuids, subs);
        }

        public UserQueueItems GetUserVideoQueue(CYREVOAuth credentials, string serverURI)
        {
            ITVAAuthServer server = GetInstance(serverURI);
            object[] response = server.CYREVO1_QueueGet(credentials);
            UserQueueItems userQueueItems = CYREVODeserializeCloudResponse.DeserialiseUserQueue(response);
            return userQueueItems;
        }

        public string[] GetVersion(CYREVOAuth credentials, string serverURI)
        {
            ITVAAuthServer server = GetInstance(serverURI);
            string[] response = _server.CYREVO1_GetVersion(credentials);
            return response;
        }


    }
}
