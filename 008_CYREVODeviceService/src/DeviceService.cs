/*
 * Hosts a Windows service that, on start, builds a configuration and sets its auth server from
 * stored preferences. It then starts an XML-RPC listener, a TCP file-transfer thread and a DNS
 * service publication, and starts a one-minute timer last. On every elapse the timer republishes
 * the DNS service, and a network address change runs a full OnStop then OnStart; both handlers
 * take _lock and act only while _started is true and _bonjour is set. OnStop terminates the
 * transfer and stops the listener and the timer, then clears _started. A failed OnStart logs,
 * calls OnStop and rethrows.
 */
using System;
using System.ServiceProcess;
using BRILERO.CYREVOUtilities;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Timers;
using CYREVODeviceServices;

namespace CYREVODeviceService
{
    public class DeviceService : ServiceBase
    {
        private const string _Title = "BRILERO TV Anytime Transfer Service";

        private BRILERO.CYREVOUtilities.IDDTLogger appLogger;
        private DNSService _bonjour;
        private BRILERO.CYREVOSockets.TcpFileSend _tcpFileTransfer;
        private BRILERO.CYREVOUtilities.CYREVOConfiguration _configuration;
        private CYREVOXmlRpcListener _xmlRpcListener;        
        /// <summary>
        /// Elapsed runs on a thread-pool thread, so its handler can overlap the address-change
        /// handler; _lock keeps the two apart.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Set true as the first step of OnStart, before any component exists, and cleared at the
        /// end of OnStop even when teardown throws; the timer and address handlers do nothing while
        /// it is false.
        /// </summary>
        private bool _started;
        private object _lock = new object();
        private System.ComponentModel.IContainer components = null;

        public DeviceService()
        {
            InitializeComponent();
            // Made here too, so an address change before OnStart can log.
            appLogger = Logger.InitializeLogging();
            // The interval is 60000 ms, one minute; the timer runs only between OnStart and
            // OnStop, which start and stop it.
            _timer = new Timer(60000);
            _timer.Stop();
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            // The static event is subscribed once here rather than in OnStart, so the restart that
            // the handler itself performs does not add a second subscription.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
        }

        protected void AddressChangedCallback(object sender, EventArgs e)
        {           
            string[] args = new string[1];
            appLogger.Info(string.Format("NetworkAddress Changed event is fired.", args));
            // A full stop and start is done only while the service is running and has created its
            // DNS service; the start receives a one-element array holding null. It runs under
            // _lock, so the timer cannot republish halfway through.
            lock (_lock)
            {
                if (_started && _bonjour != null)
                {
                    appLogger.Info(string.Format("NetworkAddress Changed event - checking if loop.", args));
                    // Stopping first terminates the transfer thread and stops the listener before
                    // OnStart creates new ones.
                    OnStop();
                    try
                    {
                        OnStart(args);
                    }
                    catch (Exception)
                    {
                        // OnStart has logged the failure and stopped what had started.
                    }
                    appLogger.Info(string.Format("NetworkAddress Changed event - after publishing service.", args));
                }
            }
        }      

        protected override void OnStart(string[] args)
        {
            _started = true;
            appLogger = Logger.InitializeLogging();
            try
            {
                _configuration = new CYREVOConfiguration(appLogger);

                BRILERO.Preferences.Preferences preferences = new BRILERO.Preferences.Preferences();
                // DeserializeObject returns the object used from here on, read from the
                // preferences file under the configured root directory.
                preferences = preferences.DeserializeObject(_configuration.CYREVORootDirectory, preferences.PreferencesFileName, false);
                // Set before the configuration is handed to any component below, so the listener,
                // transfer thread and DNS service are all created after it.
                _configuration.CYREVOAuthServer = preferences.BrileroUrl;


                appLogger.Info(string.Format("Service {0} started. Version {1}. Cloud url is {2}", _Title, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                _configuration.CYREVOAuthServer));
                _xmlRpcListener = new CYREVODeviceServices.CYREVOXmlRpcListener(_configuration);
                _xmlRpcListener.Start();
                _tcpFileTransfer = TcpFileThread.Start(_configuration);
                _bonjour = new DNSService(_configuration);
                _bonjour.PublishService();
                // Started last, so republishing begins only once the first PublishService call has
                // returned without throwing.
                _timer.Start();
            }
            catch (Exception exc)
            {
                appLogger.Error("OnStart EXCEPTION", exc);
                // Rethrown after the teardown, so the service control manager sees the start
                // fail.
                OnStop();
                throw;
            }
        }

        protected override void OnStop()
        {            
            appLogger.Info("DeviceService: OnStop() -1");
            BRILERO.Preferences.Preferences prefs = new BRILERO.Preferences.Preferences();
            try
            {
                // The null checks matter when OnStop runs after a first start that failed before
                // these objects were created.
                if (_started && _tcpFileTransfer != null)
                    _tcpFileTransfer.Terminate();

                appLogger.Info("DeviceService: OnStop() -2");

                if (_started && _xmlRpcListener != null)
                    _xmlRpcListener.Stop();

                appLogger.Info("DeviceService: OnStop() Complete");

                _timer.Stop();
            }
            catch (Exception exc)
            {
                appLogger.Error("OnStop EXCEPTION", exc);
            }

            // Cleared outside the try, so even a failed teardown turns off the timer and address
            // handlers.
            _started = false;            
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_lock)
            {
                if (_started && _bonjour != null)
                {
                    _bonjour.PublishService();          
                }
            }
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            // Runs the same teardown as a service stop when the system shuts down.
            OnStop();
        }



        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "Service1";
            // Without it OnShutdown is never called.
            this.CanShutdown = true;

        }
    }
}
