/*
 * Entry point of the recorder process. It sets up file-only logging, deserializes the recorder
 * parameters from the first argument, logs the assembly version and the raw argument, then runs
 * one ScreenRecorder and uses its result as the process exit code.
 */
using System;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOScreenRecorder3 {
    internal class ProgramEntry {
        /// <summary>
        /// Expects serialized recorder parameters in args[0]; without it the exception is logged
        /// and -1 is returned.
        /// </summary>
        private static int Main(string[] args) {
            var parameters = new ScreenRecorderParameters();
            var exitCode = 0;
            IDDTLogger logger = null;
            try {
                LogParameters.LogFileName = "BrileroScreenRecorder3Log.Txt";
                LogParameters.EnableLogConsole = false;
                LogParameters.EnableLogFile = true;
                 logger = Logger.InitializeLogging();
                // Deserialization runs before the version line is logged. A malformed or missing
                // argument therefore leaves only the exception in the log.
                parameters = parameters.DeserializeObject(args[0]);
                logger.Info(String.Format("BRILERO.CYREVOScreenRecorder3 started. Version {0} ", Assembly.GetExecutingAssembly().GetName().Version.ToString()));
                logger.Info(String.Format("PARAMSS {0}", args[0]));

                var recorder = new ScreenRecorder(logger, parameters);
                exitCode = recorder.Record();
           }
            catch (Exception ex) {
                // The logger is still null when InitializeLogging itself threw, so such a failure
                // is not logged and only -1 is returned.
                if (logger != null) {
                    logger.Error("BRILERO.CYREVOScreenRecorder -ProgramEntry.Main - Exception", ex);
                }
                exitCode = -1;
            }

            // Returns the recorder's exit code; any exception before Record returns gives -1.
            return exitCode;
        }
    }
}
