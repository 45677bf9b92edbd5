// Stand-in for HandBrakeCLI.exe: reads -i, -o, -X, -q or -b and --crop and hands the transcode to Debian's ffmpeg.
using System;
using System.Diagnostics;

namespace HandbrakeCLI
{
    internal static class Program
    {
        /// <summary>
        /// Transcodes -i to -o, cropped by --crop top:bottom:left:right, at most -X wide, at quality -q or video bit
        /// rate -b (kbps); returns ffmpeg's exit code.
        /// </summary>
        private static int Main(string[] args)
        {
            string input = null, output = null, maxWidth = "720", rate = "-crf 20";
            int[] crop = { 0, 0, 0, 0 };
            for (int i = 0; i + 1 < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-i": input = args[++i]; break;
                    case "-o": output = args[++i]; break;
                    case "-X": maxWidth = args[++i]; break;
                    case "-q": rate = "-crf " + args[++i]; break;
                    case "-b": rate = "-b:v " + args[++i] + "k"; break;
                    case "--crop": crop = Array.ConvertAll(args[++i].Split(':'), Int32.Parse); break;
                }
            }
            if (input == null || output == null)
            {
                Console.Error.WriteLine("HandbrakeCLI: -i and -o are required");
                return 1;
            }
            var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", String.Format(
                "-nostdin -loglevel error -y -i \"{0}\" -vf \"crop=iw-{4}:ih-{5}:{6}:{7},scale='trunc(min(iw,{1})/2)*2':-2\" -c:v libx264 {2} -f mp4 \"{3}\"",
                input, maxWidth, rate, output, crop[2] + crop[3], crop[0] + crop[1], crop[2], crop[0])) { UseShellExecute = false });
            ffmpeg.WaitForExit();
            return ffmpeg.ExitCode;
        }
    }
}
