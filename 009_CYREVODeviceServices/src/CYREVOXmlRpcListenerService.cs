/*
 * Implements the XML-RPC video methods a device calls: listing a user's videos after a given time,
 * deleting one video, and reporting a version string. Each authenticated call first asks the
 * shared auth-server proxy to verify the credentials. It then points the shared configuration at
 * that user's video directory before touching any files. Failures reach the caller as XML-RPC
 * faults: 4 for authorization, 5 for a failed delete and 6 for a start date that can't be parsed.
 */
using System;
using CookComputing.XmlRpc;
using BRILERO.CYREVOServerInterface;
using System.Net;
using System.Security;
using System.Security.Principal;
using BRILERO.CYREVOUtilities;
using BRILERO.CYREVOFileIO;


namespace CYREVODeviceServices
{
    public class CYREVOXmlRpcListenerService : XmlRpcListenerService, ITVAInterface1
    {
        private CYREVOConfiguration _configuration;
        private IDDTLogger _appLogger;

        public CYREVOXmlRpcListenerService(CYREVOConfiguration configuration)
        {
            _configuration = configuration;
            _appLogger = configuration.AppLogger;
        }

        public CYREVOFileInfo[] pcVideoList_v1(CYREVOAuth auth, string startDate)
        {
            _appLogger.Info(string.Format("pcVideoList_v1: uid:{0}, token:{1}, udid:{2}", auth.user, auth.token, auth.UDID));
            if (ValidateUser(auth))
            {
                DateTime calcStartDate = new DateTime(2000, 1, 1);
                // This must come before the read of CYREVOVideoDirectoryCurrentUser below, which
                // depends on this per-request setting in the shared configuration.
                _configuration.SetCYREVOVideoDirectoryCurrentUser(auth.user);
                
                // A null or empty startDate keeps the fixed default above as the filter start.
                if (!String.IsNullOrEmpty(startDate))
                {
                    try
                    {
                        calcStartDate = DateTimeUtilities.Parse(startDate);
                    }
                    catch (Exception)
                    {
                        throw new XmlRpcFaultException(6, "Invalid start date passed to pcVideoList_v1");
                    }
                }

                // The filter moves one second past the given time, so 10:00:00 becomes 10:00:01
                // and the cutoff lands after the given instant.
                calcStartDate += new TimeSpan(0, 0, 1);
                _appLogger.Info(string.Format("Filter Date/Time(yyyy-MM-dd HH:mm:ss): {0}. ", calcStartDate.ToString("yyyy-MM-dd HH:mm:ss")));
                return FileIO.ProcessVideoFileMetaData(_configuration.CYREVOVideoDirectoryCurrentUser, calcStartDate, _appLogger).ToArray();
            }

            throw new XmlRpcFaultException(4, "Authorization failure");
        }

        public string pcVideoDelete_v1(CYREVOAuth auth, string fileName)
        {
            _appLogger.Info(string.Format("pcVideoDelete_v1: uid:{0}, token:{1}, udid:{2}. file-{3}", auth.user, auth.token, auth.UDID, fileName));
            string result = "Failed";

            if (ValidateUser(auth))
            {
                _configuration.SetCYREVOVideoDirectoryCurrentUser(auth.user);
                result = FileIO.DeleteVideoFile(auth, _configuration.CYREVOVideoDirectoryCurrentUser, fileName);
                // Only the exact string "OK" counts as success; any other text from
                // DeleteVideoFile becomes the fault message.
                if (result == "OK")
                {
                    // Errors while reporting usage are only logged, so a successful delete still
                    // returns OK.
                    UdpatePCUsage(auth, fileName);
                }
                else
                {
                    throw new XmlRpcFaultException(5, result);
                }
            }
            else
            {
                throw new XmlRpcFaultException(4, "Authorization failure");
            }

            return result;
        }

        public string pcVideoVersion_v1()
        {
            _appLogger.Info(string.Format("pcVideoVersion_v1"));
            return "0.1.0.1";
        }

        /// <summary>
        /// Any exception from CYREVO1_UserVerify, network errors included, counts as rejection.
        /// </summary>
        private bool ValidateUser(CYREVOAuth auth)
        {
            ITVAAuthServer authServer = CYREVOAuthServer.GetInstance();
            _appLogger.Info("Authorizing...");

            try
            {
                // The return value is ignored; only whether the call throws decides the result.
                authServer.CYREVO1_UserVerify(auth);
            }
            catch (Exception ex)
            {
                _appLogger.Error("Authorization Failed:", ex);
                return false;
            }

            _appLogger.Info("Authorization complete");

            return true;
        }

        /// <summary>
        /// Reports the deletion to the auth server as one usage record. The record holds the file
        /// name without its extension and the local time in the current culture's default format.
        /// Failures are logged, not thrown.
        /// </summary>
        private void UdpatePCUsage(CYREVOAuth auth, string filename)
        {
            _appLogger.Info("Udpating PC Usage for file deletion");
            CYREVOUsage[] parms = new CYREVOUsage[1];
            filename = BRILERO.CYREVOFileIO.FileIO.GetNameWithoutExtension(filename);
            parms[0] = new CYREVOUsage(filename, DateTime.Now.ToString(), "D", "Deleted by device", 0);

            ITVAAuthServer authServer = CYREVOAuthServer.GetInstance();

            try
            {
                authServer.CYREVO1_PCUsagePut(auth, parms);
                _appLogger.Info("PC Usage complete");
            }
            catch (Exception ex)
            {
                _appLogger.Error("PC Usage Failed:", ex);
            }
        }
    }
}
