/*
 * Serves files over TCP, one client at a time, using the length-prefixed message framing of
 * CYREVOSocket. Start runs a listen loop that accepts a connection, hands it to ProcessRequest and
 * rebuilds the listener after most failures; Terminate stops that loop from another thread by
 * clearing the shared running flag and closing the listener. ProcessRequest authenticates the
 * client through AuthServer, checks the requested path stays under the user's folder, sends the
 * file as DATA packets ending in an EOF message, then records usage. AppLogger and Port must be
 * set before Start, because both live in static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BRILERO.CYREVOFileIO;
using BRILERO.CYREVOServerInterface;
using BRILERO.CYREVOUtilities;

namespace BRILERO.CYREVOSockets
{
    public class TcpFileSend
    {
        /// <summary>
        /// Single shared instance created lazily by GetInstance; the constructor is private, so
        /// every caller gets this object.
        /// </summary>
        private static TcpFileSend _tcpFileTransfer; //the instance of this singleton
        private static byte[] _commBuffer = new byte[1000];
        private static IDDTLogger _appLogger; //Logger class
        private static int _port; //TCP port number for file transfer.

        /// <summary>
        /// Static, so the listener and the in-progress client socket are visible to Terminate and
        /// the test hooks while Start is blocked in Accept or a transfer.
        /// </summary>
        private static Socket _listenSocket;
        private static Socket _sendSocket;
        public string CYREVOVideoDirectory { get; set; }
        public ITVAAuthServer AuthServer { get; set; }
        public IDDTLogger AppLogger { set { _appLogger = value; } }
        public int Port { set { _port = value; } }
        /// <summary>
        /// Holds the error code of the most recent SocketException seen while running; Start resets
        /// it to 0.
        /// </summary>
        public int ErrorCode { get; set;}

        private bool _running = true;
        private TcpFileSend()
        {
        }

        /// <summary>
        /// Get the singleton instance of this class
        /// </summary>
        /// <returns>This class's single instance</returns>
        public static TcpFileSend GetInstance()
        {
            // The check and creation are not locked, so the first call should happen before other
            // threads use the class.
            if (_tcpFileTransfer == null)
            {
                _tcpFileTransfer = new TcpFileSend();
            }

            return _tcpFileTransfer;
        }

        public void Start()
        {
            _appLogger.Info(string.Format("***TcpFileSend started on TCP port {0}***", _port));
            this._running = true;
           
            this.ErrorCode = 0;
            // The outer loop rebuilds the listener after an error; it leaves only once Terminate
            // has cleared _running.
            while (_running)
            {
                try
                {
                    _listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    IPEndPoint ipLocal = new IPEndPoint(IPAddress.Any, _port);
                    _listenSocket.Bind(ipLocal);
                    // A backlog of 1 fits the design: requests are served one by one on this
                    // thread, so further clients wait or are refused until the current transfer
                    // ends.
                    _listenSocket.Listen(1);

                    // Ends after the request being served when Terminate has been called meanwhile.
                    while (_running)
                    {
                        // Accept blocks here; Terminate or TestRestart closing _listenSocket makes
                        // it throw a SocketException, which is how the loop gets interrupted.
                        Socket dataSocket = _listenSocket.Accept();
                        _sendSocket = dataSocket;
                        // ProcessRequest rethrows its failures, so one bad request drops out of
                        // this inner loop and the finally block below rebuilds the listener.
                        ProcessRequest(dataSocket);
                        _sendSocket = null;
                    }

                }
                catch (SocketException err)
                {
                    // When Terminate caused the exception it is a normal shutdown, so it is logged
                    // as info and ErrorCode is left alone.
                    if (!_running)
                    {
                        _appLogger.Info("TcpFileTransfer Closed");
                    }
                    else
                    {
                        _appLogger.Error("TcpFileSend", err);
                        this.ErrorCode = err.ErrorCode;
                    }
                }
                catch (Exception err)
                {
                    _appLogger.Error("TcpFileTransfer Error",err);
                }
                finally
                {
                    // Skipped after Terminate, so the outer while then ends; otherwise the
                    // listener is closed and rebuilt after a one-second pause.
                    if (_running)
                    {
                        //on error, restart this class.
                        this.CloseSocket();
                        //Give the socket a chance to close
                        System.Threading.Thread.Sleep(1000);
                        _appLogger.Info(string.Format("***TcpFileSend re-started on TCP port {0}****", _port));
                    }
                }
            }
        }

        public void Terminate()
        {
            this._running = false;
            // Clears the flag before closing so the exception raised in the blocked Accept is
            // treated as a shutdown, not a restart.
            this.CloseSocket();
        }

        public void TestRestart()
        {
            // Closes the listener while _running stays true, driving Start through its
            // error-and-restart path.
            if (_listenSocket != null)
                _listenSocket.Close();
        }

        public void TestSendFailure()
        {
            if (_sendSocket != null)
            {
                _appLogger.Info("***TestSendFailure - Forcing failure*****");
                // Closing the active client socket makes the ongoing send throw inside
                // ProcessRequest.
                CYREVOSocket cyrevoSocket = new CYREVOSocket(_sendSocket);
                cyrevoSocket.Close();   
            }
        }

        //Receive a request consisting of [username, token, UDID]
        //Send OK or AUTH_FAIL, then receive [filename, offset]
        //Send OK=[OK, filename, file_length] followed by the file, or FAIL=[FAIL, Reason]
       
        public void ProcessRequest(Socket socket)
        {
            CYREVOErrorCode openFileStatus = 0;
            var response = new List<String>();
            CYREVOSocket cyrevoSocket = new CYREVOSocket(socket);
            SendFile sendFile = null;

            try
            {
                //Recv an authentication info from client
                //[user,token,udid]
                List<String> txMessage = cyrevoSocket.ReceiveMessageList();
                // The message must be exactly [user, token, UDID]; the token is used for
                // validation but not logged.
                if (txMessage.Count != 3)
                {
                    throw new Exception("AcceptReceiveCallback - incorrect number of arguments (1)");
                }

                _appLogger.Info(string.Format("ProcessRequest: Received: {0} {1}", txMessage[0],txMessage[2]));
                
                CYREVOAuth cyrevoAuthReq = new CYREVOAuth(txMessage[0], txMessage[1], txMessage[2]);
                      
                //Validate the user (uses the CYREVO Server)
                if (ValidateUser(cyrevoAuthReq))
                {
                    response.Clear();
                    response.Add("OK");
                    cyrevoSocket.SendMessageList(response);

                    //Receive the next message - the file to transmit
                    txMessage = cyrevoSocket.ReceiveMessageList();
                    if (txMessage.Count != 2)
                    {
                        throw new Exception("ProcessRequest: AcceptReceiveCallback - incorrect number of arguments (2)");
                    }

                    _appLogger.Info(string.Format("ProcessRequest: File: {0} Offset: {1}",txMessage[0], txMessage[1]));            
                    response.Clear();

                    // The user name and file name come from the client, so both joined paths are
                    // checked below before any file is opened.
                    string userDirectory = String.Format("{0}\\{1}", CYREVOVideoDirectory, cyrevoAuthReq.user);
                    string fqFilename = String.Format("{0}\\{1}", userDirectory, txMessage[0]);
                    // Two checks: the user folder must lie inside the video folder, and the file
                    // must lie inside the user folder, so ".." parts or rooted names in either
                    // value are rejected.
                    if (!IsUnderDirectory(String.Format("{0}\\", CYREVOVideoDirectory), userDirectory) ||
                        !IsUnderDirectory(userDirectory, fqFilename))
                    {
                        throw new Exception("ProcessRequest: invalid file name");
                    }
                    // Convert.ToInt64 throws on a non-numeric offset, which reaches the catch
                    // below and is rethrown.
                    sendFile = new SendFile(fqFilename, Convert.ToInt64(txMessage[1]));

                    //Open the file
                    if ((openFileStatus = sendFile.OpenFile()) == CYREVOErrorCode.FileOk)
                    {
                        // Three items, matching the client's check for exactly three in the reply.
                        response.Add("OK");
                        response.Add(txMessage[0]); //filename only
                        response.Add(sendFile.FileLength().ToString());
                        cyrevoSocket.SendMessageList(response);
                        
                        //Send the file
                        long sentBytes = SendFile(cyrevoSocket, sendFile);
                        _appLogger.Info(string.Format("ProcessRequest: File: {0} Completed. ({1} bytes sent)", txMessage[0],sentBytes));

                        // Runs only after the whole file has been sent without an exception.
                        UdpatePCUsage(cyrevoAuthReq,txMessage[0]);
                    }
                    else
                    {
                        response.Add("FAIL");
                        response.Add(openFileStatus.ToString());
                        cyrevoSocket.SendMessageList(response);
                    }
                }
                else //failed to validate
                {
                    response.Clear();
                    response.Add("AUTH_FAIL");
                    cyrevoSocket.SendMessageList(response);
                }
            }
            catch (Exception err)
            {
                _appLogger.Error("File transfer failed in ProcessRequest(); re-throwing()", err);
                throw;
            }
            finally
            {
                // The socket is closed before the file, and both happen whether the request
                // succeeded, was refused or threw.
                cyrevoSocket.Close();
                if (sendFile != null)
                {
                    sendFile.CloseFile();
                }
            } 
        }

        private static bool IsUnderDirectory(string baseDirectory, string path)
        {
            // Trimming trailing separators and adding exactly one keeps "C:\videos" from matching
            // "C:\videos2\x"; GetFullPath resolves ".." first, and the comparison ignores case.
            string fullBase = Path.GetFullPath(baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private bool ValidateUser(CYREVOAuth auth)
        {
            _appLogger.Info("Authorizing...");
            try
            {
                // Success means the call returned without throwing; any exception counts as a
                // failed login and becomes AUTH_FAIL for the client.
                AuthServer.CYREVO1_UserVerify(auth);
                _appLogger.Info("Authorization complete");
                return true;
            }
            catch (Exception err)
            {
                _appLogger.Error("Authorization failed", err);
                return false;
            }
        }

        private void UdpatePCUsage(CYREVOAuth auth,string filename)
        {
            _appLogger.Info("Udpating PC Usage for file download");
            var usage = new CYREVOServerInterface.CYREVOUsage[1];

            filename = FileIO.GetNameWithoutExtension(filename);
            // The record uses the file name without its extension and the current local time as
            // text.
            usage[0] = new CYREVOUsage(filename,DateTime.Now.ToString(),"X","",0);

            try
            {
                this.AuthServer.CYREVO1_PCUsagePut(auth,usage);
                _appLogger.Info("PC Usage update complete");
            }
            catch (Exception err)
            {
                // Usage failures are logged and swallowed so a finished download is not reported
                // as a failed transfer.
                _appLogger.Error("PC Usage update Failed:", err);
            }
        }

        /// <summary>
        /// Sends the designated file to the client as messages.  
        /// Expects the fqFilename to exist and be valid.
        /// </summary>
        /// <returns>
        /// The number of file bytes sent.
        /// </returns>
        private long SendFile(CYREVOSocket cyrevoSocket, SendFile transmitFile)
        {
            bool receivedEOF = false;
            int readFileBytes;
            long byteCount = 0;

            // Each DATA packet carries at most 4096 file bytes, well under the 32768-byte limit
            // ReceiveSync accepts.
            byte[] bytes = new byte[4096]; 

            while (!receivedEOF)
            {
                //read upto bytes.length chars from the file into byte Array bytes and stop at EOF 
                readFileBytes = transmitFile.FileStream.Read(bytes, 0, bytes.Length);

                 if (readFileBytes > 0)
                 {
                     byteCount += readFileBytes;
                     // The buffer is shrunk so a short final read does not send stale bytes from
                     // the previous read.
                     if (readFileBytes < bytes.Length)
                         Array.Resize(ref bytes, readFileBytes);
                     //send out a DATA message with the 'packet' buffer.
                     cyrevoSocket.SendDataBuffer("DATA", bytes);   
                 }

                // Compares against the current buffer length, which may already have been shrunk
                // above. For a 5000-byte file: the first read sends 4096 bytes; the second reads
                // 904, shrinks the buffer to 904 and sends it; 904 is not below 904, so the loop
                // reads again, gets 0 and then sends EOF.
                if (readFileBytes < bytes.Length)
                {
                    //send out an EOF message
                    List<String> txMessage = new List<string>();
                    txMessage.Add("EOF");
                    // EOF goes as a plain message list; the receiver's loop ends when the decoded
                    // prefix equals "EOF".
                    cyrevoSocket.SendMessageList(txMessage);
                    receivedEOF = true;
                }
            }

            return byteCount;
        }
       
        private void CloseSocket()
        {
            if (_listenSocket != null)
            {
                try
                {
                    // The message says whether Start will rebuild the listener, based on _running
                    // at the time of closing.
                    _appLogger.Info(String.Format("***TcpFileTransfer Closing listener socket. {0}***",_running ? "Will restart in 1 second":"Shutting down"));
                    _listenSocket.Close();
                    // Cleared so a later CloseSocket or TestRestart call does nothing for an
                    // already closed listener.
                    _listenSocket = null;
                }
                catch (Exception err)
                {
                    _appLogger.Error("CloseSocket",err);
                }
            }
        }
    }
}
