/*
 * Carries the outcome of an encode to EncodeCompleted handlers: whether it succeeded, the
 * exception if any, and text describing where or why it ended.
 */
using System;

namespace BRILERO.CYREVOGraphics
{
    public class HandbrakeEncodeCompletedEventArgs : EventArgs
    {
        public HandbrakeEncodeCompletedEventArgs(bool sucessful, Exception exception, string errorInformation)
        {
            Successful = sucessful;
            Exception = exception;
            ErrorInformation = errorInformation;
        }

        public bool Successful { get; set; }

        public Exception Exception { get; set; }

        public string ErrorInformation { get; set; }
    }
}
