/*
 * Compares two dotted version strings by turning each into one integer, two decimal digits per
 * field, and reports whether the app's version is older than, the same as, or newer than the cloud
 * version.
 */
using System;


namespace BRILERO.CYREVOVideoModel
{
    public class ApplicationUpdate
    {
        public enum UpdateCompare
        {
            UpdateAppOlder,
            UpdateAppSame,
            UpdateAppNewer
        }

        public static UpdateCompare VersionCompare(string appVersion, string cloudVersion)
        {
            var appVersionNo = StringVersionToInt(appVersion);
            var cloudVersionNo = StringVersionToInt(cloudVersion);

            if (appVersionNo == cloudVersionNo)
            {
                return UpdateCompare.UpdateAppSame;
            }
            if (appVersionNo < cloudVersionNo)
            {
                return UpdateCompare.UpdateAppOlder;
            }
            return UpdateCompare.UpdateAppNewer;

        }

        /// <summary>
        /// Each field is added, then shifted two digits left, and the last shift is undone at the
        /// end: "1.2.3" gives 1, 102, 10203 (1020300 / 100). Both strings need the same number of
        /// fields for the integers to compare as versions.
        /// </summary>
        private static int StringVersionToInt(string version)
        {
            int versionNumeric = 0;
            var fields = version.Split('.');
            foreach (var field in fields)
            {
                versionNumeric += FieldToInt(field);
                versionNumeric *= 100;
            }
            return versionNumeric / 100;
        }

        /// <summary>
        /// Text that is not a whole number, such as "" or "3b", counts as 0 instead of throwing.
        /// </summary>
        private static int FieldToInt(string field)
        {
            int value = 0;
            try
            {
                value = Convert.ToInt32(field);
            }
            catch (Exception)
            {
                
                
            }
            return value;
        }
    }
}
