/*
 * Transcodes a recording to MP4 by running the HandbrakeCLI executable found next to this
 * assembly, and blocks until the encoder reports completion. Progress is tracked in static fields
 * that the encoder's event handlers set. TranscodeFile therefore resets those fields first, and
 * calls must not overlap. The encode writes into the application data folder, and only a
 * successful result is moved into the output directory.
 */
using BRILERO.CYREVOGraphics;
using BRILERO.CYREVOUtilities;
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using BRILERO.CYREVOFileIO;
namespace BRILERO.CYREVOVideoModel
{
    public class HandbrakeUtilities
    {
        private const string _handbrakeCLI = "HandbrakeCLI.exe";
        private static bool _encodeCompleted;
        private static bool _encodeStarted;
        private static IDDTLogger _appLogger;
        private static bool _success;
        private static Exception _exception;

        /// <summary>
        /// Example: fileName C:\rec\show.wmv with outputDirectory D:\out is encoded to show.mp4
        /// under the ApplicationData folder and ends up as D:\out\show.mp4. Returns the encoder's
        /// success flag, or throws the exception the encoder reported.
        /// </summary>
        public static bool TranscodeFile(IDDTLogger appLogger, string fileName, string outputDirectory, CYREVOConfiguration cyrevoConfiguration, bool keepWmvFile, int leftx)
        {
            // All static state is reset here because it persists from the previous call.
            _appLogger = appLogger;
            _encodeCompleted = false;
            _encodeStarted = false;
            _success = false;
            _exception = null;
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            string outputFileName = fileNameWithoutExt + ".mp4";
            outputFileName = Path.Combine(outputDirectory, outputFileName);

            _appLogger.Info(String.Format("Handbrake: Transcoding {0} to {1}", fileName, outputFileName));

            string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            tempPath = Path.Combine(tempPath, fileNameWithoutExt + ".mp4");

            HandBrakeEncode encodeHandbrake = new HandBrakeEncode(appLogger);
            encodeHandbrake.EncodeCompleted += new EncodeCompletedStatus(target_EncodeCompleted);
            encodeHandbrake.EncodeStarted += new EventHandler(target_EncodeStarted);

            // The CLI executable is expected in the same directory as the executing assembly.
            string myLocation = Assembly.GetExecutingAssembly().Location;
            myLocation = Path.GetDirectoryName(myLocation);
            string pathToFile = Path.Combine(myLocation, _handbrakeCLI);

            string handbrakeCommandLine = encodeHandbrake.FormatCommandLine(fileName, tempPath, cyrevoConfiguration, leftx);
            _appLogger.Info(String.Format("Transcoding options: {0}", handbrakeCommandLine));
            encodeHandbrake.Start(pathToFile, handbrakeCommandLine);
            // Polls every 500 ms until target_EncodeCompleted sets the flag from the encoder's
            // event.
            while (!_encodeCompleted)
            {
                Thread.Sleep(500);
            }
            // Removing the handler with a new delegate instance works because delegate equality
            // compares the target and the method.
            encodeHandbrake.EncodeCompleted -= new EncodeCompletedStatus(target_EncodeCompleted);
            _appLogger.Info("Handbrake - EncodeCompleted. Stopping Handbrake");
            encodeHandbrake.Stop();

            _appLogger.Info(String.Format("Handbrake: Transcode of {0} to {1} {2}", fileName, tempPath, _success ? "succeeded" : "failed"));
            try
            {
                // Deleting first lets Move succeed when the target already exists. File.Delete
                // does not throw for a missing file. Only a successful encode is moved in, and the
                // source is then deleted unless keepWmvFile is set; after a failure both stay.
                if (_success)
                {
                    System.IO.File.Delete(outputFileName);
                    System.IO.File.Move(tempPath, outputFileName);

                    if (!keepWmvFile)
                    {
                        System.IO.File.Delete(fileName);
                    }
                }
            }
            catch (Exception e)
            {
                _appLogger.Error(string.Format("TranscodeFile: Error moving or deleting file. tempPath {0}, outputFileName {1}", tempPath, outputFileName), e);
                _exception = e;
            }

            // An exception reported by the encoder, or one from the move after a successful
            // encode, is rethrown here.
            if (_exception != null)
            {
                throw _exception;
            }

            _appLogger.Info(String.Format("TranscodeFile: File transferred from of {0} to {1}", tempPath, outputFileName));

            return _success;
        }

        static void target_EncodeStarted(object sender, EventArgs e)
        {
            _encodeStarted = true;
        }

        static void target_EncodeCompleted(object sender, HandbrakeEncodeCompletedEventArgs e)
        {
            // Copies the outcome into the static fields. Setting _encodeCompleted releases the
            // wait loop in TranscodeFile, and a non-null Exception is rethrown there.
            _success = e.Successful;
            _encodeCompleted = true;
            _exception = e.Exception;
        }

    }
}
