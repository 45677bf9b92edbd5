// The program's settings: appSettings of its .config file, one key per property, else the defaults.
using System;
using System.Configuration;
using System.IO;

namespace BRILERO.CYREVOUtilities
{
    public enum RecorderEngineType
    {
        FFMPEG_USER_INTERFACE
    }

    /// <summary>
    /// Settings are read only in the constructor; properties set afterwards do not move the
    /// defaults derived from them.
    /// </summary>
    public class CYREVOConfiguration
    {
        /// <summary>
        /// A recording bit rate in kbps.
        /// </summary>
        public class Bitrate
        {
            public enum BitrateType
            {
                Preset
            }

            public BitrateType BrType { get; set; }

            public int BrValue { get; set; }
        }

        public CYREVOConfiguration(IDDTLogger appLogger)
        {
            AppLogger = appLogger;
            // Each folder default builds on the value just read. With only the root set to R, the
            // defaults are R\Videos, R\Videos\Raw and R\Videos\Wmv.
            CYREVORootDirectory = Setting("CYREVORootDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BRILERO", "TV Anytime"));
            CYREVOVideoDirectory = Setting("CYREVOVideoDirectory", Path.Combine(CYREVORootDirectory, "Videos"));
            CYREVOVideoDirectoryRawVideo = Setting("CYREVOVideoDirectoryRawVideo", Path.Combine(CYREVOVideoDirectory, "Raw"));
            CYREVOVideoDirectoryEncodedWmv = Setting("CYREVOVideoDirectoryEncodedWmv", Path.Combine(CYREVOVideoDirectory, "Wmv"));
            CYREVOVideoFileNamePrefix = Setting("CYREVOVideoFileNamePrefix", "CYREVO");
            CYREVOAuthServer = Setting("CYREVOAuthServer", "http://127.0.0.1:8880");
            CYREVOAuthServerApp = Setting("CYREVOAuthServerApp", "xmlrpc");
            // Convert.ToInt32 and Convert.ToBoolean throw on a value that is not a number or
            // true/false, so one bad key stops construction.
            TCPPort = Convert.ToInt32(Setting("TCPPort", "5675"));
            XmlRpcServerPort = Convert.ToInt32(Setting("XmlRpcServerPort", "5676"));
            XmlRpcServerUri = Setting("XmlRpcServerUri", "xmlrpc");
            IsSSLOnXmlRpc = Convert.ToBoolean(Setting("IsSSLOnXmlRpc", "false"));
            RecorderEncodingFramerate = Convert.ToInt32(Setting("RecorderEncodingFramerate", "24"));
            // Only the value comes from the config file; the type is always Preset.
            RecorderEncodingBitrate = new Bitrate { BrType = Bitrate.BitrateType.Preset, BrValue = Convert.ToInt32(Setting("RecorderEncodingBitrate", "0")) };
            RecorderTranscodeUseSourceBitrate = Convert.ToBoolean(Setting("RecorderTranscodeUseSourceBitrate", "false"));
            RecorderTranscodeQuality = Convert.ToInt32(Setting("RecorderTranscodeQuality", "20"));
            Foreground = Convert.ToBoolean(Setting("Foreground", "false"));
            // Enum.Parse is case-sensitive here and throws for any name but FFMPEG_USER_INTERFACE.
            RecorderEngine = (RecorderEngineType)Enum.Parse(typeof(RecorderEngineType), Setting("RecorderEngine", "FFMPEG_USER_INTERFACE"));
            // Setting cannot tell an empty key from a missing one, so these two end up empty
            // either way.
            AudioEchoDevice = Setting("AudioEchoDevice", "");
            AudioInputDevice = Setting("AudioInputDevice", "");
        }

        public IDDTLogger AppLogger { get; set; }
        public string CYREVORootDirectory { get; set; }
        public string CYREVOVideoDirectory { get; set; }
        /// <summary>
        /// Null until SetCYREVOVideoDirectoryCurrentUser is called.
        /// </summary>
        public string CYREVOVideoDirectoryCurrentUser { get; set; }
        public string CYREVOVideoDirectoryRawVideo { get; set; }
        public string CYREVOVideoDirectoryEncodedWmv { get; set; }
        public string CYREVOVideoFileNamePrefix { get; set; }
        /// <summary>
        /// The cloud server's address; the service sets it from the preferences.
        /// </summary>
        public string CYREVOAuthServer { get; set; }
        public string CYREVOAuthServerApp { get; set; }
        public int TCPPort { get; set; }
        public int XmlRpcServerPort { get; set; }
        public string XmlRpcServerUri { get; set; }
        public bool IsSSLOnXmlRpc { get; set; }
        public int RecorderEncodingFramerate { get; set; }
        public Bitrate RecorderEncodingBitrate { get; set; }
        public bool RecorderTranscodeUseSourceBitrate { get; set; }
        public int RecorderTranscodeQuality { get; set; }
        public bool Foreground { get; set; }
        public RecorderEngineType RecorderEngine { get; set; }
        public string AudioEchoDevice { get; set; }
        public string AudioInputDevice { get; set; }

        /// <summary>
        /// The user's folder under the video directory, made if missing.
        /// </summary>
        public void SetCYREVOVideoDirectoryCurrentUser(string user)
        {
            // Built from CYREVOVideoDirectory as it is now, so a caller that changes that property
            // must do so before this call.
            CYREVOVideoDirectoryCurrentUser = Path.Combine(CYREVOVideoDirectory, user);
            // Does nothing when the folder exists, and also makes any missing parent folders.
            Directory.CreateDirectory(CYREVOVideoDirectoryCurrentUser);
        }

        /// <summary>
        /// The key's value; a missing or empty key gives the default.
        /// </summary>
        private static string Setting(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
