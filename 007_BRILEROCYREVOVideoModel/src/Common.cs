/*
 * Declares shared model types: integer point and size structs, the cache contract that
 * MediaItemCache implements, and the UI contract the model calls. That UI contract covers the
 * recording size and position, UI-thread checks and invocation, error messages, a
 * recording-rectangle form and a credentials prompt.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using BRILERO.Preferences;
using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOUtilities;
using BRILERO.CYREVOFileIO;

namespace BRILERO.CYREVOVideoModel
{
    public struct BRILEROPoint
    {
        public int X;
        public int Y;
    }

    public struct BRILEROSize
    {
        public int Width;
        public int Height;
    }


    //**********************************************************

    public interface IMediaItemCache
    {
        /// <summary>
        /// MediaItemCache keys its records by the queue item's output file name. This call
        /// reconciles the record with whether that item's .mp4 exists on disk.
        /// </summary>
        CacheRecord UpdateCache(IVideoQueueItem videoItem, CYREVOConfiguration cyrevoConfiguration);
        CacheRecord GetCache(IVideoQueueItem videoItem);
        CacheRecord GetRecordFromUUID(string uuid);
        void AddDiskCacheRecord(CacheRecord cacheRecord);
        void Clear();
        void RemoveFromCacheAndDisk(CacheRecord cacheRecord, CYREVOConfiguration cyrevoConfiguration);
        string GetFileLocation(CacheRecord cacheRecord, CYREVOConfiguration cyrevoConfiguration);
    }

    //***********************************************************
    
    public interface IUIServices
    {
        BRILEROSize GetRecordingSize();
        BRILEROPoint GetScreenRecordingPoint();
        Boolean UIInvokeRequired();
        void UIErrorMessage(string errorMessage);
        Object UIInvoke2(Delegate fn, object[] parameters);
        IntPtr GetHwnd();
        Form CreatRecordingRectangleForm();
        /// <summary>
        /// The bool result reports whether credentials were obtained; the values come back through
        /// the out parameters.
        /// </summary>
        bool GetLogInCredentials(out string userId, out string password);

    }
    public delegate void UIFunction (object o1, object o2);

    
}
