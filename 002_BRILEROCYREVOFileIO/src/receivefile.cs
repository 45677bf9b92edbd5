/*
 * Prepares a local file to receive incoming data and supports resuming. OpenReceiveFile decides
 * whether to start fresh or continue after existing bytes. It exposes that start point as Offset,
 * and the stream stays open until CloseReceiveFile.
 */
using System.IO;

using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOFileIO
{
    public class ReceiveFile
    {
        private string _fullFileName;
        private long _fileLength;

        #region Properties

        public FileInfo FileInfo { get; set; }

        public FileStream FileStream { get; set; }

        public string ServerFileName { get; set; }

        public long Offset { get; set; }

        #endregion

        #region Constructor

        public ReceiveFile(string fullFileName, string serverFileName, long fileLength)
        {
            this._fullFileName = fullFileName;
            this._fileLength = fileLength;
            this.ServerFileName = serverFileName;
        }

        #endregion

        /// <summary>
        /// A missing file is created empty. A partial file shorter than the expected length is
        /// reopened with Offset at its current end for resuming. A file that is already full length
        /// or longer is truncated and restarted at 0.
        /// </summary>
        public void OpenReceiveFile()
        {
            FileStream = null;
            Offset = 0;

            FileInfo fileInfo = new FileInfo(this._fullFileName);

            if (!fileInfo.Exists)
            {
                FileStream = fileInfo.Create();
            }
            else if (fileInfo.Length < this._fileLength)
            {
                FileStream = fileInfo.OpenWrite();
                Offset = FileStream.Seek(0, SeekOrigin.End);
            }
            else
            {
                FileStream = fileInfo.Create();
            }
        }

        /// <summary>
        /// Safe to call repeatedly; later calls do nothing once the stream is cleared.
        /// </summary>
        public void CloseReceiveFile()
        {
            if (FileStream != null)
            {
                FileStream.Close();
                FileStream = null;
            }
        }
    }
}
