/*
 * Detects the end of playback by capturing a screen region at intervals and comparing consecutive
 * frames. Start runs a blocking loop that keeps the two most recent captures. When RecordRectangle
 * finds no difference between them, the loop raises EndOfVideoMonitorEvent with Detected.
 * Signalling the shared AutoResetEvent stops the loop with Aborted, and any exception stops it
 * with Failed. Handlers run synchronously on the thread that called Start.
 */
using BRILERO.CYREVOGraphics;
using BRILERO.CYREVOUtilities;
using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
namespace BRILERO.CYREVOVideoModel
{
    public class VideoMonitorResult : EventArgs
    {
        public VideoMonitorResult(ResultType result)
        {
            this.Result = result;
        }

        public ResultType Result { get; set; }

        public enum ResultType
        {
            Detected = 0,
            Aborted = 1,
            Failed = 2
        }
    }

    public class EndOfVideoMonitor
    {
        public delegate void EndOfVideoMonitorHandler(EndOfVideoMonitor sender, VideoMonitorResult e);
        public event EndOfVideoMonitorHandler EndOfVideoMonitorEvent;

        int _timerIntervalInSeconds;
        int _startDelayInSeconds;
        IDDTLogger _appLogger;
        Bitmap _bitmapPrevious;
        Bitmap _bitmapCurrent;
        IntPtr _hWnd;
        AutoResetEvent _waitEvent;
        Rectangle _screenRectangle;
        int _passCount;
        Size _screenSize;
        Point _screenPt;

        public EndOfVideoMonitor(IDDTLogger appLogger, IntPtr hwnd, AutoResetEvent waitEvent, Rectangle screenRectangle, int timerIntervalInSeconds, int startDelayInSeconds)
        {
            _timerIntervalInSeconds = timerIntervalInSeconds;
            _hWnd = hwnd;
            _startDelayInSeconds = startDelayInSeconds;
            _waitEvent = waitEvent;
            _appLogger = appLogger;

            _bitmapPrevious = null;
            _bitmapCurrent = null;
            _screenRectangle = screenRectangle;
            _screenSize = _screenRectangle.Size;
            _screenPt = new Point(_screenRectangle.X, _screenRectangle.Y);
            _passCount = 0;
        }

        public void Start()
        {
            LogInfo("EndOfVideoMonitor Thread Started");

            // Start looking for end of video after delay after host start recording
            int startingInterval = _startDelayInSeconds * 1000;
            ScreenCapture cap = new ScreenCapture();

            // The first wait is the start delay; every later pass waits 10 seconds. Example: a
            // 30-second delay gives the first capture at 30 s and the first comparison at 40 s.
            while (true)
            {
                // WaitOne returns true only when the event is signalled before the timeout, which
                // is how a caller cancels the monitor. On a timeout it returns false and a capture
                // follows.
                bool checkTimer = _waitEvent.WaitOne(startingInterval);
                if (checkTimer)
                {
                    Notify(new VideoMonitorResult(VideoMonitorResult.ResultType.Aborted));
                    break;
                }

                try
                {
                    // reset starting interval
                    startingInterval = 10000;
                    _passCount++;

                    // get the image of the window that is about to be recorded
                    Image capturedImage = cap.CaptureWindowRect(_hWnd, _screenSize, _screenPt);

                    // create an in memory copy of the image so it can be manipulated
                    Bitmap newImage = new Bitmap(capturedImage);
                    capturedImage.Dispose();

                    // The first capture only seeds _bitmapPrevious. Comparison needs two frames,
                    // so it starts on the second pass.
                    if (_bitmapPrevious == null)
                    {
                        _bitmapPrevious = newImage;
                    }
                    else
                    {
                        if (_bitmapCurrent == null)
                        {
                            _bitmapCurrent = newImage;
                        }
                        else
                        {
                            // shift to bitmap 1
                            _bitmapPrevious.Dispose();
                            // The older frame is disposed before its slot is reused, so at most
                            // two bitmaps are kept between passes.
                            _bitmapPrevious = _bitmapCurrent;
                            _bitmapCurrent = newImage;
                        }
                        RecordRectangle movedRect = new RecordRectangle(_bitmapCurrent, _bitmapPrevious);
                        // Identical consecutive frames mean the picture has stopped changing.
                        // Detection does not end the loop: Detected is raised again on each later
                        // unchanged pass until the event is signalled or an error occurs.
                        if (!movedRect.IsDifferent() || this.TempTrigger)
                        {
                            LogInfo("EndOfVideoMonitor End of Video Detected");
                            Notify(new VideoMonitorResult(VideoMonitorResult.ResultType.Detected));
                        }
                        else
                        {
                            LogInfo("Looking for end of video - " + _passCount.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogError("EndOfVideoMonitor", ex);
                    Notify(new VideoMonitorResult(VideoMonitorResult.ResultType.Failed));
                    break;
                }
            }
            LogInfo("EndOfVideoMonitor Thread Exited");
        }

        private void Notify(VideoMonitorResult result)
        {
            // The null check lets the monitor run with no subscribers.
            if (EndOfVideoMonitorEvent != null)
            {
                EndOfVideoMonitorEvent(this, result);
            }
        }

        private void LogInfo(string message)
        {
            _appLogger.Info(message);
        }

        private void LogError(string message, Exception ex)
        {
            _appLogger.Error(message, ex);
        }

        private bool TempTrigger
        {
            set;
            get;
        }
    }
}
