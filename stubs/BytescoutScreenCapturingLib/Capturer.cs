// Stand-in for the commercial BytescoutScreenCapturingLib SDK: holds no valid key, so Run() refuses to capture; lists two stand-in audio devices.
using System;

namespace BytescoutScreenCapturingLib
{
    /// <summary>
    /// Which screen area the capturer records.
    /// </summary>
    public enum CaptureAreaType
    {
        catBackground,
        catForeground
    }

    /// <summary>
    /// The screen capturer. It is never registered, so it never captures.
    /// </summary>
    public class Capturer
    {
        private static readonly string[] _audioDevices = { "Stand-in Audio Device 1", "Stand-in Audio Device 2" };

        public Capturer()
        {
            CurrentAudioDeviceName = _audioDevices[0];
        }

        /// <summary>Registration key; no key registers this capturer.</summary>
        public string RegistrationKey { get; set; }
        /// <summary>Registration name; no name registers this capturer.</summary>
        public string RegistrationName { get; set; }
        /// <summary>Area type to capture.</summary>
        public CaptureAreaType CapturingType { get; set; }
        /// <summary>Title of the window to capture.</summary>
        public string WindowToCapture { get; set; }
        /// <summary>Left edge of the capture rectangle.</summary>
        public int CaptureRectLeft { get; set; }
        /// <summary>Top edge of the capture rectangle.</summary>
        public int CaptureRectTop { get; set; }
        /// <summary>Width of the capture rectangle.</summary>
        public int CaptureRectWidth { get; set; }
        /// <summary>Height of the capture rectangle.</summary>
        public int CaptureRectHeight { get; set; }
        /// <summary>Width of the output video.</summary>
        public int OutputWidth { get; set; }
        /// <summary>Height of the output video.</summary>
        public int OutputHeight { get; set; }
        /// <summary>Whether the mouse cursor is drawn.</summary>
        public bool CaptureMouseCursor { get; set; }
        /// <summary>WMV video bit rate in bits per second.</summary>
        public int WMVVideoBitrate { get; set; }
        /// <summary>Frames per second.</summary>
        public float FPS { get; set; }
        /// <summary>WMV video codec name.</summary>
        public string CurrentWMVVideoCodecName { get; set; }
        /// <summary>Output WMV file.</summary>
        public string OutputFileName { get; set; }
        /// <summary>Audio device recorded from.</summary>
        public string CurrentAudioDeviceName { get; set; }

        /// <summary>Number of audio devices.</summary>
        public int AudioDeviceCount
        {
            get { return _audioDevices.Length; }
        }

        /// <summary>Name of the audio device at index.</summary>
        public string GetAudioDeviceName(int index)
        {
            return _audioDevices[index];
        }

        /// <summary>
        /// Refuses to capture: the capturer is not registered.
        /// </summary>
        public void Run()
        {
            throw new InvalidOperationException(String.Format(
                "Capturer is not registered: refused {0} capture of {1}x{2} at {3},{4} (window '{5}'), output {6}x{7} to {8} at {9} bps",
                CapturingType, CaptureRectWidth, CaptureRectHeight, CaptureRectLeft, CaptureRectTop, WindowToCapture,
                OutputWidth, OutputHeight, OutputFileName, WMVVideoBitrate));
        }

        /// <summary>
        /// Stops capturing; nothing runs, so nothing to stop.
        /// </summary>
        public void Stop()
        {
        }
    }

    /// <summary>
    /// The creatable class of the capturer.
    /// </summary>
    public class CapturerClass : Capturer
    {
    }
}
