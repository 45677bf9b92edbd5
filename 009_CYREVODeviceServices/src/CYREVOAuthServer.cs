/*
 * Lazily builds one XML-RPC proxy to the authentication server and returns that same proxy to
 * every caller. The lock makes sure it is created only once, even with concurrent callers.
 * ServerUri is read only when the proxy is created, so it must be set before the first GetInstance
 * call, and later changes don't reach the cached proxy.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using CookComputing.XmlRpc;

using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOUtilities;

namespace CYREVODeviceServices
{
    public static class CYREVOAuthServer
    {
        public static string           ServerUri { get; set; }

        public static ITVAAuthServer _server = null;
        private static object _lock = new object();

        public static ITVAAuthServer GetInstance()
        {
            lock (_lock)
            {
                if (_server == null)
                {
                    _server = XmlRpcProxyGen.Create<ITVAAuthServer>();
                    ((IXmlRpcProxy)_server).UseIntTag = true;
                    ((IXmlRpcProxy)_server).Url = ServerUri;

                    // This setting is process-wide: it replaces the certificate check for every
                    // ServicePointManager connection and accepts a server certificate only when no
                    // SSL policy errors are reported.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((sender, cert, chain, sslpolicyerrors) => sslpolicyerrors == SslPolicyErrors.None);
                }

                return _server;
            }
        }
    }
}
