/*
 * Declares the calls the model makes to the cloud queue server. They fetch the next video for an
 * episode list, remove or flag a queue entry by uuid, exchange an access code for a token, add
 * videos or subscriptions, and read the queue and the version. Every call except TokenFetch
 * carries CYREVOAuth credentials.
 */
using System.Collections.Generic;
using CookComputing.XmlRpc;
using BRILERO.CYREVOServerInterface;


namespace BRILERO.CYREVOVideoModel
{
    /// <summary>
    /// The methods take the server URI per call instead of storing it.
    /// </summary>
    public interface ITVACloudServer
    {
        object GetNextVideo(CYREVOAuth credentials, List<string> episodeList, string serverURI);
        void RemoveVideoFromQueue(CYREVOAuth credentials, string uuid, string serverURI, bool sentOK, string message); 
        void UpdateRecordingIncomplete(CYREVOAuth credentials, string uuid, string serverURI, string message);
        string TokenFetch(string accessCode, string serverURI);
        void AddVideosToQueueNoSubscriptionSupport(CYREVOAuth credentials, string[] uuid, string serverURI);
        void AddSubscriptionsToQueue(CYREVOAuth credentials, Subscription[] subcriptions, string serverURI); 
        UserQueueItems GetUserVideoQueue(CYREVOAuth credentials, string serverURI);
        string[] GetVersion(CYREVOAuth credentials, string serverURI);
    }
}
