/*
 * Advertises each numeric user directory under the video root over Bonjour, registering two
 * services per user. One is for the XML-RPC port and one for the file-transfer port; both have the
 * type _cyrevo._tcp and differ by name and port. The registrations are kept in a static list
 * shared by every instance. PublishService adds only users missing from that list, while
 * StopPublish stops every listed registration and empties the list, so a later PublishService
 * registers all users again. Registration events arrive through one event manager whose handler
 * just logs them.
 */
using System;
using System.Collections.Generic;
using Bonjour;
using BRILERO.CYREVOUtilities;
using System.IO;

namespace CYREVODeviceServices
{
    public class DNSService
    {
        /// <summary>
        /// This list is static and created only if it is still null, so all instances share it and
        /// a new instance sees registrations an earlier one made.
        /// </summary>
        private static List<CYREVOPublishService> _cyrevoPublishList;
        /// <summary>
        /// This field is static but reassigned by every constructor, so every instance registers
        /// through the object the latest constructor created.
        /// </summary>
        private static DNSSDService _service;
        private IDDTLogger _logger;
        private string _xmlRpcName;
        private int _xmlRpcPort;
        private string _xferName;
        private int _xferPort;
        private string _xmlRpcServiceType;
        private DNSSDEventManager _eventManager;
        /// <summary>
        /// Stays true until the first PublishService call finishes without an exception; only after
        /// that are the per-service log lines suppressed.
        /// </summary>
        private bool _firstTime;
        private CYREVOConfiguration _cyrevoConfiguration;

        /// <summary>
        /// Takes the ports from the configuration; the instance names carry the machine name, so
        /// two PCs on one network don't clash.
        /// </summary>
        public DNSService(CYREVOConfiguration configuration)
        {
            _cyrevoConfiguration = configuration;
            _logger = configuration.AppLogger;
            _xmlRpcPort = configuration.XmlRpcServerPort;
            _xferPort = configuration.TCPPort;
            // With machine name PC1 the names become PC1-XmlRpc and PC1-Xfer; PublishService then
            // appends the user, giving for example PC1-XmlRpc-1001.
            _xmlRpcName = string.Format("{0}-XmlRpc", Environment.MachineName);
            _xferName = string.Format("{0}-Xfer", Environment.MachineName);
            _xmlRpcServiceType = "_cyrevo._tcp";
            _cyrevoPublishList = _cyrevoPublishList ?? new List<CYREVOPublishService>();
            _service = new DNSSDService();
            _eventManager = new DNSSDEventManager();
            _eventManager.ServiceRegistered += ServiceRegistered;
            _firstTime = true;
        }

        /// <summary>
        /// Handles the event manager's ServiceRegistered event and logs the registered name when a
        /// logger is set.
        /// </summary>
        public void ServiceRegistered(DNSSDService service, DNSSDFlags flags, string name, string regType, string domain)
        {
            if (_logger != null)
            {
                _logger.Info(string.Format("{0} registered ", name));
            }
        }

