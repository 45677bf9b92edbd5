using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using BRILERO.CYREVOFileIO;
using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOSockets
{
    /// <summary>
    /// Client side of one download: one connection per call, a three-item auth list, then a [file
    /// name, offset] request, then DATA messages written to the caller's stream until EOF.
    /// </summary>
    public class TcpFileReceive
    {
        private readonly ReceiveFile _rxFile;
        private readonly string _remoteIp;
        private readonly int _remotePort;
        private readonly CYREVOAuth _auth;
        private Socket _socket;

        /// <summary>
        /// Object for receiving a file from the TCP file transfer server,
        /// and sending user authorization and requested file name and offset
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="rxFile"></param>
        /// <param name="remoteIp"></param>
        /// <param name="remotePort"></param>
        public TcpFileReceive(CYREVOAuth auth, ReceiveFile rxFile, string remoteIp, int remotePort)
        {
            _rxFile = rxFile;
            _remotePort = remotePort;
            _remoteIp = remoteIp;
            _auth = auth;
        }

        public long ReceiveFile(receiveBytesCallback callback)
        {
            long receivedBytes = 0;

            // A new socket is made on every call; the finally block shuts it down whether the
            // exchange succeeds or throws.
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            var cyrevoSocket = new CYREVOSocket(_socket);

            try
            {
                IPAddress ipAddress = IPAddress.Parse(_remoteIp);
                IPEndPoint remoteEdp = new IPEndPoint(ipAddress, this._remotePort);

                _socket.Connect(remoteEdp);
                // If Connect returns without a connection, nothing is sent and 0 is returned.
                if (_socket.Connected)
                {
                    List<String> txMessage = new List<string>();

                    //send authentication messagelist 
                    txMessage.Add(_auth.user);
                    txMessage.Add(_auth.token);
                    txMessage.Add(_auth.UDID);
                    cyrevoSocket.SendMessageList(txMessage);

                    //receive authentication response messagelist - expecting a single response (status)
                    txMessage = cyrevoSocket.ReceiveMessageList();
                    // The server answers authentication with exactly one item, "OK" or a failure
                    // word such as "AUTH_FAIL".
                    if (txMessage.Count != 1)
                    {
                        throw new Exception(
                            String.Format("Expected 1 response. Received {0}", txMessage.Count));
                    }

                    if (txMessage[0] != "OK") //return FAIL, AUTH_FAIL
                    {
                        throw new Exception(String.Format("Download failed {0}", txMessage[0]));
                    }

                    //got authentication OK - send filename and offset
                    txMessage.Clear();
                    txMessage.Add(_rxFile.ServerFileName);
                    txMessage.Add(_rxFile.Offset.ToString());
                    cyrevoSocket.SendMessageList(txMessage);

                    //receive response [OK, File Name, Length] or [FAIL, Reason]
                    txMessage = cyrevoSocket.ReceiveMessageList();
                    // A success reply has three items [OK, name, length]; a [FAIL, reason] reply
                    // has two, so a failure ends here with this exception.
                    if (txMessage.Count != 3)
                    {
                        throw new Exception(
                            String.Format("Expected 1 response. Received {0}", txMessage.Count));
                    }

                    // Bytes are counted from this transfer only, not from the requested offset.
                    receivedBytes = WaitForData(cyrevoSocket, callback);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                cyrevoSocket.Close();
            }
            return receivedBytes;
        }

        /// <summary>
        /// The file server will now send the requested file
        /// as a series of DATA messages, terminated by an EOF.
        /// </summary>
        private long WaitForData(CYREVOSocket cyrevoSocket, receiveBytesCallback callback)
        {
            byte[] rxPacket;
            string cmd;
            long byteCounter = 0;

            do
            {
                // Each message is handed back as a prefix plus payload. The EOF message carries no
                // payload, so a null buffer means only that the command is checked.
                cmd = cyrevoSocket.ReceiveDataBuffer(out rxPacket);
                if (rxPacket != null)
                {
                    _rxFile.FileStream.Write(rxPacket, 0, rxPacket.Length);

                    byteCounter += rxPacket.Length;
                    
                    //If callback returns true, then return EOF
                    bool earlyEnd = callback(byteCounter);
                    // Setting cmd to "EOF" stops reading, but the socket is closed with the rest
                    // of the file unread.
                    if (earlyEnd)
                    {
                        cmd = "EOF";
                    }
                }
            } while (cmd != "EOF");

            return byteCounter;
        }

        /// <summary>
        /// Returning true asks the receive loop to stop early. The byte count passed in is the
        /// running total so far.
        /// </summary>
        public delegate bool receiveBytesCallback(long byteCount);
    }
}
