/*
 * Carries a recorder outcome to ScreenCaptureEvent subscribers: the result kind, an error code, an
 * optional exception and optional status text.
 */
using System;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOVideoModel
{
    public class ScreenRecorderEventArgs : EventArgs
    {

        public enum ResultType
        {
            Completed,
            Aborted,
            Failed,
            Status,
            RecordingComplete
        }

        public CYREVORecordingErrorCode ErrorCode { get; set; }

        /// <summary>
        /// Leaves Status null; StatusMessageDecoder assigns it afterwards when the line carried
        /// status text.
        /// </summary>
        public ScreenRecorderEventArgs(ResultType result, Exception ex, CYREVORecordingErrorCode ec)
        {
            Result = result;
            Exception = ex;
            ErrorCode = ec;
        }

        /// <summary>
        /// Progress-only form: Result is Status and ErrorCode is Success, as used for the
        /// "Transcoding.." message.
        /// </summary>
        public ScreenRecorderEventArgs(string status)
        {
            ErrorCode = CYREVORecordingErrorCode.Success;
            Result = ResultType.Status;
            Status = status;
            Exception = null;
        }
        public string Status { get; set; }

        public ResultType Result { get; set; }

        public Exception Exception { get; set; }
    }



}
