/*
 * Keeps a process-wide list of recorded files that still need DRM applied, and applies it once
 * each file can be opened. Files are registered by path, along with the uid and uuid used to build
 * the hash pattern. Each CheckReDRM pass tries exclusive read-write access to every file. It
 * applies the pattern to files that validate as MP4, then drops every file it could open from the
 * list, whether or not it was processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BRILERO.CYREVOFileIO;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOVideoModel
{
    public class DRMFileWatcher
    {
        private static DRMFileWatcher _drmFileWatcher;
        private struct DRMInfo
        {
            public string filePath;
            public string uid;
            public string uuid;
        }
        Dictionary<string, DRMInfo> _filesToDRMDictionary;

        private DRMFileWatcher()
        {
            _filesToDRMDictionary = new Dictionary<string, DRMInfo>();
        }

        /// <summary>
        /// Creates the single shared instance on the first call and returns that same instance
        /// afterwards.
        /// </summary>
        public static DRMFileWatcher GetInstance()
        {
            if (_drmFileWatcher == null)
            {
                _drmFileWatcher = new DRMFileWatcher();
            }
            return _drmFileWatcher;
        }

        public void AddDRMToWatcher(string filePath, string uid, string uuid)
        {
            DRMInfo drm = new DRMInfo();
            drm.filePath = filePath;
            drm.uid = uid;
            drm.uuid = uuid;

            DRMInfo check;
            // The path is the key and the first registration wins: a second call for the same path
            // keeps the original uid and uuid.
            if (!_filesToDRMDictionary.TryGetValue(drm.filePath, out check))
            {
                _filesToDRMDictionary.Add(filePath, drm);
            }

        }

        // Call CheckReDRM to see if any of the files have been renamed back to a video file
        public void CheckReDRM()
        {
            try
            {
                if (_filesToDRMDictionary.Count > 0)
                {
                    List<DRMInfo> removeVideos = new List<DRMInfo>();
                    foreach (DRMInfo drmInfo in _filesToDRMDictionary.Values)
                    {
                        // A file still held open elsewhere fails this check and stays in the
                        // dictionary for a later pass. Any exception thrown during the pass ends
                        // it silently before anything is removed.
                        if (CanAccessFile(drmInfo))
                        {
                            if (FileIO.ValidateMP4VideoFile(drmInfo.filePath))
                            {
                                byte[] pattern = DRM.CreateHashPattern(drmInfo.uid, drmInfo.uuid);
                                FileIO.DRMVideoFile(drmInfo.filePath, pattern, DRM.EncrypyLength);
                            }
                            removeVideos.Add(drmInfo);
                        }
                    }
                    // Removal waits until after the enumeration, because changing a Dictionary
                    // while enumerating its values throws.
                    if (removeVideos.Count > 0)
                    {
                        foreach (DRMInfo removeMe in removeVideos)
                        {
                            _filesToDRMDictionary.Remove(removeMe.filePath);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private bool CanAccessFile(DRMInfo drmInfo)
        {
            bool foundAccess = false;
            try
            {
                using (FileStream stream = File.Open(drmInfo.filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    foundAccess = true;
                }
            }
            catch (Exception)
            {
                foundAccess = false;
            }
            return foundAccess;
        }
    }
}
