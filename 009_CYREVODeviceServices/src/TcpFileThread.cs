/*
 * Configures the shared TcpFileSend instance from the configuration, runs its Start method on a
 * new named thread and returns the instance. It also sets CYREVOAuthServer.ServerUri before
 * calling GetInstance, so a proxy first created here uses that URI. The XML-RPC service later
 * reuses the same cached proxy.
 */
using System.Security.Cryptography.X509Certificates;
using BRILERO.CYREVOSockets;
using BRILERO.CYREVOUtilities;
using System.Net.Security;
using System.Security;

namespace CYREVODeviceServices
{
    public class TcpFileThread
    {
        private static IDDTLogger _appLogger;
        private static int        _port;
        private static System.Threading.Thread _workerThread;

        private TcpFileThread(){}

        public static TcpFileSend Start(CYREVOConfiguration configuration)
        {
            _appLogger = configuration.AppLogger;
            _port = configuration.TCPPort;

            TcpFileSend tcp = TcpFileSend.GetInstance();
            tcp.AppLogger = _appLogger;
            tcp.Port = _port;
            tcp.CYREVOVideoDirectory = configuration.CYREVOVideoDirectory;
            CYREVOAuthServer.ServerUri = string.Format("{0}/{1}", configuration.CYREVOAuthServer, configuration.CYREVOAuthServerApp);
            tcp.AuthServer = CYREVOAuthServer.GetInstance();

            _workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(tcp.Start));
            _workerThread.Name = "CYREVO File Send Thread";
            _workerThread.Start();

            return tcp;
        }
    }
}
