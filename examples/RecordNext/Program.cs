// Example: asks the cloud for the next video, records a screen rectangle for it and reports the outcome to the cloud.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOUtilities;
using BRILERO.CYREVOVideoModel;

namespace RecordNext
{
    internal static class Program
    {
        /// <summary>
        /// Arguments: server url, user, token, seconds to record.
        /// </summary>
        private static int Main(string[] args)
        {
            // Exit codes: 2 for bad usage, 1 when nothing is queued or the recording did not
            // complete, 0 when it completed.
            if (args.Length != 4)
            {
                Console.WriteLine("usage: RecordNext.exe SERVER-URL USER TOKEN SECONDS");
                return 2;
            }
            string serverUrl = args[0];
            var credentials = new CYREVOAuth(args[1], args[2], "RecordNext");
            var configuration = new CYREVOConfiguration(Logger.InitializeLogging());
            // The default video folder lies under /usr/share here; recordings go to the temp folder.
            configuration.CYREVOVideoDirectory = Path.Combine(Path.GetTempPath(), "RecordNext");
            // Must come after the video folder is changed, since the user folder is built from it.
            configuration.SetCYREVOVideoDirectoryCurrentUser(args[1]);

            var cloud = new CYREVOCloudServer();
            // An empty exclusion list; a result that is not an IVideoQueueItem counts as nothing
            // to record.
            var item = cloud.GetNextVideo(credentials, new List<string>(), serverUrl) as IVideoQueueItem;
            if (item == null)
            {
                Console.WriteLine("Nothing to record");
                return 1;
            }
            Console.WriteLine("Recording {0} ({1}) for {2} s", item.GetDisplayTitle(), item.GetOutputFileName(), args[3]);

            ScreenRecorderEventArgs outcome = null;
            var done = new ManualResetEvent(false);
            // A fixed 640 by 480 area at 100,100; int.Parse throws for a SECONDS argument that is
            // not a number, before anything is recorded.
            var recorder = new ScreenRecorder(configuration, new AutoResetEvent(false), new AutoResetEvent(false),
                item.GetOutputFileName() + ".wmv", new Rectangle(100, 100, 640, 480), int.Parse(args[3]),
                Assembly.GetExecutingAssembly().Location, false, false);
            recorder.ScreenCaptureEvent += (sender, e) =>
            {
                Console.WriteLine("{0}\t{1}\t{2}\t{3}", e.Result, e.ErrorCode, e.Status, e.Exception == null ? "" : e.Exception.Message);
                // Other results are printed but do not end the wait.
                if (e.Result == ScreenRecorderEventArgs.ResultType.Completed || e.Result == ScreenRecorderEventArgs.ResultType.Aborted
                    || e.Result == ScreenRecorderEventArgs.ResultType.Failed)
                {
                    // Set before done.Set, so the main thread sees it once WaitOne returns.
                    outcome = e;
                    done.Set();
                }
            };
            new Thread(recorder.Start).Start();
            // No time-out: if no final result ever arrives, the program waits forever.
            done.WaitOne();

            // Aborted and Failed both report as not recorded, with the text of their error code.
            bool recorded = outcome.Result == ScreenRecorderEventArgs.ResultType.Completed;
            string message = CYREVOErrorUtilities.ErrorCodeToString(outcome.ErrorCode);
            cloud.RemoveVideoFromQueue(credentials, item.GetOutputFileName(), serverUrl, recorded, message);
            Console.WriteLine("Reported {0} to the cloud: {1}", item.GetOutputFileName(), message);
            return recorded ? 0 : 1;
        }
    }
}
