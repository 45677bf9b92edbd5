/*
 * Opens a local file for sending from a given byte offset. OpenFile must run first, both to create
 * FileStream and to let FileLength report a real size; CloseFile releases the stream.
 */
using System.IO;

using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOFileIO
{
    public class SendFile
    {
        private FileInfo _fileInfo;
        private string _fullFileName;
        private long _offset;

        #region Properties

        public FileStream FileStream { get; set; }

        #endregion

        #region Constructor

        public SendFile(string fullFileName, long offset)
        {
            this._fullFileName = fullFileName;
            this._offset = offset;
        }

        #endregion

        /// <summary>
        /// Returns FileDoesNotExist without opening anything when the path is missing. Otherwise
        /// the stream is positioned at the requested offset, so sending resumes there.
        /// </summary>
        public CYREVOErrorCode OpenFile()
        {
            CYREVOErrorCode status = CYREVOErrorCode.FileOk;

            _fileInfo = new FileInfo(_fullFileName);

            if (_fileInfo.Exists)
            {
                FileStream = _fileInfo.OpenRead();
                FileStream.Seek(_offset, SeekOrigin.Begin);
            }
            else
            {
                status = CYREVOErrorCode.FileDoesNotExist;
            }

            return status;
        }

        public void CloseFile()
        {
            if (FileStream != null)
            {  
                FileStream.Close();
                FileStream = null;
            }
        }

        /// <summary>
        /// Returns 0 until OpenFile has run, because _fileInfo is only set there.
        /// </summary>
        public long FileLength()
        {
            return _fileInfo == null ? 0 : _fileInfo.Length;
        }
    }
}
