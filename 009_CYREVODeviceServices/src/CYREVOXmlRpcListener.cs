/*
 * Serves XML-RPC over HttpListener on a dedicated thread, listening on every local IP at the
 * configured port and path. Start binds the certificate, registers one prefix per IP and launches
 * Run. Run takes requests one at a time and hands each to CYREVOXmlRpcListenerService, so a slow
 * request delays the next one. Stop clears the running flag before stopping the listener, so the
 * blocked GetContext call fails quietly and the loop ends.
 */
using System;
using System.Collections.Generic;
using CookComputing.XmlRpc;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using BRILERO.CYREVOUtilities;
using System.Threading;

namespace CYREVODeviceServices
{
    public class CYREVOXmlRpcListener
    {
        private XmlRpcListenerService          _service;
        private bool                           _running;
        private HttpListener                   _httpListener;
        private CYREVOConfiguration               _configuration;
        private Thread                         _workerThread;
        private IDDTLogger                     _appLog;

        public CYREVOXmlRpcListener(CYREVOConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void Start()
        {
            CYREVOCertificate.AddSSLToPort(_configuration);
            _httpListener = new HttpListener();
            _service = new CYREVOXmlRpcListenerService(_configuration);

            List<string> ips = CYREVONetworkUtilities.GetNetworkIPs();
            string uri;

            foreach (string ip in ips)
            {
                uri = string.Format("{0}://{1}:{2}/{3}/", 
                    (_configuration.IsSSLOnXmlRpc ? "https" : "http"), 
                    ip,
                    _configuration.XmlRpcServerPort,
                    _configuration.XmlRpcServerUri);

                _configuration.AppLogger.Info(string.Format("**** CYREVOXmlRpcListenerService started on {0} ****", uri));
                _httpListener.Prefixes.Add(uri);
            }
            
            _workerThread = new Thread(new ThreadStart(Run));
            // This is set before the thread starts, so Run does not see false and exit at once.
            _running = true;
            _httpListener.Start();
            _workerThread.Name = "CYREVO XML RPC Thread";
            _workerThread.Start();
        }

        public void Stop()
        {
            // The flag is cleared first so that the HttpListenerException raised when Stop
            // unblocks GetContext is not logged as an error. Stop assumes Start has already run.
            _running = false;
            _httpListener.Stop();
            CYREVOCertificate.RemoveSSLFromPort(_configuration);
        }

        public void Run()
        {
            while (_running)
            {
                HttpListenerContext context;

                try
                {
                    context = _httpListener.GetContext();
                    _service.ProcessRequest(context);
                }
                catch (HttpListenerException ex)
                {
                    if (_running)
                    {
                        _configuration.AppLogger.Error("CYREVOXmlRpcListenerService HttpListenerException", ex);
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure is logged, and the loop keeps serving.
                    _configuration.AppLogger.Error("CYREVOXmlRpcListenerService Exception", ex);
                }
            }
            _configuration.AppLogger.Info("**** CYREVOXmlRpcListenerService Closed ****");
        }
    }
}
