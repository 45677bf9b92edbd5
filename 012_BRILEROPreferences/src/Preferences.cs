// The user's preferences: the cloud server's address and the daily recording schedule.
using System;
using System.IO;
using System.Xml.Serialization;
using BRILERO.CYREVOUtilities;

namespace BRILERO.Preferences
{
    public class Preferences : SerializableObject<Preferences>
    {
        public Preferences()
        {
            BrileroUrl = "http://127.0.0.1:8880";
        }

        /// <summary>
        /// The preferences file's name in the program's root directory.
        /// </summary>
        [XmlIgnore]
        public string PreferencesFileName
        {
            get { return "Preferences.xml"; }
        }

        /// <summary>
        /// The cloud server's address.
        /// </summary>
        public string BrileroUrl { get; set; }

        public bool ScEnabled { get; set; }

        public bool ScStartEndEnabled { get; set; }

        /// <summary>
        /// The time of day the daily recording starts.
        /// </summary>
        public DateTime ScStartTime { get; set; }

        /// <summary>
        /// Reads the preferences file (plain XML); a missing file is an error only when missingIsError, else gives the defaults.
        /// </summary>
        public Preferences DeserializeObject(string directory, string fileName, bool missingIsError)
        {
            string filePath = Path.Combine(directory, fileName);
            if (!missingIsError && !File.Exists(filePath))
            {
                return new Preferences();
            }
            return ReadXml(File.OpenRead(filePath));
        }
    }

    /// <summary>
    /// A sign-in for one media site.
    /// </summary>
    public class LogOnSite
    {
        public string SiteKey { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// True when site, user and password are all given.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(SiteKey) && !string.IsNullOrEmpty(UserId) && !string.IsNullOrEmpty(Password);
        }
    }
}
