using System;
using System.Collections.Generic;
using System.Net.Sockets;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOSockets
{
    /// <summary>
    /// Provides methods for sending and receiving buffers while adhering to the 
    /// agreed-upon protocol.  Expects a buffer that contains a 32-bit "length", 
    /// followed the the data buffer.  The length indicates the number of bytes 
    /// in the data buffer.  This class also provides methods for sending/receiving 
    /// message lists, which are just lists of strings.  In many ways, this class 
    /// acts like a "helper" class, used by other classes which actually send and 
    /// receive buffers over sockets.
    /// </summary>
    public class CYREVOSocket
    {
        private Socket _socket;

        /// <summary>
        /// Create a new CYREVOSocket around an already-connected socket.
        /// Remember, when using CYREVOSocket, never affect the socket directly!
        /// </summary>
        public CYREVOSocket(Socket socket)
        {
            this._socket = socket;
        }

        /// <summary>
        /// Sends a list of strings over the socket synchronously and with 
        /// length-prefix packing.
        /// </summary>
        public void SendMessageList(List<string> messageList)
        {
            SendSync(CYREVOMessageUtilities.MakeObject(messageList));
        }

        /// <summary>
        /// Sends a binary buffer and a 'prefix' string over the socket 
        /// synchronously and with length-prefix packing and text prefix.
        /// </summary>
        public void SendDataBuffer(string dataPrefix, byte[] dataPacket)
        {
            SendSync(CYREVOMessageUtilities.MakeDataPacket(dataPrefix, dataPacket));
        }

        /// <summary>
        /// Receives a binary buffer and a 'prefix' string over the socket 
        /// synchronously.
        /// </summary>
        public string ReceiveDataBuffer(out byte[] buffer)
        {
            string prefix = String.Empty;
            buffer = ReceiveSync();
            if (buffer != null)
            {
                byte[] rxBuffer ;
                prefix = CYREVOMessageUtilities.UndoDataPacket(buffer, out rxBuffer);
                buffer = rxBuffer;
            }
            return prefix;
        }

        /// <summary>
        /// Receives a list of strings from the socket synchronously.
        /// </summary>
        public List<string> ReceiveMessageList()
        {
            byte[] receivedBytes = ReceiveSync();
            // A list message larger than the 32768-byte limit is rejected in ReceiveSync before it
            // is unpacked here.
            return CYREVOMessageUtilities.UndoObject(receivedBytes, receivedBytes.Length);
        }

        /// <summary>
        /// Given a length-prefixed buffer received from the network,
        /// this method returns a List of strings that were packed in the buffer.
        /// </summary>
        /// <param name="networkBuffer">A length-prefixed buffer received from the network</param>
        /// <returns></returns>
        public static List<string> ProcessMessageFromNetwork(byte[] networkBuffer)
        {
            //The buffer contains the number of bytes in the message first, 
            //followed by the actual message.  Extract the actual message.
            int numberOfMessageBytes = CYREVONetworkUtilities.Unpack32ToHostOrder(networkBuffer,0);
            // This assumes the buffer still has its length prefix, unlike ReceiveSync results. The
            // copy starts after ITEM_LENGTH bytes and throws if the stated length runs past the
            // buffer's end.
            byte[] messageBuffer = new byte[numberOfMessageBytes];
            Buffer.BlockCopy(networkBuffer, CYREVOMessageUtilities.ITEM_LENGTH, messageBuffer, 0, numberOfMessageBytes);
            return CYREVOMessageUtilities.UndoObject(messageBuffer, messageBuffer.Length);
        }
        #region Synchronous communications
        /// <summary>
        /// Sends a buffer using the previously-established connection.
        /// The buffer is sent with a length prefix.
        /// This method blocks until the send is complete.
        /// </summary>
        /// <param name="byteData">Byte buffer to send</param>
        public void SendSync(byte[] byteData)
        {
            // The 4-byte length counts only the payload, not the prefix. For example, a 10-byte
            // payload goes out as 14 bytes.
            byte[] prefixBuffer = CYREVONetworkUtilities.Pack32ToNetworkOrder(byteData.Length);

            byte[] concatByteBuffer = new byte[prefixBuffer.Length + byteData.Length];
            Buffer.BlockCopy(prefixBuffer, 0, concatByteBuffer, 0, prefixBuffer.Length);
            Buffer.BlockCopy(byteData, 0, concatByteBuffer, prefixBuffer.Length, byteData.Length);

            // Socket.Send in blocking mode normally sends the whole buffer, so the call is not
            // repeated here.
            this._socket.Send(concatByteBuffer);
        }

        /// <summary>
        /// Synchronously requests the length of the incoming buffer, and after
        /// calculating the buffer size, synchronously fetches all of the data 
        /// from the network.
        /// </summary>
        public byte[] ReceiveSync()
        {
            byte[] prefixBuffer = new byte[CYREVOMessageUtilities.ITEM_LENGTH];
            // A short read means the peer closed before the whole prefix arrived.
            int prefixCount = ReadMessageFromSocket(prefixBuffer, CYREVOMessageUtilities.ITEM_LENGTH);
            if (prefixCount != CYREVOMessageUtilities.ITEM_LENGTH)
            {
                throw new Exception("ReceiveSync -cannot read prefix");
            }

            int messageLength = CYREVONetworkUtilities.Unpack32ToHostOrder(prefixBuffer, 0);
            // The length is refused if it is zero, negative, or over 32768, so a corrupt prefix
            // cannot cause a huge allocation. The sender's 4096-byte file chunks plus their prefix
            // text fit well inside this limit.
            if (messageLength <= 0 || messageLength > 32768)
            {
                throw new Exception(string.Format("ReceiveSync- Invalid Message length - {0}",messageLength));
            }

            byte[] messageBuffer = new byte[messageLength];
            int messageCount = ReadMessageFromSocket(messageBuffer, messageLength);
            // If the peer closes partway through a message, the bytes already read are dropped and
            // an exception is thrown.
            if (messageCount != messageLength)
            {
                throw new Exception("ReceiveSync -cannot read message");
            }

            return messageBuffer;
        }
        #endregion

        /// <summary>
        /// Shut down and disconnect the socket, if it's not closed already, then close it.
        /// </summary>
        public void Close()
        {
            try
            {
                // Shutdown throws if the socket is already closed or was never connected. The
                // empty catch lets Close be called again safely.
                _socket.Shutdown(SocketShutdown.Both); 
                // Disconnect(true) leaves the socket open for reuse; Close below releases the
                // handle.
                _socket.Disconnect(true); 
            }
            catch (Exception)
            {
            }
            _socket.Close();
        }

        /// <summary>
        /// Synchronously reads a message from the socket.
        /// </summary>
        /// <remarks>
        /// <para>This code loops until all of the requested data has been received, or
        /// the connection has been closed by the remote side, in which case fewer bytes
        /// than requested are returned.  However, it has no protections
        /// against bad data (i.e. improper byte ordering.</para>
        /// <para>Note that if there is a lack of flow in TCP/IP, thereby causing a single
        /// chunk of non-loop-based data to be split into multiple receive operations, we have
        /// to protect ourselves.  As such, we loop until all of the data has been read in!</para>
        /// </remarks>
        private int ReadMessageFromSocket(byte[] buffer, int count) 
        {
            int totalBytes = 0; 
            do 
            { 
                // Each pass asks only for the bytes still missing and writes them at offset
                // totalBytes, so parts that arrive separately are joined in order.
                int received = this._socket.Receive(buffer, totalBytes, (count - totalBytes), SocketFlags.None); 
                // A return of 0 means the peer has closed its side.
                if (received == 0)
                    break;
                totalBytes += received; 
            } while (totalBytes < count); 
            return totalBytes; 
        }
    }
}
