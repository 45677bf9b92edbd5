/*
 * Pairs a read buffer with the stream being read, so the pipe read callback can recover both from
 * its async state.
 */
using System.IO;

namespace BRILERO.CYREVOScreenRecorder3 {
    public class RecordAsyncInfo {
        public byte[] ByteArray { get; set; }
        public Stream MyStream { get; set; }

        public RecordAsyncInfo(byte[] array, Stream stream) {
            ByteArray = array;
            MyStream = stream;
        }
    }
}
