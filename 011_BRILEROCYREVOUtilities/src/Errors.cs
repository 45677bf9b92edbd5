// Error codes of file transfer and recording, and their readable texts.
namespace BRILERO.CYREVOUtilities
{
    public enum CYREVOErrorCode
    {
        FileOk,
        FileDoesNotExist
    }

    /// <summary>
    /// The outcome of one recording; the history stores it as a number.
    /// </summary>
    public enum CYREVORecordingErrorCode
    {
        Success,
        Unknown,
        CaptureEncodeFailure,
        RecordingCancel,
        TranscodeCancelled,
        TranscodeFailed,
        VideoProcessSpawnException
    }

    public static class CYREVOErrorUtilities
    {
        /// <summary>
        /// A short readable text for the code, without tabs.
        /// </summary>
        public static string ErrorCodeToString(CYREVORecordingErrorCode code)
        {
            switch (code)
            {
                case CYREVORecordingErrorCode.Success:
                    return "Recording succeeded";
                case CYREVORecordingErrorCode.CaptureEncodeFailure:
                    return "Screen capture failed";
                case CYREVORecordingErrorCode.RecordingCancel:
                    return "Recording cancelled";
                case CYREVORecordingErrorCode.TranscodeCancelled:
                    return "Transcoding cancelled";
                case CYREVORecordingErrorCode.TranscodeFailed:
                    return "Transcoding failed";
                case CYREVORecordingErrorCode.VideoProcessSpawnException:
                    return "Screen recorder could not be started";
                default:
                    return "Unknown error";
            }
        }
    }
}
