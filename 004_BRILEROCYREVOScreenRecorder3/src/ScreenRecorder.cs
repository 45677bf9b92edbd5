/*
 * Runs one timed screen recording and reports its outcome as encoded result lines on standard
 * output. Record connects to a named pipe and starts a one-byte asynchronous read, optionally
 * redirects audio to an echo device, and starts the capturer. It then polls once a second until
 * the duration elapses or _running is cleared by the pipe callback or by a capture failure.
 * _running and _exitCode are shared between the polling thread and the pipe callback. After the
 * loop the capturer is stopped, the result lines chosen by _exitCode are written, and the finally
 * block releases the audio redirect and the pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using BytescoutScreenCapturingLib;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOScreenRecorder3 {
    internal class ScreenRecorder {
        /// <summary>
        /// Copied from the parameters in Record and compared against wall-clock seconds elapsed
        /// since startTime.
        /// </summary>
        private int _recordDurationInSeconds;
        private readonly IDDTLogger _appLogger;
        /// <summary>
        /// Created in RecordVideo; stopped and set to null by ScreenCaptureCleanup.
        /// </summary>
        private Capturer _capturer;
        /// <summary>
        /// Read by the polling loop without the lock, so volatile lets it see clears made by the
        /// callback thread.
        /// </summary>
        private volatile bool _running;
        /// <summary>
        /// Written by both the recording thread and the pipe read callback; -2 set by a Cancel
        /// command selects the Cancel result after the wait loop. The callback sets it under
        /// _sync and only while recording runs, so it cannot change once the loop has ended.
        /// </summary>
        private int _exitCode;
        /// <summary>
        /// Guards the combined change of _exitCode and _running, so the callback's check of
        /// _running and its write of -2 cannot interleave with the loop's timeout.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Set only when RecordVideo fails; passed along in the Error result line.
        /// </summary>
        private Exception _exception;
        /// <summary>
        /// This default is replaced in Record by the parameters' segment duration.
        /// </summary>
        private int _maxSegmentDurationInSeconds = 540;
        private ScreenRecorderParameters _recorderParamerters;
        /// <summary>
        /// Inbound-only client end of the command pipe, opened by InitializeReadPipe and closed by
        /// TerminateReadPipe.
        /// </summary>
        private NamedPipeClientStream _namedPipe;

        public ScreenRecorder(IDDTLogger appLogger, ScreenRecorderParameters recoderParameters) {
            _recorderParamerters = recoderParameters;
            _appLogger = appLogger;
            _exitCode = 0;
            _exception = null;
        }


        /// <summary>
        /// Returns 0 when the duration elapses or a Stop command arrives, -2 after a Cancel while
        /// recording, and -1 when capture setup fails or any step here throws.
        /// </summary>
        public int Record() {
            // Stays zero unless a redirect is started; the finally block stops a redirect only
            // when this is non-zero.
            var hWaveEdnpoint = IntPtr.Zero;
            try
            {
                _recordDurationInSeconds = _recorderParamerters.RecordDurationInSeconds;
                // The start time is taken before the pipe connect and device setup, so that time
                // counts toward the duration. For example, with 60 seconds and a 5-second connect,
                // capture runs for about 55 seconds.
                DateTime startTime = DateTime.Now;

                _maxSegmentDurationInSeconds = _recorderParamerters.SegmentDurationInSeconds;
                _running = true;
                // Connect failures are logged inside InitializeReadPipe and not rethrown, so
                // recording goes on without a command channel.
                InitializeReadPipe(_recorderParamerters.NamedPipeName);

                var waveDefaultName = Win32.GetDefaultWaveOutDevice();
                _appLogger.Info(String.Format("Default output device {0}", waveDefaultName));

                // The echo device is matched by exact name against the output device list, and the
                // matching index is passed to StartRedirect. Without a match, nothing is
                // redirected.
                if (!String.IsNullOrEmpty(_recorderParamerters.AudioEchoDevice)) {
                    var waveDevices = Win32.GetWaveOutDevices();
                    var found = false;

                    for (var i = 0; i < waveDevices.Count; i++) {
                        if (waveDevices[i] == _recorderParamerters.AudioEchoDevice) {
                            _appLogger.Info(String.Format("Sending audio to device {0}. ({1})", i, _recorderParamerters.AudioEchoDevice));
                            hWaveEdnpoint = Win32.StartRedirect(i);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        _appLogger.Info(String.Format("Audio echo device {0} not found)", _recorderParamerters.AudioEchoDevice));
                    }
                }
                else
                {
                    _appLogger.Info("Audio echo is off");
                }
                // RecordVideo does not throw. On failure it sets _exitCode to -1 and clears
                // _running, so the loop below is skipped.
                RecordVideo();
                // Each pass sleeps one second first, so a timeout or pipe command is noticed up to
                // about a second late. With a duration of 10, the loop stops after the pass where
                // elapsed time first reaches 10 seconds.
                while (_running) {
                    Thread.Sleep(1000);
                    if ((DateTime.Now - startTime).TotalSeconds >= _recordDurationInSeconds) {
                        lock (_sync) {
                            _running = false;
                        }
                    }
                }
                // The capturer is stopped before any result line is written.
                ScreenCaptureCleanup();
                // 0 sends Success followed by End; -2 sends Cancel with RecordingCancel; any other
                // value, which is -1 from RecordVideo, sends Error with the stored exception and
                // CaptureEncodeFailure.
                switch(_exitCode) {
                    case 0:
                        SendOuput(new ScreenRecorderResultEventArgs(ScreenRecorderResultEventArgs.ResultType.Success));
                        SendOuput(new ScreenRecorderResultEventArgs(ScreenRecorderResultEventArgs.ResultType.End));
                         break;
                    case -2:
                        SendOuput(new ScreenRecorderResultEventArgs(ScreenRecorderResultEventArgs.ResultType.Cancel,null, CYREVORecordingErrorCode.RecordingCancel));
                        break;
                       default:
                        SendOuput(new ScreenRecorderResultEventArgs(ScreenRecorderResultEventArgs.ResultType.Error, _exception, CYREVORecordingErrorCode.CaptureEncodeFailure));
                        break;
                }
                _appLogger.Info(string.Format("Record() - Exit code {0}", _exitCode));
                // Keeps the process running two seconds after the result lines, before the
                // redirect and pipe are released.
                Thread.Sleep(2000);
            }
            catch(Exception e)
            {
                // Any exception from setup, the loop, cleanup or output sends an Error line with
                // that exception and makes Record return -1.
                _appLogger.Error("BRILERO.CYREVOScreenRecorder -Record - Exception", e);
                SendOuput(new ScreenRecorderResultEventArgs(ScreenRecorderResultEventArgs.ResultType.Error,e,CYREVORecordingErrorCode.CaptureEncodeFailure));
                _running = false;
                _exitCode = -1;
            }
            finally
            {
                // The redirect's error code and message are fetched into a 1000-character buffer
                // and logged before the redirect is stopped.
                if (hWaveEdnpoint != IntPtr.Zero) {
                    StringBuilder strError = new StringBuilder(1000);
                    uint errCode = Win32.RedirectErrorCode(strError);
                    _appLogger.Info(String.Format("Cancelling audio to device {0}. Error code: {1}. Error Message {2}", _recorderParamerters.AudioEchoDevice, errCode, strError.ToString()));
                    Win32.StopRedirect(hWaveEdnpoint);
                }
                TerminateReadPipe();
            }
            return _exitCode;
        }

        private void RecordVideo() {
            try {
                // This raises the priority of Record's own thread, which stays raised through the
                // polling loop.
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                _appLogger.Info("Getting capturer");
                _capturer = new Capturer();
                _appLogger.Info("Got capturer");
                // registration
                _capturer.RegistrationKey = @"YOUR-REGISTRATION-KEY";
                _capturer.RegistrationName = @"registration@example.com";
                _appLogger.Info("Set reg key");

                // Background capture is chosen only when Foreground and IsCustomRecording are both
                // false; either flag selects foreground capture.
                if (!_recorderParamerters.Foreground && !_recorderParamerters.IsCustomRecording) {
                    _appLogger.Info("ok-not catforeground ~ background");
                    _capturer.CapturingType = CaptureAreaType.catBackground;
                }
                else if (_recorderParamerters.Foreground || _recorderParamerters.IsCustomRecording) {
                    _appLogger.Info("ok- catforeground");
                    _capturer.CapturingType = CaptureAreaType.catForeground;
                }
                _appLogger.Info("Set visible window");
                _capturer.WindowToCapture = "BRILERO TV Anytime";
                // Without Foreground, the top moves up 20 pixels, width shrinks by 4 and height by
                // 10, and an odd original loses one more pixel. So 1281×721 becomes 1276×710 and
                // 1280×720 becomes 1276×710, leaving both sides even.
                if (!_recorderParamerters.Foreground) {
                    _capturer.CaptureRectLeft = _recorderParamerters.ScreenRectangle.Left;
                    _capturer.CaptureRectTop = _recorderParamerters.ScreenRectangle.Top - 20;
                    _capturer.CaptureRectWidth = (_recorderParamerters.ScreenRectangle.Width % 2) != 0
                        ? _recorderParamerters.ScreenRectangle.Width - 4 - 1
                        : _recorderParamerters.ScreenRectangle.Width - 4;

                    _capturer.CaptureRectHeight = (_recorderParamerters.ScreenRectangle.Height % 2) != 0
                        ? _recorderParamerters.ScreenRectangle.Height - 10 - 1
                        : _recorderParamerters.ScreenRectangle.Height - 10;


                }
                else {

                    // With Foreground, the origin moves up and left by 4, both sides shrink by 4,
                    // and an odd result loses one more pixel. So a width of 1023 gives 1019, then
                    // 1018.
                    _capturer.CaptureRectLeft = _recorderParamerters.ScreenRectangle.Left - 4;
                    _capturer.CaptureRectTop = _recorderParamerters.ScreenRectangle.Top - 4;
                    _capturer.CaptureRectWidth = ((_recorderParamerters.ScreenRectangle.Width - 4) % 2) != 0
                        ? _recorderParamerters.ScreenRectangle.Width - 4 - 1
                        : _recorderParamerters.ScreenRectangle.Width - 4;

                    _capturer.CaptureRectHeight = ((_recorderParamerters.ScreenRectangle.Height - 4) % 2) != 0
                        ? _recorderParamerters.ScreenRectangle.Height - 4 - 1
                        : _recorderParamerters.ScreenRectangle.Height - 4;
                   
                }
                _appLogger.Info("Set capture dimensions");
                // The output size equals the capture rectangle, so frames are written at their
                // captured size.
                _capturer.OutputWidth = _capturer.CaptureRectWidth;
                _capturer.OutputHeight = _capturer.CaptureRectHeight;
                // The capturer's audio device is replaced only when a name is supplied.
                if (!String.IsNullOrEmpty(_recorderParamerters.AudioInputDevice)) {
                    _capturer.CurrentAudioDeviceName = _recorderParamerters.AudioInputDevice;
                }
                _capturer.CaptureMouseCursor = false;
                _appLogger.Info("Set audio device");

                int bitRateInKbps;
                // A Preset bitrate with value 0 falls back to 1045 kbps; any other value is used
                // as given.
                if (_recorderParamerters.RecorderEncodingBitrate.BrType == CYREVOConfiguration.Bitrate.BitrateType.Preset) {
                    if (_recorderParamerters.RecorderEncodingBitrate.BrValue == 0) {
                        bitRateInKbps = 1045;
                    }
                    else {
                        bitRateInKbps = _recorderParamerters.RecorderEncodingBitrate.BrValue;
                    }
                }
                else {
                    bitRateInKbps = _recorderParamerters.RecorderEncodingBitrate.BrValue;

                }
                _appLogger.Info("Set bit rate");
                // Converted from kbps to bits per second: 1045 becomes 1,045,000.
                _capturer.WMVVideoBitrate = bitRateInKbps * 1000;
                // Frame rate and codec are fixed here; the FrameRate parameter appears only in the
                // log line below.
                _capturer.FPS = 23.976f;
                _capturer.CurrentWMVVideoCodecName = "Windows Media Video 9";
                // The output path is the user directory and file name joined with a backslash.
                _capturer.OutputFileName = String.Format(@"{0}\{1}", _recorderParamerters.CurrentUserDirectory,
                    _recorderParamerters.OutputFilename);
                _appLogger.Info(String.Format("Remaining time (seconds): {0}. FrameRate: {1}. Bitrate: {2}(kbps) File: {3}",
                    _recordDurationInSeconds, _recorderParamerters.FrameRate,
                    bitRateInKbps, _capturer.OutputFileName));

                _capturer.Run();
            }
            catch (Exception ex) {
                _appLogger.Error("RecordVideo() - ERROR", ex);
                _exception = ex;
                // _exitCode and _running are changed together under the lock, so the callback
                // never sees one without the other.
                lock (_sync) {
                    _exitCode = -1;
                    _running = false;
                }
            }
        }

        /// <summary>
        /// The null check and reset make a second call do nothing, and the call also does nothing
        /// when the capturer was never created.
        /// </summary>
        private void ScreenCaptureCleanup() {
            if (_capturer != null) {
                _capturer.Stop();
                _capturer = null;
            }
        }

        /// <summary>
        /// Each result is encoded once, then logged and written as a single line to standard
        /// output.
        /// </summary>
        private void SendOuput(ScreenRecorderResultEventArgs args) {
            var encodedArgs = args.EncodeToConsole();
            _appLogger.Info(encodedArgs);
            Console.WriteLine(encodedArgs);
        }

        private void InitializeReadPipe(string pipeName) {
            try {
                var sendMessage = new byte[1000];
                _appLogger.Info("Connecting to named pipe");
                // "." selects the local machine. Connect without a timeout blocks until the pipe
                // server accepts.
                _namedPipe = new NamedPipeClientStream(".", pipeName, PipeDirection.In);
                _namedPipe.Connect();
                _appLogger.Info("Connected to named pipe");

                // Only one byte is requested, and the callback never issues another read, so only
                // the first command sent over the pipe is acted on.
                _namedPipe.BeginRead(sendMessage, 0, 1, new AsyncCallback(ReadAsyncCallback),
                    new RecordAsyncInfo(sendMessage, _namedPipe));
            }
            catch (Exception ex) {
                _appLogger.Error("InitializeReadPipe - Exception", ex);
            }
        }

        private void TerminateReadPipe() {
            try {
                _appLogger.Info("Terminating Named Pipe ");
                // Does nothing when the pipe was never opened or has already been released.
                if (_namedPipe != null) {
                    _namedPipe.Close();
                    _namedPipe.Dispose();
                    _namedPipe = null;
                }
            }
            catch (Exception ex) {
                _appLogger.Error("TerminateReadPipe - Exception", ex);
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread once the single-byte read completes or fails. The command
        /// is the first byte of the shared buffer, cast to ScreenRecorderCommands.
        /// </summary>
        private void ReadAsyncCallback(IAsyncResult ar) {
            var info = ar.AsyncState as RecordAsyncInfo;
            try {
                info.MyStream.EndRead(ar);
                var action = (ScreenRecorderCommands)info.ByteArray[0];
                lock (_sync) {
                    // Cancel takes effect only while recording runs. Stop clears _running without
                    // touching the exit code, so the run still ends with Success and End.
                    if (action == ScreenRecorderCommands.Cancel && _running) {
                        _appLogger.Info("ScreenRecorder - Recording Cancelled");
                        _exitCode = -2;
                        _running = false;
                    } else if (action == ScreenRecorderCommands.Stop) {
                        _appLogger.Info("ScreenRecorder - Recording Stopped: End of video detected/Video location changed");
                        _running = false;
                    }
                }
            }
            catch (Exception ex) {
                _appLogger.Error("ScreenRecorder.ReadAsyncCallback - Exception", ex);
                // A failed read closes the pipe stream; TerminateReadPipe later closes it again
                // through _namedPipe.
                info.MyStream.Close();
            }
        }
    }
}