        /// <summary>
        /// Can be called again to pick up new user directories; only users not already in
        /// _cyrevoPublishList are registered. Returns false if any registration throws, and users
        /// registered before the failure, with the failed user's XML-RPC registration, stay in the
        /// list.
        /// </summary>
        public bool PublishService()
        {
            bool result = false;
            try
            {
                string publishName;
                List<string> userDir = GetUserDirectories();
                CYREVOPublishService publishService;

                foreach (string user in userDir)
                {
                    publishService = new CYREVOPublishService();
                    publishService.PublishName = user;
                    publishName = string.Format("{0}-{1}", _xmlRpcName, user);
                    if (_firstTime)
                    {
                        _logger.Info(string.Format("Publishing {0} on port {1}", publishName, _xmlRpcPort));
                    }

                    // The port is cast to ushort, so a configured value above 65535 wraps; for
                    // example, 65536 becomes 0.
                    publishService.PublishServiceCYREVOXmlRpc = _service.Register(0, 0, publishName, _xmlRpcServiceType, null, null, (ushort)_xmlRpcPort, null, _eventManager);
                    // Listed as soon as one registration stands, so StopPublish stops it even if
                    // the transfer registration below throws.
                    _cyrevoPublishList.Add(publishService);

                    publishName = string.Format("{0}-{1}", _xferName, user);
                    if (_firstTime)
                    {
                        _logger.Info(string.Format("Publishing {0} on port {1}", publishName, _xferPort));
                    }

                    publishService.PublishServiceCYREVOXfer = _service.Register(0, 0, publishName, _xmlRpcServiceType, null, null, (ushort)_xferPort, null, _eventManager);
                }

                result = true;
                _firstTime = false;
            }
            catch (Exception ex)
            {
                _logger.Error("An exception occured", ex);
            }

            return result;
        }

        public void StopPublish()
        {
            foreach (CYREVOPublishService _publishService in _cyrevoPublishList)
            {
                if (_publishService.PublishServiceCYREVOXmlRpc != null)
                {
                    _logger.Info(string.Format("Stopping ZeroConfig service {0}-{1} on port {2}", _xmlRpcName, _publishService.PublishName, _xmlRpcPort));
                    // Each stop has its own try, so one failure does not skip the remaining
                    // registrations.
                    try
                    {
                        _publishService.PublishServiceCYREVOXmlRpc.Stop();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("StopPublish EXCEPTION", ex);
                    }
                    _logger.Info(string.Format("ZeroConfig service {0}-{1} on port {2} has been stopped", _xmlRpcName, _publishService.PublishName, _xmlRpcPort));
                }
                
                // A user listed after a failed transfer registration has no transfer entry, which
                // is why this check is needed.
                if (_publishService.PublishServiceCYREVOXfer != null)
                {
                    _logger.Info(string.Format("Stopping ZeroConfig service {0}-{1} on port {2}", _xferName, _publishService.PublishName, _xferPort));
                    try
                    {
                        _publishService.PublishServiceCYREVOXfer.Stop();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("StopPublish EXCEPTION", ex);
                    }
                    _logger.Info(string.Format("ZeroConfig service {0}-{1} on port {2} has been stopped", _xferName, _publishService.PublishName, _xferPort));
                }
            }
            // The list is emptied even when some stops failed, so those users are registered again
            // on the next PublishService call.
            _cyrevoPublishList.Clear();
        }

        private List<string> GetUserDirectories()
        {
            List<string> userDirs = new List<string>();
            // GetDirectories throws when the video root is missing; PublishService catches the
            // exception and returns false.
            DirectoryInfo info = new DirectoryInfo(_cyrevoConfiguration.CYREVOVideoDirectory);
            DirectoryInfo[] allUserDirs = info.GetDirectories();
            bool exists;

            foreach (DirectoryInfo dir in allUserDirs)
            {
                if (DirectoryIsVideoUser(dir))
                {
                    exists = false;
                    // A linear scan of the shared list by user name, so a user is not registered
                    // again until StopPublish clears the list.
                    foreach (CYREVOPublishService _service in _cyrevoPublishList)
                    {
                        if (_service.PublishName == dir.Name)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        userDirs.Add(dir.Name);
                    }
                }
            }

            return userDirs;
        }

        /// <summary>
        /// Accepts a name only if every character passes Char.IsNumber, which also admits Unicode
        /// digits and numeric symbols beyond 0-9. For example, "1001" passes and "1001a" does not.
        /// </summary>
        private bool DirectoryIsVideoUser(DirectoryInfo info)
        {
            char c;
            string name = info.Name;

            for (int i = 0; i < name.Length; i++)
            {
                c = name[i];
                if (!Char.IsNumber(c))
                {
                    return false;
                }
            }

            return true;
        }

    }
}
