// Reads the date form that CYREVOFileInfo writes.
using System;
using System.Globalization;

namespace BRILERO.CYREVOUtilities
{
    public static class DateTimeUtilities
    {
        /// <summary>
        /// Reads "yyyy-MM-dd HH:mm:ss"; anything else throws FormatException.
        /// </summary>
        public static DateTime Parse(string dateTime)
        {
            return DateTime.ParseExact(dateTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
