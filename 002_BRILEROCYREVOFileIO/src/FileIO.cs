/*
 * Manages video files on disk for this program. It appends an XML metadata block and a fixed
 * trailer to MP4 files and reads that block back, listing metadata for files newer than a date. It
 * reversibly scrambles and unscrambles the start of a file by XOR with a key, and deletes videos.
 * The trailer written by AppendMetadatToFile is what ExtractMetadatFromFile and
 * GetFileLengthExcludingMetadata later locate by seeking back from the end. So the scramble
 * routines can only run on files that already carry metadata.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOFileIO
{
    public static class FileIO
    {
        // Metadata format is:
        //
        // MP4 file content
        // metadata xml
        // int64 "no" (offset of start of metadata, network order)
        // int32 "n" (value 0, network order)

        private static readonly long N_OFFSET = -4;
        /// <summary>
        /// The trailer's final 4 bytes are the "n" field, which must read as zero.
        /// </summary>
        private static readonly int N_LENGTH = 4;
        /// <summary>
        /// The 8-byte field just before "n" holds the metadata start offset, so it begins 12 bytes
        /// from the end.
        /// </summary>
        private static readonly long METADATA_LENGTH_OFFSET = -12;
        private static readonly int METADATA_LENGTH = 8;

        /// <summary>
        /// Large enough for either trailer field, since both are read into the same buffer.
        /// </summary>
        private static readonly int MAX_BUFFER_SIZE = 20;

        /// <summary>
        /// An MP4 file starts with a 4-byte box size, so the "ftyp" type tag sits at byte 4.
        /// </summary>
        private static readonly long ftypOFFSET = 4;

        /// <summary>
        /// Only files directly in the directory are scanned. A file that fails to parse is logged
        /// and skipped, so one bad file never stops the listing.
        /// </summary>
        public static List<CYREVOFileInfo> ProcessVideoFileMetaData(string vidoDirectory, DateTime filterDate, IDDTLogger appLogger)
        {
            List<CYREVOFileInfo> fileList = new List<CYREVOFileInfo>();

            string[] fileNames = Directory.GetFiles(vidoDirectory);

            foreach (string fileName in fileNames)
            {
                FileInfo finfo = new FileInfo(fileName);

                try
                {
                    // Only select files created after the defined date
                    if (finfo.CreationTime > filterDate)
                    {
                        // The file's creation time must be strictly later than filterDate to be
                        // included.
                        fileList.Add(new CYREVOFileInfo(finfo.Name, FileIO.ExtractMetadatFromFile(finfo), finfo.Length, finfo.CreationTime));
                    }
                }
                catch (Exception)
                {
                    appLogger.Info(string.Format("Error processing file {0}. (File may not be a valid video file with metadata appended)", fileName));
                }
            }

            appLogger.Info(string.Format("ProcessVideoFileMetaData(). Returning metadata for {0} files.", fileList.Count));

            return fileList;
        }

        /// <summary>
        /// Throws InvalidDataException when the trailer is absent or inconsistent. Example: a
        /// 1000-byte MP4 with 200 bytes of XML appended is 1212 bytes long and stores offset 1000.
        /// So metadataLength = 1212 - 12 - 1000 = 200.
        /// </summary>
        public static string ExtractMetadatFromFile(FileInfo fileinfo)
        {
            byte[] byteContent = new byte[MAX_BUFFER_SIZE];

            using (FileStream fileStream = fileinfo.OpenRead())
            {
                fileStream.Seek(N_OFFSET, SeekOrigin.End);

                fileStream.Read(byteContent, 0, N_LENGTH);

                // A non-zero "n" means the file has no trailer written by AppendMetadatToFile.
                if (byteContent.Unpack32ToHostOrder(0) != 0)
                {
                    throw new InvalidDataException("Not a valid video file");
                }

                fileStream.Seek(METADATA_LENGTH_OFFSET, SeekOrigin.End);

                fileStream.Read(byteContent, 0, METADATA_LENGTH);

                long offset = byteContent.Unpack64ToHostOrder();

                // The XML lies between the stored offset and the 12-byte trailer.
                long metadataLength = fileinfo.Length - (-METADATA_LENGTH_OFFSET) - offset;

                if (metadataLength <= 0)
                {
                    throw new InvalidDataException("Not a valid video file");
                }

                byte[] byteXML = new byte[metadataLength];

                fileStream.Seek(offset, SeekOrigin.Begin);
                fileStream.Read(byteXML, 0, (int)metadataLength);

                // Read with the same ISO-8859-1 code page that AppendMetadatToFile writes.
                string xmlString = Encoding.GetEncoding(28591).GetString(byteXML);

                return xmlString;
            }
        }

        /// <summary>
        /// The recorded offset is the file length before writing, which is exactly where the XML
        /// will start. If this is called again, the new trailer points past the old one, so only
        /// the newest XML is read back.
        /// </summary>
        public static void AppendMetadatToFile(FileInfo fileinfo, string metadata)
        {
            long offset;

            // Get current length of file
            using (FileStream fileStream = fileinfo.OpenRead())
            {
                offset = fileStream.Seek(0, SeekOrigin.End);
            }

            byte[] xmlBytes = Encoding.GetEncoding(28591).GetBytes(metadata);
            byte[] offsetBytes = offset.Pack64ToNetworkOrder();
            byte[] nBytes = 0.Pack32ToNetworkOrder();

            using (FileStream fileStream = fileinfo.OpenWrite())
            {
                // Append meta data to end of file

                fileStream.Seek(0, SeekOrigin.End);

                // Token XML 
                fileStream.Write(xmlBytes, 0, xmlBytes.Length);

                // offset to start of token XML
                fileStream.Write(offsetBytes, 0, offsetBytes.Length);

                // n - always 0, last 4 bytes of the file
                fileStream.Write(nBytes, 0, nBytes.Length);
            }
        }

        /// <summary>
        /// Returns "OK", "File does not exist", or the exception message instead of throwing. The
        /// auth argument is not used in this body.
        /// </summary>
        public static string DeleteVideoFile(CYREVOAuth auth, string directory, string fileName)
        {
            string errString = "OK";

            try
            {
                string fullPath = Path.GetFullPath(string.Format(@"{0}\{1}", directory, fileName));
                string basePath = Path.GetFullPath(string.Format(@"{0}\", directory));
                // A trailing separator stops a sibling such as "videos2" from passing the prefix
                // test for "videos".
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }

                FileInfo finfo = new FileInfo(fullPath);
                // The resolved path must lie under the directory (compared case-insensitively) and
                // the file must exist; otherwise nothing is deleted.
                if (fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && finfo.Exists)
                {
                    finfo.Delete();
                }
                else
                {
                    errString = "File does not exist";
                }
            }
            catch (Exception ex)
            {
                errString = ex.Message;
            }

            return errString;
        }

        public static string GetNameWithoutExtension(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// Deletes only top-level *.wmv files. A null, empty or missing directory is ignored.
        /// </summary>
        public static void DeleteVideoFiles(string directory)
        {
            if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
            {
                string[] filter = { "*.wmv" };

                string[] files = Directory.GetFiles(directory, filter[0]);

                foreach (string fname in files)
                {
                    File.Delete(fname);
                }
            }
        }

        /// <summary>
        /// Applying the same hash and length again through UnDRMVideoFile restores the bytes,
        /// because XOR is its own inverse.
        /// </summary>
        public static void DRMVideoFile(string filePath, byte[] hash, long length)
        {
            AddRemoveDRMToVideoFile(filePath, hash, length, true);
        }

        public static void UnDRMVideoFile(string filePath, byte[] hash, long length)
        {
            AddRemoveDRMToVideoFile(filePath, hash, length, false);
       }

        /// <summary>
        /// Returns null instead of throwing for any failure, including a missing file or a missing
        /// trailer.
        /// </summary>
        public static string GetBRILEROVideoFileMetaData(string filePath)
        {
            string xmlString = null;

            try
            {
                FileInfo finfo = new FileInfo(filePath);

                xmlString = ExtractMetadatFromFile(finfo);
            }
            catch (Exception)
            {
                xmlString = null;
            }

            return xmlString;
        }

        /// <summary>
        /// If the file is shorter than 8 bytes, the unread buffer bytes stay zero, so the check
        /// returns false.
        /// </summary>
        public static bool ValidateMP4VideoFile(string filePath)
        {
            FileInfo finfo = new FileInfo(filePath);

            using (FileStream fileStream = finfo.OpenRead())
            {
                byte[] header = new byte[4];

                fileStream.Seek(ftypOFFSET, SeekOrigin.Begin);

                fileStream.Read(header, 0, 4);

                if (header[0] != 'f' || header[1] != 't' || header[2] != 'y' || header[3] != 'p')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The stored metadata offset equals the byte count of the original content before the XML.
        /// </summary>
        private static long GetFileLengthExcludingMetadata(FileInfo fileinfo)
        {
            byte[] byteContent = new byte[MAX_BUFFER_SIZE];

            using (FileStream fileStream = fileinfo.OpenRead())
            {
                fileStream.Seek(N_OFFSET, SeekOrigin.End);

                fileStream.Read(byteContent, 0, N_LENGTH);

                if (byteContent.Unpack32ToHostOrder(0) != 0)
                {
                    throw new InvalidDataException("Not a valid video file");
                }

                fileStream.Seek(METADATA_LENGTH_OFFSET, SeekOrigin.End);

                fileStream.Read(byteContent, 0, METADATA_LENGTH);

                long offset = byteContent.Unpack64ToHostOrder();

                return offset;
            }
        }

        /// <summary>
        /// A scrambled file no longer shows "ftyp", so scrambling is allowed only on a valid MP4
        /// and unscrambling only on one that is not. This prevents double application in either
        /// direction.
        /// </summary>
        private static void AddRemoveDRMToVideoFile(string filePath, byte[] hash, long length, bool addDRM)
        {
            bool isMP4 = ValidateMP4VideoFile(filePath);

            // Validate video file
            if ((addDRM && isMP4) || (!addDRM && !isMP4))
            {
                FileInfo finfo = new FileInfo(filePath);

                long actualLength = GetFileLengthExcludingMetadata(finfo);

                // Clamping keeps the XOR out of the XML and trailer. For example, a request of
                // 5000 bytes on 1000 bytes of content becomes 1000.
                if (actualLength < length)
                {
                    length = actualLength;
                }

                HashFile(finfo, hash, length);
            }
            else
            {
                if (addDRM)
                {
                    throw new InvalidDataException("Not a valid video file");
                }
                else
                {
                    throw new InvalidDataException("Attemp to remove DRM from a valid video file");
                }
            }
        }

        /// <summary>
        /// XORs the first length bytes block by block, restarting the key at each block. With a
        /// 16-byte hash and length 40, blocks of 16, 16 and 8 bytes are written, and the last uses
        /// hash[0..7].
        /// </summary>
        private static void HashFile(FileInfo fileInfo, byte[] hash, long length)
        {
            using (FileStream fs = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite))
            {
                long offset = 0;
                long hashLength = hash.Length;

                byte[] fileContent = new byte[hashLength];

                while (length > 0)
                {
                    fs.Seek(offset, SeekOrigin.Begin);

                    long toRW = (length > hashLength) ? hashLength : length;

                    fs.Read(fileContent, 0, (int)toRW);

                    for (int i = 0; i < toRW; i++)
                    {
                        fileContent[i] ^= hash[i];
                    }

                    // Reading advanced the position, so it must return to the block start before
                    // overwriting in place.
                    fs.Seek(offset, SeekOrigin.Begin);
                    fs.Write(fileContent, 0, (int)toRW);

                    offset += hashLength;
                    length -= toRW;
                }
            }
        }
 
    }
}
