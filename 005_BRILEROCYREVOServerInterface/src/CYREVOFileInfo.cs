using System;

namespace BRILERO.CYREVOServerInterface
{
    
    /// <summary>
    /// Carries one recorded file to the caller; the date is kept as text so it crosses XML-RPC in a
    /// fixed layout.
    /// </summary>
    public struct CYREVOFileInfo
	{
		public string FileName;		// Original filename
		public string FileMetadata;   // serialized data for iPhone or playback
		public Int64 FileLengthInBytes;  // length in bytes
		public string FileDateTime;	// string as "2007-09-08 14:39:21"
		public CYREVOFileInfo(string fileName, string fileMetadata, Int64 fileLengthInBytes, DateTime fileDateTime)
		{
			FileName = fileName;
			FileMetadata = fileMetadata;
			FileLengthInBytes = fileLengthInBytes;
			// Fixed 24-hour layout, e.g. 8 Sep 2007 2:39:21 pm becomes "2007-09-08 14:39:21".
			FileDateTime = fileDateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
