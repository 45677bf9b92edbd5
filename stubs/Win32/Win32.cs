// Stand-in for the Windows calls (wave-out devices, audio loop-back, process priority): two stand-in devices, priorities remembered per handle.
using System;
using System.Collections.Generic;
using System.Text;

namespace BRILERO.CYREVOUtilities
{
    /// <summary>
    /// Wave-out devices, audio redirection to a device and process priority classes.
    /// </summary>
    public static class Win32
    {
        /// <summary>Realtime process priority class.</summary>
        public const uint REALTIME_PRIORITY_CLASS = 0x100;
        private const uint NORMAL_PRIORITY_CLASS = 0x20;
        private static readonly string[] _waveOutDevices = { "Stand-in Audio Device 1", "Stand-in Audio Device 2" };
        private static readonly Dictionary<IntPtr, uint> _priorities = new Dictionary<IntPtr, uint>();
        private static IntPtr _redirect = IntPtr.Zero;
        private static uint _errorCode;
        private static string _errorText = "";

        /// <summary>Name of the default wave-out device.</summary>
        public static string GetDefaultWaveOutDevice()
        {
            return _waveOutDevices[0];
        }

        /// <summary>Names of the wave-out devices in index order.</summary>
        public static List<string> GetWaveOutDevices()
        {
            return new List<string>(_waveOutDevices);
        }

        /// <summary>
        /// Starts sending audio to the wave-out device at deviceIndex; IntPtr.Zero when there is none.
        /// </summary>
        public static IntPtr StartRedirect(int deviceIndex)
        {
            if (deviceIndex < 0 || deviceIndex >= _waveOutDevices.Length)
            {
                _errorCode = 2;
                _errorText = String.Format("No wave-out device {0}", deviceIndex);
                return IntPtr.Zero;
            }
            _errorCode = 0;
            _errorText = "";
            _redirect = new IntPtr(deviceIndex + 1);
            return _redirect;
        }

        /// <summary>Stops the redirection started with StartRedirect.</summary>
        public static void StopRedirect(IntPtr handle)
        {
            if (handle == _redirect)
            {
                _redirect = IntPtr.Zero;
            }
        }

        /// <summary>Last redirection error code; its text goes into message.</summary>
        public static uint RedirectErrorCode(StringBuilder message)
        {
            message.Append(_errorText);
            return _errorCode;
        }

        /// <summary>Priority class of the process handle; normal unless set.</summary>
        public static uint GetPriorityClass(IntPtr handle)
        {
            lock (_priorities)
            {
                uint priority;
                return _priorities.TryGetValue(handle, out priority) ? priority : NORMAL_PRIORITY_CLASS;
            }
        }

        /// <summary>Sets the priority class of the process handle.</summary>
        public static bool SetPriorityClass(IntPtr handle, uint priorityClass)
        {
            lock (_priorities)
            {
                _priorities[handle] = priorityClass;
            }
            return true;
        }
    }
}
