/*
 * Implements the dynamic-loader API over TCP. StreamConnect opens and authenticates a secure
 * stream to the adapter. ClientConnect parses the connection string, picks that stream or a new
 * plain one, and registers a ClientHandler under a fresh client id; later calls look up that
 * handler by id and exchange request and reply messages through it. Ids come from a static pool
 * shared by all instances, while the id-to-handler map belongs to each instance and is guarded by
 * a lock. SocketConnection reads a socket asynchronously, cuts the incoming bytes into messages
 * and passes them to a dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.GenericRp1210;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.AuthService;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
    public class Rp1210OnTcpIp : IRp1210DynamicLoader, IDisposable
    {
        #region Private Static Members
        /// <summary>
        /// This field is static, so client ids are unique across every instance in the process. Ids
        /// return to the pool on disconnect and on a failed connect.
        /// </summary>
        private static ClientIdIsCollection ClientIds = new ClientIdIsCollection(127);
        #endregion

        /// <summary>
        /// Holds the authenticated stream from StreamConnect. It stays set until StreamDisconnect,
        /// and ClientConnect shares it among all clients that ask for SSL.
        /// </summary>
        StreamConnection secureStream;

        /// <summary>
        /// Sent in the auth init header and required back unchanged in the adapter's reply. A
        /// different version makes StreamConnect throw.
        /// </summary>
        private const byte SupportedDongleProtocolVersion = 4;

        /// <summary>
        /// Maps each client id to its handler. It is only touched under syncObject, through the
        /// three helpers below.
        /// </summary>
        private Dictionary<int, ClientHandler> handlers = new Dictionary<int, ClientHandler>();

        private DoubleLog log = new DoubleLog(typeof(Rp1210OnTcpIp));

        private readonly Object syncObject = new Object();
       
        /// <summary>
        /// Initializes a new instance of the <see cref="Rp1210OnTcpIp" /> class.
        /// </summary>
        public Rp1210OnTcpIp()
        {
            
        }


        #region IDisposable Members

        public void Dispose()
        {
            
        }
        #endregion

        #region IRp1210DynamicLoader Members

        public bool IsRp1210A
        {
            get { return false; }
        }

        public string Rp1210Version
        {
            get { return "C"; }
        }

        public bool IsRP1210C
        {
            get { return false; }
        }


        public int? GetHardwareStatusLengthOverride()
        {
            return 64;
        }

        /// <summary>
        /// Disconnects the shared secure stream and clears the field so that StreamConnect can run
        /// again. Handlers that still hold the stream are not closed here.
        /// </summary>
        public void StreamDisconnect()
        {
            secureStream?.Disconnect();
            secureStream = null;
        }

        public short StreamConnect(IAuthService authService, IPAddress ipAddress)
        {
            if (ipAddress == null) throw new ConnectException("TCPIPAddress not defined.");
            
            int port = 15027;

            // If a stream is already open, the call returns 502 without touching it, so
            // StreamDisconnect must be called first.
            if (secureStream != null) return 502;

            secureStream = AdapterTcpConnection.Instance.Connect(new Endpoint()
            {
                Ip = ipAddress.ToString(),
                Port = port
            }, true);

            // The handshake runs in order: send the init request, check the version and
            // certificate in the reply, let authService answer that reply, then send its token.
            // Any nonzero code stops the sequence and is returned as it is, leaving secureStream
            // assigned.
            var authInitReq = new InitAuthSend(new AuthInitReqMsg()
                {
                    header = new AuthMsgHeader() {length = 5, type = 0, version = SupportedDongleProtocolVersion},
                    mode = 1
                });
            AuthReqMsg1 adapterRespMsg;
            var errorCode = secureStream.InitAuthorization(authInitReq, out adapterRespMsg);
            if (errorCode != 0)
            {
                return errorCode;
            }

            if (adapterRespMsg.header.version != SupportedDongleProtocolVersion)
            {
                throw log.Both.Error(new VocomIIV3Exception(
                    $"VocomII V3 Dongle used protocol version {adapterRespMsg.header.version} when expected protocol version was {SupportedDongleProtocolVersion}."));
            }

            // A failed certificate check throws instead of returning a code, in the same way as
            // the version check above.
            if (!Security.CheckCertificate(adapterRespMsg))
            {
                throw log.Both.Error(new VocomIIV3Exception($"VocomII V3 Dongle was expected to use the same certificate for authentication as for TLS but different certificates were used."));
            }

            var authResp = authService.Request(adapterRespMsg);

            if (authResp.status != 0)
            {
                return authResp.status;
            }

            errorCode = secureStream.SendAuthResponse(new AuthTokenSend(authResp));

            if (errorCode != 0)
            {
                return errorCode;
            }

            return 0;

        }
        public short ClientConnect(int client, short deviceID, string protocol, int txBufferSize, int rcvBufferSize,
            short isAppPacketizingIncomingMsgs)
        {
            
            // Splitting on all three separators flattens keys and values into one list, so each
            // value is the element after its key. "Proto:Baud=500,TCPIPAddress=x,UseSSL=false"
            // yields Proto, Baud, 500, TCPIPAddress, x, UseSSL, false, and the address found is x.
            // Key matching ignores case.
            string[] connectionElements = protocol.Split(':', '=', ',');
            string ipAddressString =
                connectionElements.SkipWhile(s =>
                            !s.ToLower().Equals("tcpipaddress") && 
                            !s.ToLower().Equals("ipv4addr"))
                        .Skip(1)
                        .FirstOrDefault();

            if (ipAddressString == null) throw new ConnectException("TCPIPAddress not defined in connection string.");

            int port = 27015;
            StreamConnection stream;
            // UseSSL must be present and hold true or false. A missing key gives null, and
            // Boolean.Parse throws on that and on any other text.
            var useSsl = Boolean.Parse(connectionElements
                                    .SkipWhile(s => !s.ToLower().Equals("usessl")).Skip(1).FirstOrDefault());
            // SSL clients reuse the stream from StreamConnect and get 149 when there is none.
            // Other clients get a new plain connection to the address from the string.
            if (useSsl == true)
            {
                stream = secureStream;
                if (stream == null) return 149;
            }
            else
            {
                stream = AdapterTcpConnection.Instance.Connect(new Endpoint()
                {
                    Ip = ipAddressString,
                    Port = port
                }, false);
            }
        
            // The string is split again, this time keeping key=value pairs whole, to rebuild the
            // protocol text without the address and SSL settings. Elements whose text contains any
            // of those keys are dropped; the first kept element follows a colon and the rest
            // follow commas. The example above becomes "Proto:Baud=500".
            connectionElements = protocol.Split(':',',');

            var vocom2ProtocolString = new StringBuilder();
            vocom2ProtocolString.Append(connectionElements[0]);
            bool firstDone = true;
            for (int i = 1; i < connectionElements.Length; i++)
            {
                if (!connectionElements[i].ToLower().Contains("tcpipaddress") &&
                    !connectionElements[i].ToLower().Contains("ipv4addr") &&
                    !connectionElements[i].ToLower().Contains("usessl"))
                {
                    if (firstDone)
                    {
                        vocom2ProtocolString.Append(":");
                        firstDone = false;
                    }
                    else
                    {
                        vocom2ProtocolString.Append(",");
                    }
                    vocom2ProtocolString.Append(connectionElements[i]);
                }
            }

            // The handler is mapped before the connect request goes out. On failure it is closed
            // and unmapped, and only then is its id freed, so a reissued id cannot hit a duplicate
            // key in AddHandler.
            var id = ClientIds.GetNextClientId();
            if (id < 128)
            {
                var nextHandler = new ClientHandler(id, stream);
                AddHandler(id, nextHandler);

                var sendData = new ClientConnectSend(id, 0, vocom2ProtocolString.ToString());
                Rp1210Message message;
                var status = nextHandler.SendReceive(sendData, out message);
                ClientConnectReturn returnData = message as ClientConnectReturn;
                // A transport failure returns the send status. A transport success with a nonzero
                // adapter return value returns that value cast to short. In both cases the client
                // is torn down.
                if (status == 0 && returnData.ReturnValue != 0)
                {
                    nextHandler.Close();
                    RemoveHandler(id);
                    ClientIds.FreeClientId(id);
                    return (short)returnData.ReturnValue;
                }
                else if (status != 0)
                {
                    nextHandler.Close();
                    RemoveHandler(id);
                    ClientIds.FreeClientId(id);
                    return status;
                }
            }

            // On success the new id itself is the result.
            return (short)id;
        }
        #region Handlers, used for mapping Client Ids to clients, stream connections and receive BufferRelay
        private bool RemoveHandler(int clientId)
        {
            lock (syncObject)
            {
                return handlers.Remove(clientId);
            }
        }
        private void AddHandler(int clientId, ClientHandler handler)
        {
            lock (syncObject)
            {
                handlers.Add(clientId, handler);
            }
        }
        /// <summary>
        /// Returns null for an unknown id, and callers turn that into an invalid-client result.
        /// </summary>
        private ClientHandler GetHandler(short clientId)
        {
            lock (syncObject)
            {
                if (handlers.ContainsKey(clientId))
                {
                    return handlers[clientId];
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        public short ClientDisconnect(short clientID)
        {
            ClientHandler clientHandler = GetHandler(clientID);
            if (clientHandler == null)
            {
                return (short)ErrorCodes.ErrInvalidClientId;
            }

            var sendData = new ClientDisconnectSend(clientID);
            Rp1210Message message;
            // The reply and status of the disconnect exchange are ignored. The handler is closed
            // and the id released whatever the adapter answers, and the call returns 0.
            clientHandler.SendReceive(sendData, out message);
            
            clientHandler.Close();
            RemoveHandler(clientHandler.ClientId);
            ClientIds.FreeClientId(clientID);

            return 0;
        }

        public short SendMessage(short clientID, byte[] clientMessage, short messageSize, short notifyStatusOnTx,
            short blockOnSend)
        {
            ClientHandler clientHandler = GetHandler(clientID);
            if (clientHandler == null)
            {
                return (short)ErrorCodes.ErrInvalidClientId;
            }

            // Only the first messageSize bytes are sent, and a larger messageSize sends the whole
            // array because Take stops at the end. The message is sent without waiting for a
            // reply, and the send status is the result.
            byte[] messageData = clientMessage.Take(messageSize).ToArray();
            var sendData = new SendMessageSend(clientID, messageData);
            var status = clientHandler.Send(sendData);

            var clientMessageAndProtocol = new FormattedArray<byte>("{0:X2}",
                clientMessage, messageSize);
            log.Private.Debug($"SendMessage: {clientMessageAndProtocol}");

            return status;
        }

        public short ReadMessage(short clientId, byte[] apiMessage, short bufferSize, short blockOnRead)
        {
            ClientHandler clientHandler = GetHandler(clientId);
            if (clientHandler == null)
            {
                // ReadMessage gives errors as negative codes, so they cannot pass for a length.
                return -129;
            }
            byte[] data = null;
            short bytes = 0;
            // A blockOnRead of 0 polls once and may return 0. Any other value loops on
            // WaitForMessage until it returns nonzero, so a negative result also ends the wait.
            if (blockOnRead == 0)
            {
                bytes = clientHandler.GetMessage(out data);
            }
            else
            {
                while (0== (bytes = clientHandler.WaitForMessage(out data)))
                { }
            }
            
            if (bytes > 0)
            {
                // -141 is returned when the message does not fit the caller's buffer; nothing is
                // copied then.
                if (bytes > bufferSize)
                {
                    return -141;
                }
                Array.Copy(data, apiMessage, bytes);
            }
            
            var apiMessageAndProtocol = new FormattedArray<byte>("{0:X2}",
                apiMessage, bytes);
            log.Private.Debug($"ReadMessage: {apiMessageAndProtocol}");



            return bytes;
        }



        public short SendCommand(short commandNumber, short clientId, byte[] clientCommand, short messageSize)
        {
            ClientHandler clientHandler = GetHandler(clientId);
            if (clientHandler == null)
            {
                return (short)ErrorCodes.ErrInvalidClientId;
            }
            // SetBlockingTimeout is answered with 0 and never sent.
            if (commandNumber == (short)Torronix.ApciPlus.Rp1210.Command.SetBlockingTimeout)
            {
                return 0;
            }

            var sendData = new SendCommandSend(clientId, commandNumber, clientCommand);
            Rp1210Message message;
            var status = clientHandler.SendReceive(sendData, out message);
            if( 0 == status)
            {
                var commandMessage = message as SendCommandReturn;
                // The adapter's returned buffer is copied back into the caller's array, truncated
                // to the shorter of the two. An 8-byte reply into a 4-byte array copies 4 bytes.
                var len= Math.Min(commandMessage.ClientCommand.Length, clientCommand.Length);
                Array.Copy(commandMessage.ClientCommand, clientCommand, len);
                return (short)commandMessage.ReturnValue;
            }
            // A failed send/receive returns its status.
            return status;
        }

        public void ReadVersion(StringBuilder dllMajorVersion, StringBuilder dllMinorVersion,
            StringBuilder apiMajorVersion, StringBuilder apiMinorVersion)
        {
            // Fixed strings are appended here, and nothing is asked of the adapter.
            dllMajorVersion.Append("1");
            dllMinorVersion.Append("59");
            apiMajorVersion.Append("4");
            apiMinorVersion.Append("0");
        }

        public short ReadDetailedVersion(short clientId, StringBuilder apiVersionInfo, StringBuilder dllVersionInfo,
                   StringBuilder fwVersionInfo)
        {
            ClientHandler clientHandler = GetHandler(clientId);
            if (clientHandler == null)
            {
                return (short)ErrorCodes.ErrInvalidClientId;
            }
            // The API and DLL strings are appended before the exchange, so they are filled even
            // when the firmware query fails.
            apiVersionInfo.Append("4.0");
            dllVersionInfo.Append("1.0.0.0");

            Rp1210Message sendData = new ReadDetailedVersionSend(clientId);
            Rp1210Message message;
            var status = clientHandler.SendReceive(sendData, out message);
            if (status == 0)
            {
                ReadDetailedVersionReturn returnData = message as ReadDetailedVersionReturn;
                fwVersionInfo.Append(returnData.FwVersion);
            }

            return status;
        }

        public short GetErrorMsg(short errorCode, StringBuilder description)
        {
            // The code is cast to ErrorCodes and its name appended. A value with no enum member
            // appends the number itself as text.
            description.Append(((ErrorCodes)errorCode).ToString());
            return 0;
        }

        public short GetLastErrorMsg(short errorCode, out int subErrorCode, StringBuilder description, short clientId)
        {
            // Returns 154 and leaves description empty, with subErrorCode set to 0.
            subErrorCode = 0;
            return 154;
        }


        public short GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest)
        {
            ClientHandler clientHandler = GetHandler(clientId);
            if (clientHandler == null)
            {
                return (short)ErrorCodes.ErrInvalidClientId;
            }
            var sendData = new GetHardwareStatusSend(clientId);
            Rp1210Message message;
            var status = clientHandler.SendReceive(sendData, out message);
            if (status == 0)
            {
                GetHardwareStatusReturn returnData = message as GetHardwareStatusReturn;
                // An info block larger than infoSize returns 141 and copies nothing into
                // clientInfo.
                if (returnData.ClientInfo.Length > infoSize)
                {
                    return 141;
                }
                Array.Copy(returnData.ClientInfo, clientInfo, returnData.ClientInfo.Length);
            }

            return status;

        }

        public short Ioctl(short clientId, int ioctlId, byte[] input, byte[] output)
        {
            return 0;
        }



        
        #endregion
    }

    /// <summary>
    /// Owns one socket and reads it without blocking. Each completed receive adds bytes to a
    /// ReceiveState buffer, complete messages are cut out and handed to the MessageDispatcher, and
    /// a new receive is started. socketLock guards the socket field, which Disconnect sets to null;
    /// after that, sends return false and pending callbacks return quietly.
    /// </summary>
    internal class SocketConnection
    {
        private class ReceiveBuffer
        {
            private char[] buffer = new char[8192];

            public ReceiveBuffer()
            {
            }
        }

        private ITcpSocket socket;

        /// <summary>
        /// Raised at most once per socket, from inside Disconnect while socketLock is held.
        /// </summary>
        public event Action SocketDisconnected;

        private object socketLock = new object();

        private static IDebugLog log = Architecture.NetFactory.CreateLog("APCI-TCP");

        /// <summary>
        /// Reading starts before the constructor returns, so the dispatcher must be ready to accept
        /// messages at once.
        /// </summary>
        public SocketConnection(ITcpSocket socket, MessageDispatcher dispatcher)
        {
            this.socket = socket;
            this.Dispatcher = dispatcher;
            Running = true;

            // Start recieving
            StartRead();
        }

        public bool IsConnected
        {
            get
            {
                lock (socketLock)
                {
                    if (socket != null)
                    {
                        return this.socket.Connected;
                    }
                }
                return false;
            }
        }

        public MessageDispatcher Dispatcher { get; private set; }

        private void StartRead()
        {
            // One ReceiveState is created per connection and passed through every receive, so a
            // partial message survives between callbacks.
            var state = new ReceiveState<ITcpSocket>(this.socket);
            BeginReceive(state);
        }

        private void BeginReceive(ReceiveState<ITcpSocket> receiveState)
        {
            ITcpSocket socket = receiveState.Receiver;
            var buffer = receiveState.GetReceiveBuffer();
            // Receives into the free tail of the buffer, so bytes left over from an incomplete
            // message stay in front of the new ones.
            socket.BeginReceive(buffer.Array, buffer.FreeIndex, buffer.FreeLength, this.ReceiveCallback, receiveState);
        }

        /// <summary>
        /// Called when the socket receives data asynchronously (Started by a call to BeginReceive)
        /// </summary>
        /// <param name="ar"></param>
        protected void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                int bytesRead = 0;

                ReceiveState<ITcpSocket> state = (ReceiveState<ITcpSocket>)ar.AsyncState;
                // EndReceive runs under the lock and only while the socket field is set. After
                // Disconnect the callback returns without starting another read, which ends the
                // loop.
                lock (socketLock)
                {
                    var sock = socket;
                    if (sock == null)
                        return;
                    bytesRead = sock.EndReceive(ar);
                }
                if (bytesRead > 0)
                {
                    // There  might be more data, so store the data received so far.
                    state.AccountForReadBytes(bytesRead);
                    log.Info(string.Format("Receive: {0}", state.Buffer.ToString()));
                    // A malformed message throws out of DispatchMessage. The whole buffer is then
                    // dropped and reading goes on, rather than the socket being closed.
                    try
                    {
                        DispatchMessage(state);
                    }
                    catch (Exception ex)
                    {
                        state.ClearBuffer();
                        log.Error(string.Format("Buffer Cleared due to:{0}", ex.ToString()));
                    }

                    // Begin a new recieve to keep reading.
                    BeginReceive(state);
                }
                else
                {
                    // A zero-byte result means the peer closed the socket; reading stops.
                    log.Info("Socket Closed at other end.");
                    this.Disconnect();
                }
            }
            catch (System.ObjectDisposedException ex)
            {
                // A disposed socket is logged without calling Disconnect, while any other error
                // below closes the connection.
                log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                this.Disconnect();
            }
        }

        private void DispatchMessage(ReceiveState<ITcpSocket> receiveState)
        {
            Buffer buffer = receiveState.Buffer;
            int start = buffer.DataIndex;
            int end = buffer.FreeIndex;

            // Walks the bytes between DataIndex and FreeIndex one message at a time. With 30 bytes
            // waiting, a 14-byte message is dispatched and counted as processed, and then the
            // remaining 16 are parsed. If they are not yet a whole message, null stops the loop
            // and they wait for the next receive.
            for (int current = start; current < end;)
            {
                Rp1210Message message = Rp1210Message.CreateMessageFromVocom2(buffer.Array, current, end - current);
                if (message == null)
                {
                    // Not a valid message (yet), it will still be in the receive buffer and handled when a new part has arrived.
                    return;
                }

                // Unknown message types are not dispatched but are still consumed, so parsing
                // stays aligned on message boundaries.
                if (!(message is UnknownMessage))
                {
                    Dispatcher.PutReceivedMessge(message);
                }
                int byteLength = message.Length;
                // A length under the 10-byte header, or beyond the bytes available, cannot be
                // consumed. The exception reaches ReceiveCallback, which clears the buffer.
                if (byteLength < 10 || byteLength > end - current)
                {
                    throw new Exception(string.Format("Invalid message length {0}, {1} bytes available.", byteLength, end - current));
                }

                receiveState.AccountForProcessedBytes(byteLength);
                current += byteLength;
            }
        }

        public bool Running { get; set; }

        public void Disconnect()
        {
            lock (socketLock)
            {
                if (socket != null)
                {
                    // The socket is shut down only if it is connected. Closing it and clearing the
                    // field happen either way, and the null check makes later calls do nothing.
                    if (socket.Connected)
                    {
                        socket.ShutdownBoth();
                    }
                    socket.Close();
                    socket = null;

                    // Notify that the socket got disconnected
                    if (SocketDisconnected != null)
                    {
                        SocketDisconnected();
                    }
                }
            }
        }

        public bool SendData(byte[] data)
        {
            lock (socketLock)
            {
                if (socket == null)
                    return false;
                // The send happens under the lock, so Disconnect cannot close the socket partway
                // through the call. A false result tells the caller the connection is gone, and
                // only the first 20 bytes are logged.
                socket.send(data);
            }
            log.Info(string.Format("Send   : {0}", FormattedArray<byte>.Format("{0:X2}", " ", data, Math.Min(data.Length, 20))));
            return true;
        }
    }
}
