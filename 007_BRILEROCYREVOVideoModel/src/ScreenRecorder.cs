/*
 * Runs one screen recording in a separate recorder executable and reports its outcome through
 * ScreenCaptureEvent. Start serializes the recording settings into one command-line argument,
 * launches the executable with redirected stdout at realtime priority, and waits for it to connect
 * to an outbound named pipe. A ConsoleReader thread then feeds each stdout line to
 * StatusMessageDecoder, which parses results, raises events and transcodes the file after a
 * completed recording. Meanwhile Start polls the cancel and end events and writes a control byte
 * to the pipe for each, until the process exits. _syncLock coordinates the two threads' use of the
 * pipe.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.IO.Pipes;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using BRILERO.Preferences;

using System.IO;


using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOVideoModel
{
    public class ScreenRecorder
    {
        public delegate void ScreenRecordHandler(ScreenRecorder sender, ScreenRecorderEventArgs e);

        /// <summary>
        /// Raised from the thread running Start when launch fails, and from the console reader
        /// thread for decoded results, so handlers can run on either thread.
        /// </summary>
        public event EventHandler<ScreenRecorderEventArgs> ScreenCaptureEvent;

        private AutoResetEvent _waitCancelledEvent;
        private AutoResetEvent _waitEndedEvent;
        /// <summary>
        /// Created in InvokeDDTaskScheduler. Bytes are written to it and it is closed only under
        /// _syncLock, and TerminateReadPipe sets it to null after closing.
        /// </summary>
        private NamedPipeServerStream _namedPipe;

        private Rectangle _screenRectangle;
        private int _recordDurationInSeconds;

        // cyrevoConfiguration dependent
        private IDDTLogger _appLogger;

        private CYREVOConfiguration _cyrevoConfiguration;

        private Process _screenRecorderProcess;

        /// <summary>
        /// The decoder sets this on an Aborted, Completed or Failed line, just before the pipe is
        /// closed. Once it is true, Start writes no more control bytes.
        /// </summary>
        private bool _screenRecorderProcessFinished;

        private ConsoleReader _consoleReader;
        private Thread _consoleThread;

        public delegate void StatusMessage(string data);

        private string _exeDirectory;

        private object _syncLock;
        bool _running;


        private string _outputFileName;

        private int _threadId;
        /// <summary>
        /// Set when the cancel event fires. TranscodeFile reads it to report a transcode exception
        /// as a cancellation rather than a failure.
        /// </summary>
        private bool _cancelled;

        private bool _keepWmvFile;
        private bool _IsCustomRecording = false;


        public ScreenRecorder(CYREVOConfiguration cyrevoConfiguration,
            AutoResetEvent waitCancelledEvent,
            AutoResetEvent waitEndedEvent,
            string outputFileName,
            Rectangle screenRectangle,
            int recordDurationInSeconds,
            string exeDirectory,
            bool keepWmvFile,
            bool IsCustomRecording)
        {
            _syncLock = new object();

            _screenRectangle = screenRectangle;
            _recordDurationInSeconds = recordDurationInSeconds;
            _cyrevoConfiguration = cyrevoConfiguration;
            _appLogger = _cyrevoConfiguration.AppLogger;
            _outputFileName = outputFileName;

            _waitCancelledEvent = waitCancelledEvent;
            _waitEndedEvent = waitEndedEvent;

            _screenRecorderProcessFinished = false;

            _exeDirectory = exeDirectory;

            _cancelled = false;
            _keepWmvFile = keepWmvFile;
            _IsCustomRecording = IsCustomRecording;
        }

        /// <summary>
        /// Sets whichever event is passed in. Given the cancel or end event handed to the
        /// constructor, Start's loop writes 1 or 2 to the pipe. Because these are auto-reset
        /// events, one wait consumes each Set.
        /// </summary>
        public void Cancel(AutoResetEvent threadEvent)
        {
            threadEvent.Set();
        }

        /// <summary>
        /// Start recorder - call method
        /// </summary>
        public void Start()
        {
            
            // Blocks until the recorder process exits or launch fails, so it is meant to run on
            // its own thread.
            LogInfo("ScreenRecorder Thread Started");

            _threadId = Thread.CurrentThread.ManagedThreadId;

            _running = true;

            ScreenRecorderParameters parameters = new ScreenRecorderParameters();

            parameters.FrameRate = _cyrevoConfiguration.RecorderEncodingFramerate;
            parameters.RawVideoDirectory = _cyrevoConfiguration.CYREVOVideoDirectoryRawVideo;
            parameters.EncodedVideoDirectory = _cyrevoConfiguration.CYREVOVideoDirectoryEncodedWmv;
            parameters.RecordDurationInSeconds = _recordDurationInSeconds;
            parameters.SegmentDurationInSeconds = 540;
            parameters.ScreenRectangle = _screenRectangle;
            parameters.VideoFileNamePrefix = _cyrevoConfiguration.CYREVOVideoFileNamePrefix;
            parameters.RecorderEncodingBitrate = _cyrevoConfiguration.RecorderEncodingBitrate;
            parameters.CurrentUserDirectory = _cyrevoConfiguration.CYREVOVideoDirectoryCurrentUser;
            parameters.AudioEchoDevice = _cyrevoConfiguration.AudioEchoDevice;
            parameters.AudioInputDevice = _cyrevoConfiguration.AudioInputDevice;
            parameters.OutputFilename = _outputFileName;
            // The same name is passed to the child and used for the server end, so the child can
            // find the pipe. The server allows only one instance, so a second recorder running at
            // the same time fails to create its pipe.
            parameters.NamedPipeName = "BRILEROScreenRecorderPipe";
            parameters.Foreground = _cyrevoConfiguration.Foreground;
            parameters.IsCustomRecording = _IsCustomRecording;

            string appName = "BRILERO.CYREVOScreenRecorder.exe";

            // Selects the alternate executable only for the FFMPEG_USER_INTERFACE engine type;
            // every other engine uses the default one.
            if (_cyrevoConfiguration.RecorderEngine == RecorderEngineType.FFMPEG_USER_INTERFACE)
                appName = "BRILERO.CYREVOScreenRecorder3.exe";
            

            // Takes the directory part of the value passed in, so _exeDirectory is expected to be
            // a file path: "bin\run.exe" gives "bin".
            string exepath = Path.GetDirectoryName(_exeDirectory);
            
            exepath = Path.Combine(exepath, appName);

            var parameterString = parameters.SerializeObject();

            _appLogger.Info(string.Format("Starting screen recorder {0}", exepath));

            try
            {
                // Quoted so the whole serialized string reaches the child as one argument even
                // when it contains spaces.
                string arguments = string.Format("\"{0}\"",parameterString);

                InvokeDDTaskScheduler(exepath, arguments, parameters.NamedPipeName);
            }
            catch (Exception e)
            {
                // Reached for a missing executable, a pipe or process start failure, or a child
                // that exits before connecting. Setting _running to false skips the monitor loop,
                // and subscribers get Failed with VideoProcessSpawnException.
                _appLogger.Error("ScreenRecorder.Start Exception", e);

                _running = false;
                
                if (ScreenCaptureEvent != null)
                {
                    ScreenCaptureEvent(this, new ScreenRecorderEventArgs(ScreenRecorderEventArgs.ResultType.Failed, e, CYREVORecordingErrorCode.VideoProcessSpawnException));
                }
            }

            try
            {

                while (_running)
                {
                    // Index 0 is the cancel event and index 1 the end event; if both are set,
                    // WaitAny returns the lower index, so cancel is handled first. A timeout
                    // occurs after 500 ms with no signal, and only then is process exit checked.
                    int waitResult = WaitHandle.WaitAny(new AutoResetEvent[] { _waitCancelledEvent, _waitEndedEvent }, 500);

                    if (waitResult == WaitHandle.WaitTimeout)
                    {
                        // check if spawned process has terminated
                        if (_screenRecorderProcess.HasExited)
                        {
                            // process has terminated.
                            _appLogger.Info(string.Format("Screen recorder {0} has terminated", exepath));

                            _screenRecorderProcess.Dispose();

                            _running = false;
                            
                        }
                    }
                    else if (waitResult == 0) // _waitCancelEvent
                    {
                        _cancelled = true;
                        // The pipe is checked and written under _syncLock, so the console reader
                        // thread cannot close it in between.
                        lock (_syncLock)
                        {
                            if (_namedPipe != null)
                            {
                                if (_screenRecorderProcessFinished == false)
                                {
                                    // If the child has disconnected, this write throws
                                    // IOException, which leaves the loop through the catch below.
                                    _namedPipe.WriteByte(1);
                                }
                            }
                        }
                    }
                    else if (waitResult == 1) // _waitEndedEvent
                    {
                        lock (_syncLock)
                        {
                            if (_namedPipe != null)
                            {
                                if (_screenRecorderProcessFinished == false)
                                {
                                    // Byte 2 signals the end request, under the same locked checks
                                    // as the cancel branch.
                                    _namedPipe.WriteByte(2);
                                }
                            }
                        }
                    }

                }
            }
            catch (IOException e)
            {
                // An IOException while the pipe is still open is logged as an error. Once the
                // decoder has closed the pipe, it is logged only as information.
                if (_namedPipe != null)
                {
                    _appLogger.Error("IOEXCEPTION", e);
                }
                else
                {
                    _appLogger.Info(e.Message);
                }
            }
            catch (Exception e)
            {
                _appLogger.Error("EXCEPTION", e);
            }
            finally
            {
                // Close the pipe
                TerminateReadPipe();
            }

            LogInfo("ScreenRecorder Thread Exiting");
        }

        /// <summary>
        /// Called from both the recorder thread and the console reader thread, one at a time under
        /// _syncLock. Clearing the field to null makes a second call do nothing.
        /// </summary>
        private void TerminateReadPipe()
        {
            lock (_syncLock)
            {
                if (_namedPipe != null)
                {
                    LogInfo("Closing NamedPipe");

                    _namedPipe.Close();
                    _namedPipe.Dispose();
                    _namedPipe = null;

                    LogInfo("NamedPipe closed");
                }
            }
        }


        public void InvokeDDTaskScheduler(string appPath, string commandLine, string pipeName)
        {
            // Checked first, so a missing executable fails before any pipe is created or process
            // started.
            if (File.Exists(appPath) == false)
            {
                throw new FileNotFoundException(String.Format("Cannot locate file {0}", appPath));
            }

            // Outbound, byte-mode, single-instance server end. It is created before the child
            // starts so it already exists when the child connects.
            _namedPipe = new NamedPipeServerStream(pipeName, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            // UseShellExecute must be false for stdout to be redirected, and the console reader
            // depends on that redirection.
            ProcessStartInfo startInfo = new ProcessStartInfo(appPath, commandLine)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = false,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                Verb = "runas"
            };

            _screenRecorderProcess = Process.Start(startInfo);
            
            var oldPriorityClass = Win32.GetPriorityClass(_screenRecorderProcess.Handle);
            // Raises the child to the realtime priority class through the Win32 wrapper.
            Win32.SetPriorityClass(_screenRecorderProcess.Handle, Win32.REALTIME_PRIORITY_CLASS);
            var newPriorityClass = Win32.GetPriorityClass(_screenRecorderProcess.Handle);

            // Wait for spawned process to attach named pipe - need for ctrl-C handling. A process
            // that exits before it connects ends the wait with an exception.
            var connection = _namedPipe.WaitForConnectionAsync();
            // Wait(500) returns true once connected. The exception thrown on early exit reaches
            // Start's catch, which turns it into a Failed event with VideoProcessSpawnException.
            while (!connection.Wait(500))
            {
                if (_screenRecorderProcess.HasExited)
                {
                    throw new IOException(String.Format("Screen recorder {0} exited with code {1} before connecting to the named pipe", appPath, _screenRecorderProcess.ExitCode));
                }
            }

            // Started only after the child connects. The reader thread then runs
            // StatusMessageDecoder, including transcoding, for each stdout line. It is a
            // foreground thread, so it keeps the application alive until stdout ends.
            _consoleReader = new ConsoleReader(_screenRecorderProcess.StandardOutput, StatusMessageDecoder, _appLogger);
            _consoleThread = new Thread(_consoleReader.Start);
            _consoleThread.Name = "Console Reader Thread";
            _consoleThread.Start();
        }

        


        /// <summary>
        /// Expects exactly ScreenRecorderResultEventArgs.FieldCount tab-separated fields, and reads
        /// fields 0 to 3 as result, error code, status text and exception message. Lines with any
        /// other count are only logged. For example, a line with the expected count whose first
        /// four fields are Status, Success, "Encoding" and an empty field raises a Status event
        /// with status "Encoding" and no exception.
        /// </summary>
        private void StatusMessageDecoder (string response)
        {
            _appLogger.Info(String.Format("StatusMessageDecoder: {0}", response));
            
            var fields = response.Split('\t');

            if (fields.Length == ScreenRecorderResultEventArgs.FieldCount)
            {
                ScreenRecorderEventArgs.ResultType res = ResultConvert(fields[0]);
                
                // stop worrying about video file resource
                if (res == ScreenRecorderEventArgs.ResultType.Aborted ||
                    res == ScreenRecorderEventArgs.ResultType.Completed ||
                    res == ScreenRecorderEventArgs.ResultType.Failed)
                {
                    // The process is marked finished and the pipe closed before any event is
                    // raised, so Start's loop stops writing control bytes. The null check in
                    // TerminateReadPipe makes Start's later close do nothing.
                    _screenRecorderProcessFinished = true;
                    TerminateReadPipe();   
                }

                // assign common fields
                CYREVORecordingErrorCode tveError = ErrorCodeConvert(fields[1]);
                string status = fields[2];
                Exception ex = null;

                // A non-empty fourth field becomes an Exception whose message is that text; an
                // empty one leaves Exception null.
                if (string.IsNullOrEmpty(fields[3]) == false)
                {
                    ex = new Exception(fields[3]);
                }
                
                ScreenRecorderEventArgs args = new ScreenRecorderEventArgs(res, ex, tveError);
                args.Status = string.IsNullOrEmpty(status) ? null : status;

                // delete wmv file after FFMPEG failure
                if (res == ScreenRecorderEventArgs.ResultType.Aborted || res == ScreenRecorderEventArgs.ResultType.Failed)
                {
                    // The file is named by _outputFileName with no extension added, inside the
                    // current user's directory. A failed delete is logged but not reported through
                    // an event.
                    var fileName = Path.Combine(_cyrevoConfiguration.CYREVOVideoDirectoryCurrentUser, _outputFileName);

                    if (File.Exists(fileName))
                    {
                        try
                        {
                            _appLogger.Info(String.Format("Deleting file {0}", fileName));
                            File.Delete(fileName);
                        }
                        catch (Exception e)
                        {
                            _appLogger.Error(String.Format("Error deleting file {0}", fileName), e);
                        }
                    }

                }


                // Every result other than Completed, including Status and RecordingComplete, is
                // passed on with the parsed fields.
                if (res != ScreenRecorderEventArgs.ResultType.Completed)
                {
                    if (ScreenCaptureEvent != null)
                    {
                        ScreenCaptureEvent(this, args);
                    }
                }


                // Completed is not passed on as parsed. A "Transcoding.." status event comes
                // first, then Completed with Success only if TranscodeFile succeeds; on failure
                // TranscodeFile raises its own event. This runs on the console reader thread, so
                // no further lines are read until transcoding ends.
                if (res == ScreenRecorderEventArgs.ResultType.Completed)
                {
                    ScreenCaptureEvent(this, new ScreenRecorderEventArgs("Transcoding.."));

                    if (TranscodeFile() == true)
                    {
                        if (ScreenCaptureEvent != null)
                        {
                            ScreenCaptureEvent(this, new ScreenRecorderEventArgs(ScreenRecorderEventArgs.ResultType.Completed, null, CYREVORecordingErrorCode.Success));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and also accepts numeric text: "Aborted" or "1" gives
        /// Aborted, while "aborted" throws, is logged and yields Failed.
        /// </summary>
        private ScreenRecorderEventArgs.ResultType ResultConvert (string resultString)
        {
            try
            {
                ScreenRecorderEventArgs.ResultType res = (ScreenRecorderEventArgs.ResultType)Enum.Parse(typeof(ScreenRecorderEventArgs.ResultType), resultString);
                return res;
            }
            catch (Exception e)
            {
                _appLogger.Error("ResultConvert " + resultString, e);
            }

            return ScreenRecorderEventArgs.ResultType.Failed;
        }

        /// <summary>
        /// Codes that cannot be parsed are logged and become Success.
        /// </summary>
        private CYREVORecordingErrorCode ErrorCodeConvert(string resultString)
        {
            try
            {
                CYREVORecordingErrorCode res = (CYREVORecordingErrorCode)Enum.Parse(typeof(CYREVORecordingErrorCode), resultString);
                return res;
            }
            catch (Exception e)
            {
                _appLogger.Error("ErrorCodeConvert " + resultString, e);
            }

            return CYREVORecordingErrorCode.Success;
        }

        /// <summary>
        /// Transcodes the output file, passing the keep flag and the capture rectangle's X. Any
        /// exception makes it return false after raising an event: Aborted with TranscodeCancelled
        /// if the cancel event had fired, otherwise Failed with TranscodeFailed.
        /// </summary>
        private bool TranscodeFile()
        {
            bool res = true;

            var outputFileName = Path.Combine(_cyrevoConfiguration.CYREVOVideoDirectoryCurrentUser, _outputFileName);

            _appLogger.Info(String.Format("Transcoding {0}", outputFileName));

            try
            {
                HandbrakeUtilities.TranscodeFile(_appLogger, outputFileName, _cyrevoConfiguration.CYREVOVideoDirectoryCurrentUser, _cyrevoConfiguration, _keepWmvFile, _screenRectangle.X);
            }
            catch (Exception e)
            {
                if (_cancelled == true)
                {
                    LogInfo("TranscodeFile - Cancelled");
                    res = false;


                    if (ScreenCaptureEvent != null)
                    {
                        ScreenCaptureEvent(this, new ScreenRecorderEventArgs(ScreenRecorderEventArgs.ResultType.Aborted, e, CYREVORecordingErrorCode.TranscodeCancelled));
                    }
                }
                else
                {
                    LogError("EXCEPTION - TranscodeFile", e);
                    res = false;

                    if (ScreenCaptureEvent != null)
                    {
                        ScreenCaptureEvent(this, new ScreenRecorderEventArgs(ScreenRecorderEventArgs.ResultType.Failed, e, CYREVORecordingErrorCode.TranscodeFailed));
                    }
                }

            }
            return res;
        }






        private void LogInfo(string message)
        {
            _appLogger.Info(message);
        }

        private void LogError(string message, Exception ex)
        {
            _appLogger.Error(message, ex);
        }

    }
}
