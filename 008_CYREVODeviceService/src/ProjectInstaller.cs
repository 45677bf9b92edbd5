/*
 * Installer picked up by the installation tooling for the service executable. Before install, if a
 * service named _Title is registered, it stops that service when it is running. If an executable
 * also exists at one of two fixed Program Files paths and the service reports Stopped, it runs
 * that executable's own uninstall. After install, it installs the certificate file beside the
 * assembly, adds the assembly to the firewall's authorized applications and opens two TCP ports.
 * It then starts the service and waits for it to run. A false certificate result and failed
 * firewall Add calls are only written to the event log, and the install carries on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using BRILERO.CYREVOUtilities;
using NetFwTypeLib;

namespace CYREVODeviceService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// Must equal the ServiceName that InitializeComponent gives the service installer, since
        /// every ServiceController lookup here goes by this name.
        /// </summary>
        private const string _Title = "BRILERO TV Anytime Transfer Service";
        private const string DDTTVACertificateFileName = "DDTTVACert1.pfx";
        /// <summary>
        /// Checked before _pfxE, so when both files exist the x86 path is the one uninstalled.
        /// </summary>
        private const string _pfxE1 = "C:\\Program Files (x86)\\BRILERO Software Inc\\TV Anytime\\CYREVODeviceService.exe";
        private const string _pfxE = "C:\\Program Files\\BRILERO Software Inc\\TV Anytime\\CYREVODeviceService.exe";

        // -------------------------------------
        // This was updated to include creating and running a service after installation
        // -------------------------------------
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            bool RootCertInstalled = false;

            base.OnAfterInstall(savedState);

            SysEventLog.Info("OnAfterInstall - Installing certificate");

            String AssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            String ServiceFolderPath = System.IO.Path.GetDirectoryName(AssemblyPath);
            // For an assembly at C:\Svc\CYREVODeviceService.exe this gives C:\Svc\DDTTVACert1.pfx.
            String CertFile = String.Format("{0}\\{1}", ServiceFolderPath, DDTTVACertificateFileName);

            // RootCertInstalled only chooses which event-log line is written; the steps that
            // follow run either way.
            CYREVOCertificate.InstallCertificate(CertFile, out RootCertInstalled);
            if (RootCertInstalled)
            {
                SysEventLog.Info("OnAfterInstall - certificate installion succeeded");
            }
            else
            { // show error
                SysEventLog.Error("OnAfterInstall - certificate installion failed");
            }
            //Open firewall for application
            OpenFirewallForApp();
            // Each port call has its own try, so a failure on one port still lets the other be
            // opened.
            OpenFirewallForPort("DDTTVAXmlRpcPort", 5676);
            OpenFirewallForPort("DDTTVAXferPort", 5675);

            ServiceController _serviceController = new ServiceController(_Title);
            _serviceController.Start();
            // WaitForStatus throws a System.ServiceProcess.TimeoutException if the service is not
            // Running within 30 seconds, and that exception leaves OnAfterInstall.
            _serviceController.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
            _serviceController.Close();
        }


        protected override void OnBeforeInstall(System.Collections.IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);

            ServiceController[] services = ServiceController.GetServices();
            Boolean isCYREVOServiceInstalled = false;
            // Names are compared with case-sensitive string equality and the loop does not break;
            // the flag, once set, stays set.
            for (Int32 index = 0; index < services.Length; index++)
            {
                if (services[index].ServiceName == _Title && !isCYREVOServiceInstalled)
                {
                    isCYREVOServiceInstalled = true;
                }
            }
            if (isCYREVOServiceInstalled)
            {
                // find service
                ServiceController ctl = new ServiceController(_Title);
                // if it active, stop it
                if (ctl.Status == ServiceControllerStatus.Running)
                {
                    ctl.Stop();
                    ctl.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                    ctl.Close();
                }
                // don't install - uninstall first     
                String InstalledPath = null;
                if (File.Exists(_pfxE1) == true)
                {
                    InstalledPath = _pfxE1;
                }
                else if (File.Exists(_pfxE) == true)
                {
                    InstalledPath = _pfxE;
                }
                // uninstall if previous version exists
                if (InstalledPath != null && ctl.Status == ServiceControllerStatus.Stopped)
                {
                    // Loads the installers of the previously installed executable with no
                    // command-line arguments, and UseNewContext gives that run its own install
                    // context.
                    AssemblyInstaller myAssemblyInstaller = new AssemblyInstaller(InstalledPath, null);
                    myAssemblyInstaller.UseNewContext = true;
                    // Pass in a null value for the Uninstall method, 
                    // because you do not need a saved state collection.
                    myAssemblyInstaller.Uninstall(null);
                }
                ctl.Close();
            }
        }

        protected void OpenFirewallForApp()
        {
            Type NetFwAuthApp = Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication");
            // Add the device service to the cache of authorized applications
            NetFwTypeLib.INetFwAuthorizedApplication Maker = Activator.CreateInstance(NetFwAuthApp) as NetFwTypeLib.INetFwAuthorizedApplication;
            Maker.Name = "DDTVADeviceService";
            Maker.ProcessImageFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Allows the application from any remote address and over either IP version.
            Maker.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
            Maker.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
            Maker.Enabled = true;

            NetFwTypeLib.INetFwMgr FwMgr = WinFirewallManager();
            try
            {
                SysEventLog.Info(string.Format("OnAfterInstall - OpenFirewallForApp() {0}", Maker.Name));
                FwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(Maker);
                SysEventLog.Info("OnAfterInstall - OpenFirewallForApp() succeeded");
            }
            catch (Exception ex)
            {
                SysEventLog.Error(string.Format("OnAfterInstall - OpenFirewallForApp() failed: {0}", ex.Message));
            }
        }

        protected void OpenFirewallForPort(string name, int port)
        {
            try
            {
                SysEventLog.Info(string.Format("OnAfterInstall - OpenFirewallForPort() Name: {0}. Port: {1}", name, port));
                NetFwTypeLib.INetFwOpenPorts FwOpenPorts;

                NetFwTypeLib.INetFwMgr FwMgr = WinFirewallManager();

                FwOpenPorts = FwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;

                // A new port object is made on every call, so each call adds a separate entry for
                // its name and port.
                NetFwTypeLib.INetFwOpenPort FwOpenPort = WinOpenPort();
                FwOpenPort.Port = port;
                FwOpenPort.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                FwOpenPort.Name = name;
                FwOpenPorts.Add(FwOpenPort);

                FwOpenPorts = null;
                SysEventLog.Info("OnAfterInstall - OpenFirewallForPort() succeeded");
            }
            catch (Exception ex)
            {
                SysEventLog.Error(string.Format("OnAfterInstall - OpenFirewallForPort() failed: {0}", ex.Message));
            }
        }

        protected NetFwTypeLib.INetFwMgr WinFirewallManager()
        {
            // Creates the COM object for this fixed class id and casts it with as, which yields
            // null instead of throwing if the object lacks INetFwMgr.
            Type NetFwMgr = Type.GetTypeFromCLSID(new Guid("{304CE942-6E39-40D8-943A-B913C40C9CD4}"));
            return (Activator.CreateInstance(NetFwMgr) as NetFwTypeLib.INetFwMgr);
        }

        protected NetFwTypeLib.INetFwOpenPort WinOpenPort()
        {
            // Same pattern as WinFirewallManager for an open-port object; a fresh object is
            // returned on every call.
            Type NetFwOpenPort = Type.GetTypeFromCLSID(new Guid("{0CA545C6-37AD-4A6C-BF92-9F7610067EF5}"));
            return (Activator.CreateInstance(NetFwOpenPort) as NetFwTypeLib.INetFwOpenPort);
        }

    }
}
