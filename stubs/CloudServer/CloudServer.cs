// Stand-in for the maker's cloud XML-RPC server (the cyrevo1.* methods of ITVAAuthServer): serves accounts and a catalogue from a data file, state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using BRILERO.CYREVOServerInterface;
using CookComputing.XmlRpc;

namespace CloudServer
{
    /// <summary>
    /// The data file's content.
    /// </summary>
    public class CloudData
    {
        public Account[] Accounts;
        public MovieInfo[] Movies;
        public ShowInfo[] Shows;
        public EpisodeInfo[] Episodes;
        public string[] Version;
    }

    /// <summary>
    /// A user with the access code that fetches its token.
    /// </summary>
    public class Account
    {
        [XmlAttribute] public string User;
        [XmlAttribute] public string Code;
        [XmlAttribute] public string Token;
    }

    /// <summary>
    /// The cloud server: each user's queue, subscriptions and usage records are kept in memory.
    /// </summary>
    public class CloudServerService : XmlRpcListenerService
    {
        private CloudData _data;
        private HttpListener _listener;
        private Dictionary<string, List<string>> _queues = new Dictionary<string, List<string>>();
        private Dictionary<string, List<Subscription>> _subscriptions = new Dictionary<string, List<Subscription>>();
        private List<CYREVOUsage> _usage = new List<CYREVOUsage>();

        public CloudServerService(string dataFile)
        {
            using (Stream stream = File.OpenRead(dataFile))
            {
                _data = (CloudData)new XmlSerializer(typeof(CloudData)).Deserialize(stream);
            }
            foreach (Account account in _data.Accounts)
            {
                _queues[account.User] = new List<string>();
                _subscriptions[account.User] = new List<Subscription>();
            }
        }

        /// <summary>
        /// Listens on prefix (e.g. http://127.0.0.1:8880/xmlrpc/) and answers requests on a
        /// background thread until Stop.
        /// </summary>
        public void Start(string prefix)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            // Stop ends IsListening (Mono's Close alone leaves it true), so Run's loop ends.
            _listener.Stop();
            _listener.Close();
        }

        private void Run()
        {
            while (_listener.IsListening)
            {
                try
                {
                    ProcessRequest(_listener.GetContext());
                }
                catch (Exception ex)
                {
                    if (_listener.IsListening)
                    {
                        Console.Error.WriteLine(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Arguments: listening prefix, data file.
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8880/xmlrpc/";
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudData.xml");
            new CloudServerService(dataFile).Start(prefix);
            Console.WriteLine("CloudServer listening on {0} with {1}", prefix, dataFile);
            Thread.Sleep(Timeout.Infinite);
        }

        [XmlRpcMethod("cyrevo1.token.fetch")]
        public string TokenFetch(string code)
        {
            Account account = _data.Accounts.FirstOrDefault(a => a.Code == code);
            if (account == null)
            {
                throw new XmlRpcFaultException(3, "Unknown access code");
            }
            return account.Token;
        }

        [XmlRpcMethod("cyrevo1.user.verify")]
        public void UserVerify(CYREVOAuth auth)
        {
            if (!_data.Accounts.Any(a => a.User == auth.user && a.Token == auth.token))
            {
                throw new XmlRpcFaultException(4, "Authorization failure");
            }
        }

        [XmlRpcMethod("cyrevo1.queue.put")]
        public void QueuePut(CYREVOAuth auth, string[] queueIds, Subscription[] subscriptions)
        {
            UserVerify(auth);
            _queues[auth.user].AddRange(queueIds.Where(id => id != ""));
            _subscriptions[auth.user].AddRange(subscriptions);
        }

        [XmlRpcMethod("cyrevo1.queue.get")]
        public object[] QueueGet(CYREVOAuth auth)
        {
            UserVerify(auth);
            return new object[] { _queues[auth.user].ToArray(), _subscriptions[auth.user].ToArray(), new object[0], new object[0] };
        }

        [XmlRpcMethod("cyrevo1.record.peek")]
        public int RecordPeek(CYREVOAuth auth)
        {
            UserVerify(auth);
            return _queues[auth.user].Count;
        }

        /// <summary>
        /// The first queued id the catalogue holds: [1, [movie]] or [1, [show, episode]]; [0, ""]
        /// when there is none. The episode list sent is not used.
        /// </summary>
        [XmlRpcMethod("cyrevo1.record.next")]
        public object[] RecordNext(CYREVOAuth auth, string[] episodes)
        {
            UserVerify(auth);
            foreach (string id in _queues[auth.user])
            {
                MovieInfo movie = _data.Movies.FirstOrDefault(m => m.uuid == id);
                if (movie != null)
                {
                    return new object[] { 1, new object[] { movie } };
                }
                EpisodeInfo episode = _data.Episodes.FirstOrDefault(e => e.uuid == id);
                if (episode != null)
                {
                    return new object[] { 1, new object[] { _data.Shows.First(s => s.uuid == episode.show_uuid), episode } };
                }
            }
            return new object[] { 0, "" };
        }

        [XmlRpcMethod("cyrevo1.record.done")]
        public void RecordDone(CYREVOAuth auth, CYREVOUsage usage)
        {
            UserVerify(auth);
            _queues[auth.user].Remove(usage.uuid);
        }

        [XmlRpcMethod("cyrevo1.pcusage.put")]
        public void PCUsagePut(CYREVOAuth auth, CYREVOUsage[] usage)
        {
            UserVerify(auth);
            foreach (CYREVOUsage record in usage)
            {
                _usage.Add(record);
                Console.WriteLine("pcusage {0}: uuid={1} type={2} msg={3}", auth.user, record.uuid, record.type, record.msg);
            }
        }

        [XmlRpcMethod("cyrevo1.pcversion.get")]
        public string[] GetVersion(CYREVOAuth auth)
        {
            UserVerify(auth);
            return _data.Version;
        }
    }
}
