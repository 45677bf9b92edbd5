/*
 * Runs as a thread body that reads a stream line by line and passes each line to a status callback
 * until the stream ends, logging when it starts and exits.
 */
using System;

using System.Threading;
using System.IO;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOVideoModel
{
    public class ConsoleReader
    {
        private StreamReader _streamReader;
        private ScreenRecorder.StatusMessage _callback;

        private IDDTLogger _appLogger;

        public ConsoleReader(StreamReader streamReader, ScreenRecorder.StatusMessage callback, IDDTLogger appLogger)
        {
            _streamReader = streamReader;
            _callback = callback;
            _appLogger = appLogger;
        }

        public void Start()
        {
            _appLogger.Info("ConsoleReader Thread started");

            try
            {
                string line;

                // ReadLine returns null only at end of stream, for example when the writing
                // process closes its output, and that ends the loop. The callback runs on this
                // same thread.
                do
                {
                    line = _streamReader.ReadLine();
                    if (line != null)
                    {
                        _callback(line);

                    }
                } while (line != null);
            }
            catch (Exception e)
            {
                // Any exception ends reading, including one thrown by the callback; the exit
                // message below is still logged.
                _appLogger.Error("ConsoleReader Thread exiting (Exception)", e);
                
            }

            _appLogger.Info("ConsoleReader Thread exiting");

        }


    }
}
