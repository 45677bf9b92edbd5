using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;

using BRILERO.CYREVOGraphics;
using BRILERO.CYREVOUtilities;





namespace BRILERO.CYREVOGraphics
{
  public class HandBrakeEncode : IHandBrakeEncode

    {

        IDDTLogger _appLogger = null;


        private IntPtr processHandle = IntPtr.Zero;
      
        private Int32 processId = -1;







        /// <summary>
        /// Initializes a new instance of the <see cref="HandBrakeEncode"/> class
        /// </summary>
        /// <param name="appLogger"></param>
        public HandBrakeEncode(IDDTLogger appLogger)
         {
            _appLogger = appLogger;
        }


        /// <summary>
        /// Fired when the encode Starts
        /// </summary>
        public event EventHandler EncodeStarted;



        /// <summary>
        /// Fired when the encode Completes
        /// </summary>
        public event EncodeCompletedStatus EncodeCompleted;


        /// <summary>
        /// Fired periodically during the encoding process providing progress information on the encode.
        /// </summary>
        public event EncodeProgessStatus EncodeStatusChanged;



        /// <summary>
        /// Gets or sets the hb process.
        /// </summary>
        /// <value>
        /// The hb process.
        /// </value>
        protected Process HbProcess { get; set; }



        /// <summary>
        /// Gets a value indicating whether this instance is encoding.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is encoding; otherwise, <c>false</c>.
        /// </value>
        public bool IsEncoding { get; private set; }





        
        /// <summary>
        /// Formats the command line.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFile">The output file.</param>
        /// <returns>
        /// The command line needed for handbrake.
        /// </returns>
        public string FormatCommandLine(String inputFile, String outputFile)
        {
            // Fixed settings: title 1, chapter 1, MP4 container, width capped at 720 and constant
            // quality 20.
            String CommandLine = String.Format
                (" -i \"{0}\" -t 1 -c 1 -o \"{1}\"  -f mp4 --loose-anamorphic  " +
                "-e ffmpeg -X 720 -q 20 -a 1 -E faac -6 dpl2 -R Auto -B 160 -D 0.0 " +
                "-x ref=2:bframes=2:subq=6:mixed-refs=0:weightb=0:8x8dct=0:trellis=0" +
                " --verbose=1", inputFile, outputFile);

            return CommandLine;
        }




        /// <summary>
        /// Formats the command line.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="cyrevoConfiguration">Tha CYREVO Configuration Class.</param>
        /// <returns></returns>
        public string FormatCommandLine(String inputFile, String outputFile, CYREVOConfiguration cyrevoConfiguration, int leftx)
        {
            // Without a configuration the fixed-quality command line is used instead.
            if (cyrevoConfiguration == null)
            {
                return FormatCommandLine(inputFile, outputFile);
            }

            string encodingOptions;

            // Either a bitrate or a quality value is passed, never both.
            if (cyrevoConfiguration.RecorderTranscodeUseSourceBitrate)
            {
                encodingOptions = string.Format("-b {0}", cyrevoConfiguration.RecorderEncodingBitrate.BrValue);
            }
            else
            {
                encodingOptions = string.Format("-q {0}", cyrevoConfiguration.RecorderTranscodeQuality);
            }

            // Builds a crop of the form "--crop 0:0:leftx:0", e.g. leftx 40 gives "--crop
            // 0:0:40:0"; it follows the encoding options in both command lines.
            StringBuilder sbCrop = new StringBuilder();
            sbCrop.Append("--crop ");
            sbCrop.Append("0:0:");
            sbCrop.Append(leftx);
            sbCrop.Append(":0");

            string CommandLine ="";

            // Both branches build the same arguments apart from one extra space before "-e".
            if (!cyrevoConfiguration.Foreground)
            {
                CommandLine = String.Format
               (" -i \"{0}\" -t 1 -c 1 -o \"{1}\"  -f mp4 --loose-anamorphic " +
               "-e ffmpeg -X 720 {2} {3} -a 1 -E faac -6 dpl2 -R Auto -B 160 -D 0.0 " +
               "-x ref=2:bframes=2:subq=6:mixed-refs=0:weightb=0:8x8dct=0:trellis=0" +
               " --verbose=1", inputFile, outputFile,encodingOptions, sbCrop);
            }
            else
            {
                CommandLine = String.Format
                (" -i \"{0}\" -t 1 -c 1 -o \"{1}\"  -f mp4 --loose-anamorphic " +
               " -e ffmpeg -X 720 {2} {3} -a 1 -E faac -6 dpl2 -R Auto -B 160 -D 0.0 " +
               "-x ref=2:bframes=2:subq=6:mixed-refs=0:weightb=0:8x8dct=0:trellis=0" +
               " --verbose=1", inputFile, outputFile, encodingOptions, sbCrop);
            }

            return CommandLine;
        }




 


