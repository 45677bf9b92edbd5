// The installer's certificate and the XML-RPC listener's certificate binding (Windows: certificate store and netsh http).
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace BRILERO.CYREVOUtilities
{
    public static class CYREVOCertificate
    {
        private const string _certificateFileName = "DDTTVACert1.pfx";
        private const string _applicationId = "{5A7C3E8B-2D41-4F6A-9B0E-7C1D2E3F4A5B}";

        /// <summary>
        /// Adds the certificate file to the machine's trusted root store.
        /// </summary>
        public static void InstallCertificate(string file, out bool installed)
        {
            // Set first, so any failure below, from opening the store to loading the file, leaves
            // installed false.
            installed = false;
            try
            {
                X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                // The pfx is opened with an empty password; MachineKeySet with PersistKeySet keeps
                // its private key in the machine store after this process ends.
                store.Add(new X509Certificate2(file, "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet));
                store.Close();
                installed = true;
            }
            catch (Exception ex)
            {
                // Failures go only to the event log; the caller learns of them through installed,
                // never through an exception.
                SysEventLog.Error(string.Format("InstallCertificate {0} failed: {1}", file, ex.Message));
            }
        }

        /// <summary>
        /// Binds the installed certificate to the XML-RPC port when IsSSLOnXmlRpc.
        /// </summary>
        public static void AddSSLToPort(CYREVOConfiguration configuration)
        {
            if (configuration.IsSSLOnXmlRpc)
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _certificateFileName);
                // netsh binds by thumbprint, so this file must be the certificate already added to
                // the machine store.
                string hash = new X509Certificate2(file, "").Thumbprint;
                Netsh(configuration, string.Format("http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={2}", configuration.XmlRpcServerPort, hash, _applicationId));
            }
        }

        /// <summary>
        /// Undoes AddSSLToPort.
        /// </summary>
        public static void RemoveSSLFromPort(CYREVOConfiguration configuration)
        {
            if (configuration.IsSSLOnXmlRpc)
            {
                // The binding is removed by address and port alone, the same key AddSSLToPort
                // used.
                Netsh(configuration, string.Format("http delete sslcert ipport=0.0.0.0:{0}", configuration.XmlRpcServerPort));
            }
        }

        private static void Netsh(CYREVOConfiguration configuration, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, CreateNoWindow = true };
            using (Process process = Process.Start(startInfo))
            {
                // Blocks until netsh ends; a nonzero exit code is only logged, never raised.
                process.WaitForExit();
                configuration.AppLogger.Info(string.Format("netsh {0}: exit code {1}", arguments, process.ExitCode));
            }
        }
    }
}
