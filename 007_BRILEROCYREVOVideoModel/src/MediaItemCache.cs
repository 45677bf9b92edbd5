/*
 * Keeps an in-memory index of queue items and whether each item's .mp4 exists in the current
 * user's video directory. Records live in a dictionary keyed by the item's output file name.
 * UpdateCache reconciles a record with the disk, and RemoveFromCacheAndDisk drops both the record
 * and the file. MediaItemCacheFactory returns one shared instance created on the first call, while
 * the public constructor gives an independent one.
 */
using System.Collections.Generic;
using System.IO;

using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOVideoModel
{
    public class CacheRecord
    {
        public IVideoQueueItem QueueItem { get; set; }
        public bool ExistsOnDisk { get; set; }

        /// <summary>
        /// AddNewEntry sets this to 0 whenever it creates a record; nothing else in this class
        /// changes it.
        /// </summary>
        public int DownloadAttempt { get; set; }

        public CacheRecord (IVideoQueueItem queueItem)
        {
            QueueItem = queueItem;
        }

    }

    public class MediaItemCache : IMediaItemCache
    {
        private Dictionary<string, CacheRecord> _dictionary;
        private static MediaItemCache _mediaItemCache = null;

        public MediaItemCache()
        {
            _dictionary = new Dictionary<string, CacheRecord>();
        }

        public static IMediaItemCache MediaItemCacheFactory()
        {
            if (_mediaItemCache == null)
            {
                _mediaItemCache = new MediaItemCache();
            }
            return _mediaItemCache;
        }

        
        /// <summary>
        /// If the file is present, an existing record is marked as on disk, or a new on-disk record
        /// is added. If the file is missing and the record was marked on disk, the record is
        /// replaced by a fresh one with ExistsOnDisk false and DownloadAttempt 0. If the file is
        /// missing and the record was not on disk, it is returned unchanged, so a DownloadAttempt
        /// of 2 stays 2. With no record, a new off-disk record is added.
        /// </summary>
        public CacheRecord UpdateCache(IVideoQueueItem videoItem, CYREVOConfiguration cyrevoConfiguration)
        {
            CacheRecord rec;

            string fileLocation = GetFileLocation(videoItem, cyrevoConfiguration);
            fileLocation = Path.Combine(cyrevoConfiguration.CYREVOVideoDirectoryCurrentUser, fileLocation);

            if (System.IO.File.Exists(fileLocation))
            {
                rec = GetItem(videoItem.GetOutputFileName());

                if (rec == null)
                {
                    rec = AddNewEntry(videoItem, true);
                }
                else
                {
                    rec.ExistsOnDisk = true;
                }
            }
            else
            {
                // delete cache entry
                rec = GetItem(videoItem.GetOutputFileName());

                // check to see if we expect file to exist
                if (rec != null)
                {
                    // we expect the file to exist
                    if (rec.ExistsOnDisk)
                    {
                        // delete cached record
                        RemoveItem(rec);

                        rec = AddNewEntry(videoItem, false);
                    }
                }
                else
                {
                    rec = AddNewEntry(videoItem, false);
                }



            }
            return rec;
        }

        public CacheRecord GetCache(IVideoQueueItem videoItem)
        {
            return GetItem(videoItem.GetOutputFileName());
        }

        /// <summary>
        /// The uuid is looked up as a dictionary key, so a record is found only when the uuid
        /// equals an item's output file name.
        /// </summary>
        public CacheRecord GetRecordFromUUID(string uuid) 
        {
            return GetItem(uuid);
        }

        /// <summary>
        /// Adds the record with ExistsOnDisk true. Dictionary.Add throws ArgumentException if a
        /// record for the same output file name already exists.
        /// </summary>
        public void AddDiskCacheRecord(CacheRecord cacheRecord)
        {
            AddNewEntry(cacheRecord.QueueItem, true);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// The record is removed first, which does nothing when it is absent. File.Delete can still
        /// throw afterwards, for example when the file is in use, leaving the record gone but the
        /// file present.
        /// </summary>
        public void RemoveFromCacheAndDisk(CacheRecord cacheRecord, CYREVOConfiguration cyrevoConfiguration)
        {
            RemoveItem(cacheRecord);

            string fileLocation = GetFileLocation(cacheRecord, cyrevoConfiguration);

            if (System.IO.File.Exists(fileLocation))
            {
                System.IO.File.Delete(fileLocation);
            }
        }

        public string GetFileLocation(CacheRecord cacheRecord, CYREVOConfiguration cyrevoConfiguration)
        {
            return GetFileLocation(cacheRecord.QueueItem, cyrevoConfiguration);

        }

       
        /// <summary>
        /// Appends .mp4 and places the name in the current user's video directory: output name
        /// "abc" with directory "videos" gives "videos\abc.mp4" on Windows.
        /// </summary>
        private string GetFileLocation(IVideoQueueItem queueItem, CYREVOConfiguration cyrevoConfiguration)
        {
            string fileLocation = queueItem.GetOutputFileName() + ".mp4";

            fileLocation = Path.Combine(cyrevoConfiguration.CYREVOVideoDirectoryCurrentUser, fileLocation);

            return fileLocation;
        }



        /// <summary>
        /// Returns null for a missing key; a null key throws from the dictionary.
        /// </summary>
        private CacheRecord GetItem(string key)
        {
            if (_dictionary.ContainsKey(key))
            {
                return _dictionary[key];
            }
            return null;
        }

        private CacheRecord AddNewEntry(IVideoQueueItem queueItem, bool existsOnDisk)
        {
            var rec = new CacheRecord(queueItem);

            rec.ExistsOnDisk = existsOnDisk;
            rec.DownloadAttempt = 0;

            _dictionary.Add(queueItem.GetOutputFileName(), rec);

            return rec;

        }



        private void RemoveItem(CacheRecord cacheRecord)
        {
            _dictionary.Remove(cacheRecord.QueueItem.GetOutputFileName());
        }



    }
}
