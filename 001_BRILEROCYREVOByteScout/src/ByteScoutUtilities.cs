/*
 * Wraps a COM screen-capturing object for listing audio devices. Open creates the object and must
 * come before AudioDeviceList or SelectedAudioDeviceName, which read the field directly. Close
 * releases it and clears the field.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BytescoutScreenCapturingLib;

namespace BRILERO.CYREVOByteScout
{
    public class ByteScoutUtilities {
        private BytescoutScreenCapturingLib.Capturer _capturer;
        public ByteScoutUtilities()
        {

        }

        // Interface


        public void Open() {
            //init capturer object
            _capturer = new BytescoutScreenCapturingLib.CapturerClass();

            _capturer.RegistrationKey = "YOUR-REGISTRATION-KEY";
            _capturer.RegistrationName = "YOUR-REGISTRATION-NAME";

        }


        /// <summary>
        /// Builds the list by asking the capturer for each device name by index, from 0 up to
        /// AudioDeviceCount minus one.
        /// </summary>
        public List<string> AudioDeviceList() {
            List<string> deviceList = new List<string>();

            for (int i = 0; i < _capturer.AudioDeviceCount; i++) {
                deviceList.Add(_capturer.GetAudioDeviceName(i));
            }

            return deviceList;
        }

        public string SelectedAudioDeviceName() {
            return _capturer.CurrentAudioDeviceName;
        }

        public void Close() {
            if (_capturer != null) {

                // Drops the wrapper's COM reference count to zero; nulling the field afterwards
                // makes a repeated Close skip this.
                Marshal.FinalReleaseComObject(_capturer);
                _capturer = null;

            }
        }


    }
}
