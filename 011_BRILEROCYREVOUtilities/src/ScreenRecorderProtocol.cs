// What passes between VideoModel's ScreenRecorder and the recorder program: parameters, pipe commands, result lines.
using System;
using System.Drawing;

namespace BRILERO.CYREVOUtilities
{
    /// <summary>
    /// One recording's settings, handed to the recorder as its one argument (SerializeObject).
    /// </summary>
    public class ScreenRecorderParameters : SerializableObject<ScreenRecorderParameters>
    {
        public int FrameRate { get; set; }
        public string RawVideoDirectory { get; set; }
        public string EncodedVideoDirectory { get; set; }
        public int RecordDurationInSeconds { get; set; }
        public int SegmentDurationInSeconds { get; set; }
        public Rectangle ScreenRectangle { get; set; }
        public string VideoFileNamePrefix { get; set; }
        public CYREVOConfiguration.Bitrate RecorderEncodingBitrate { get; set; }
        public string CurrentUserDirectory { get; set; }
        public string AudioEchoDevice { get; set; }
        public string AudioInputDevice { get; set; }
        public string OutputFilename { get; set; }
        public string NamedPipeName { get; set; }
        public bool Foreground { get; set; }
        public bool IsCustomRecording { get; set; }
    }

    /// <summary>
    /// The bytes written to the recorder's pipe.
    /// </summary>
    public enum ScreenRecorderCommands : byte
    {
        Cancel = 1,
        Stop = 2
    }

    /// <summary>
    /// A result of the recorder, printed as one console line for VideoModel's ScreenRecorder.
    /// </summary>
    public class ScreenRecorderResultEventArgs : EventArgs
    {
        public enum ResultType
        {
            Success,
            End,
            Cancel,
            Error
        }

        /// <summary>
        /// Fields of a console line: result, error code, status, exception message.
        /// </summary>
        public const int FieldCount = 4;

        // The names VideoModel's ScreenRecorderEventArgs.ResultType reads, in ResultType order.
        private static readonly string[] _consoleResults = { "Completed", "RecordingComplete", "Aborted", "Failed" };

        public ScreenRecorderResultEventArgs(ResultType result)
            : this(result, null, CYREVORecordingErrorCode.Success)
        {
        }

        public ScreenRecorderResultEventArgs(ResultType result, Exception exception, CYREVORecordingErrorCode errorCode)
        {
            Result = result;
            Exception = exception;
            ErrorCode = errorCode;
        }

        public ResultType Result { get; set; }
        public Exception Exception { get; set; }
        public CYREVORecordingErrorCode ErrorCode { get; set; }

        /// <summary>
        /// One line of FieldCount tab-separated fields; the status field stays empty.
        /// </summary>
        public string EncodeToConsole()
        {
            string message = Exception == null ? "" : Exception.Message.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
            return string.Join("\t", _consoleResults[(int)Result], ErrorCode, "", message);
        }
    }
}
