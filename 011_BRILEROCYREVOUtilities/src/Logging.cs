// Logging for the CYREVO programs: the application log, the recording history and the system event log.
using System;
using System.Diagnostics;
using System.IO;

namespace BRILERO.CYREVOUtilities
{
    /// <summary>
    /// The logger every part writes through.
    /// </summary>
    public interface IDDTLogger
    {
        void Info(string message);
        void Error(string message, Exception ex);
    }

    /// <summary>
    /// Where Logger.InitializeLogging sends its lines; set before the call.
    /// </summary>
    public static class LogParameters
    {
        private static string _logFileName = "BrileroLog.txt";
        private static bool _enableLogFile = true;

        /// <summary>
        /// File name in the program's own folder.
        /// </summary>
        public static string LogFileName
        {
            get { return _logFileName; }
            set { _logFileName = value; }
        }

        public static bool EnableLogFile
        {
            get { return _enableLogFile; }
            set { _enableLogFile = value; }
        }

        public static bool EnableLogConsole { get; set; }
    }

    public static class Logger
    {
        /// <summary>
        /// Returns a logger that writes time-stamped lines as LogParameters says.
        /// </summary>
        public static IDDTLogger InitializeLogging()
        {
            string filePath = LogParameters.EnableLogFile ? ProgramFile(LogParameters.LogFileName) : null;
            return new FileLogger(filePath, LogParameters.EnableLogConsole, true);
        }

        internal static string ProgramFile(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
    }

    /// <summary>
    /// The recording history: one whole line per message, nothing added, so it can be read back field by field.
    /// </summary>
    public static class HistoryLogger
    {
        private const string _historyFileName = "RecordingHistory.txt";

        public static IDDTLogger GetLogger()
        {
            return new FileLogger(GetFilePath(), false, false);
        }

        public static string GetFilePath()
        {
            return Logger.ProgramFile(_historyFileName);
        }
    }

    /// <summary>
    /// Messages to the system event log (the installer's).
    /// </summary>
    public static class SysEventLog
    {
        private const string _source = "BRILERO TV Anytime";

        public static void Info(string message)
        {
            Write(message, EventLogEntryType.Information);
        }

        public static void Error(string message)
        {
            Write(message, EventLogEntryType.Error);
        }

        private static void Write(string message, EventLogEntryType type)
        {
            if (!EventLog.SourceExists(_source))
            {
                EventLog.CreateEventSource(_source, "Application");
            }
            EventLog.WriteEntry(_source, message, type);
        }
    }

    internal class FileLogger : IDDTLogger
    {
        private static readonly object _lock = new object();
        private readonly string _filePath;
        private readonly bool _toConsole;
        private readonly bool _timeStamped;

        internal FileLogger(string filePath, bool toConsole, bool timeStamped)
        {
            _filePath = filePath;
            _toConsole = toConsole;
            _timeStamped = timeStamped;
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message, Exception ex)
        {
            Write("ERROR", ex == null ? message : string.Format("{0}: {1}", message, ex));
        }

        private void Write(string level, string message)
        {
            string line = _timeStamped ? string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message) : message;
            lock (_lock)
            {
                if (_filePath != null)
                {
                    File.AppendAllText(_filePath, line + Environment.NewLine);
                }
                if (_toConsole)
                {
                    Console.WriteLine(line);
                }
            }
        }
    }
}
