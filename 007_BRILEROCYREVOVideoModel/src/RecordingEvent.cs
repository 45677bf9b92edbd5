/*
 * Tracks one recording attempt for a queued video. The two-argument constructor stamps the start
 * time and keeps the queue item. CloseEvent stamps the end time, sets the error code and its text,
 * writes one tab-separated line through the history logger, and then drops the queue item.
 * GetRecordingHistory reads that history file back. Each line with at least eight fields becomes
 * an event whose file name, title and URL come from the text rather than from a queue item.
 */
using System;
using System.IO;
using System.Collections.Generic;
using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOVideoModel
{
    public class RecordingEvent
    {
        /// <summary>
        /// Eight matches the number of tab-separated fields LogEvent writes; GetRecordingHistory
        /// skips lines with fewer.
        /// </summary>
        private const int _fieldCount = 8;
        private DateTime _startTime;
        private IVideoQueueItem _queueItem;
        private IDDTLogger _eventLogger;

        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }

            private set
            {
                _startTime = value;
            }
        }

        /// <summary>
        /// The recording start and end times are reached only through the Get/Set methods below;
        /// they are neither logged nor read back from history.
        /// </summary>
        private DateTime _startRecordingTime;
        private DateTime _endRecordingTime;
        private DateTime _endTime;

        public DateTime EndTime
        {
            get
            {
                return _endTime;
            }

            private set
            {
                _endTime = value;
            }
        }


        public CYREVORecordingErrorCode ErrorCode { get; set; }
        public string ErrorDesc { get; set; }
        public int Attempt { get; set; }
        public string FileName { get; set; }
        public string DisplayTitle { get; set; }
        public string URL { get; set; }


        public DateTime GetStartRecordingTime()
        {
            return _startRecordingTime;
        }

        public void SetStartRecordingTime(DateTime value)
        {
            _startRecordingTime = value;
        }

        public DateTime GetEndRecordingTime()
        {
            return _endRecordingTime;
        }

        public void SetEndRecordingTime(DateTime value)
        {
            _endRecordingTime = value;
        }
        

        public RecordingEvent()
        {
            Initialize();
        }

        public RecordingEvent(IVideoQueueItem queueItem, int attemptNo)
        {
            Initialize();

            this._startTime = System.DateTime.Now;
            this._queueItem = queueItem;
            this.Attempt = attemptNo;
        }

        /// <summary>
        /// Fields are written in the same order GetRecordingHistory parses them. The URL is looked
        /// up with Attempt - 1, so attempt 1 reads index 0. Without a logger nothing is written.
        /// </summary>
        private void LogEvent()
        {
            string eventString = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                _startTime.ToString("yyyy-MM-dd HH:mm:ss"),
                _endTime.ToString("yyyy-MM-dd HH:mm:ss"),
                (int)ErrorCode,
                ErrorDesc,
                Attempt,
                _queueItem.GetOutputFileName(),
                _queueItem.GetDisplayTitle(),
                _queueItem.GetUrl(Attempt - 1));
            if(_eventLogger != null)
                _eventLogger.Info(eventString);
        }

        public void CloseEvent(CYREVORecordingErrorCode ec)
        {
            _endTime = DateTime.Now;
            ErrorCode = ec;
            ErrorDesc = CYREVOErrorUtilities.ErrorCodeToString(ErrorCode);
            
            
            // The logger is fetched only here, so events built from history never hold one.
            _eventLogger = HistoryLogger.GetLogger();
            LogEvent();
            // Releases the queue item once its file name, title and URL are in the log line.
            _queueItem = null;
        }

        public static List<RecordingEvent> GetRecordingHistory()
        {
            List<RecordingEvent> result = new List<RecordingEvent>();

            string filePath = BRILERO.CYREVOUtilities.HistoryLogger.GetFilePath();
            if(File.Exists(filePath))
            {
                using(StreamReader sr = File.OpenText(filePath))
                {
                    string line = null;
                    while((line = sr.ReadLine()) != null)
                    {
                        string[] lineData = line.Split('\t');
                        // Lines with fewer than eight fields are skipped, and any fields past the
                        // eighth are ignored.
                        if(lineData != null && lineData.Length >= _fieldCount)
                        {
                            RecordingEvent e = new RecordingEvent();
                            // Times come back from the "yyyy-MM-dd HH:mm:ss" text LogEvent wrote,
                            // so any fraction of a second is lost.
                            e.StartTime = DateTime.Parse(lineData[0]);
                            e.EndTime = DateTime.Parse(lineData[1]);
                            e.ErrorCode = (CYREVORecordingErrorCode)Convert.ToInt32(lineData[2]);
                            e.ErrorDesc = lineData[3];
                            e.Attempt = Convert.ToInt32(lineData[4]);
                            e.FileName = lineData[5];
                            e.DisplayTitle = lineData[6];
                            e.URL = lineData[7];
                            result.Add(e);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Both constructors start with an empty description and the Unknown code until CloseEvent
        /// sets them.
        /// </summary>
        private void Initialize()
        {
            ErrorDesc = "";
            ErrorCode = CYREVORecordingErrorCode.Unknown;
        }
    }
}