        /// <summary>
        /// Starts the specified encode job
        /// </summary>
        /// <param name="appPath">HandBrakeCli.exe (App Path)</param>
        /// <param name="commandLine">The command line to be sent to HandBrakeCli.exe for encoding.</param>
        public void Start(String appPath, String commandLine)
        {



            try
            {
                // Set before any check; the catch below clears it if the executable is missing or
                // start fails.
                IsEncoding = true;

                #region Setup the Start Info

                // Checked up front so a missing executable is reported by path rather than by a
                // process start failure.
                if (!File.Exists(appPath))
                    throw new FileNotFoundException(String.Format("Cannot locate file {0}", appPath));

                // No output is redirected, so nothing here reads the transcoder's console;
                // UseShellExecute false means the runas verb has no effect.
                ProcessStartInfo StartInfo = new ProcessStartInfo
                {
                    FileName = appPath,
                    Arguments = commandLine,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Verb = "runas"
                };
                #endregion



                #region Setup our process.
                // The previous encode's process, if any, is released before it is replaced.
                if (HbProcess != null)
                {
                    HbProcess.Dispose();
                }
               HbProcess = new Process
                {
                    StartInfo = StartInfo,
                    
                };
                #endregion


                HbProcess.Start();
                // Id and Handle are read right after Start; they throw if the process has already
                // exited and been released.
                processId = HbProcess.Id;
                processHandle = HbProcess.Handle;
                if (processId != -1)
                {
                    // Exited only fires when EnableRaisingEvents is true; it is wired first, so
                    // a very quick exit is still reported.
                    HbProcess.Exited += new EventHandler(HbProcessExited);
                    HbProcess.EnableRaisingEvents = true;
                    // Raising the priority can throw for a process that has already ended or
                    // without the right to do so; the encode goes on and Exited reports it.
                    try
                    {
                        HbProcess.PriorityClass = ProcessPriorityClass.High;
                    }
                    catch (Exception)
                    {
                    }
                }

                if (EncodeStarted
                    
                    != null)
                {
                    EncodeStarted(this, new EventArgs());
                }



            }
            catch(Exception exc)
            {
                _appLogger.Error("HandBrakeEncode.Start()", exc);
                IsEncoding = false;

                // Failures go to EncodeCompleted subscribers; with none attached the exception is
                // rethrown to the caller.
                if (EncodeCompleted != null)
                {
                    EncodeCompleted(this, new HandbrakeEncodeCompletedEventArgs(false, exc, "HandBrakeEncode.Start()"));
                }
                else
                {
                    throw;
                }
            }

        }


        /// <summary>
        /// Stops this encode
        /// </summary>
        public void Stop()
        {
            Stop(null);
        }

        /// <summary>
        /// Aborts and kills the handbrake process.
        /// </summary>
        /// <param name="exc">The exc.</param>
        public void Stop(Exception exc)
        {
            // Kill errors, such as the process ending between the check and the kill, are
            // swallowed so completion is still reported.
            try
            {
                if (HbProcess != null && !HbProcess.HasExited)
                {
                    // Unwired first, so the killed process's exit is not reported a second time.
                    HbProcess.Exited -= new EventHandler(HbProcessExited);
                    HbProcess.Kill();
                }
            }
            catch (Exception)
            {
            }
            IsEncoding = false;
            // A manual stop (null exception) reports an aborted, unsuccessful encode.
            if (exc == null)
            {
                if (EncodeCompleted != null)
                {
                    EncodeCompleted(this, new HandbrakeEncodeCompletedEventArgs(false, null, "The encode was stopped."));

                }
            }
            else if (EncodeCompleted != null)
                {
                    EncodeCompleted(this, new HandbrakeEncodeCompletedEventArgs(false, exc, "An Error has occured."));
                }
            
        }

        /// <summary>
        /// Handles the Exited event of the HbProcess control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void HbProcessExited(Object sender, EventArgs e)
        {
            // This runs on a thread-pool thread, so EncodeCompleted handlers are raised off the
            // caller's thread. A non-zero exit code reports a failed encode.
            IsEncoding = false;
            int exitCode = ((Process)sender).ExitCode;
            if (EncodeCompleted != null)
            {
                if (exitCode == 0)
                {
                    EncodeCompleted(this, new HandbrakeEncodeCompletedEventArgs(true, null, string.Empty));
                }
                else
                {
                    EncodeCompleted(this, new HandbrakeEncodeCompletedEventArgs(false, new Exception(String.Format("HandBrakeCLI exited with code {0}", exitCode)), "HandBrakeEncode.HbProcessExited()"));
                }
            }
        }



        /// <summary>
        /// Retrieves data from the console (Error Data).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Diagnostics.DataReceivedEventArgs"/> instance containing the event data.</param>
        private void HbProcErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
            }
        }


        /// <summary>
        /// Encodes the encode started.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void EncodeEncodeStarted(Object sender, EventArgs e)
        {
            if (EncodeStarted != null)
            {
                EncodeStarted(sender, e);
            }
        }


        /// <summary>
        /// Encodes the on encode progress.
        /// </summary>
        /// <param name="currentTask">The current task.</param>
        /// <param name="taskCount">The task count.</param>
        /// <param name="percentComplete">The percent complete.</param>
        /// <param name="currentFps">The current FPS.</param>
        /// <param name="avg">The avg.</param>
        /// <param name="timeRemaining">The time remaining.</param>
        private void EncodeOnEncodeProgress(Object sender, int currentTask, int taskCount, float percentComplete, float currentFps, float avg, String timeRemaining)
        {
            // Progress args are built without EstimatedTimeLeft; timeRemaining is not parsed.
            HandbrakeEncodeProgressEventArgs args = new HandbrakeEncodeProgressEventArgs
            {
                AverageFrameRate = avg,
                CurrentFrameRate = currentFps,
                PercentComplete = percentComplete,
                Task = currentTask,
                TaskCount = taskCount
            };
            if (EncodeStatusChanged
                != null)
            {
                EncodeStatusChanged(this, args);
            }
        }




 

    }
}
