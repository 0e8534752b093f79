/*
 * Wraps a byte stream as a message connection: the constructor starts a chain of asynchronous
 * reads, and each completed read is either parsed as an authorization reply or split into RP1210
 * messages for the dispatcher. With an SslStream the TLS handshake runs first, and the connection
 * stays unauthorized until InitAuthorization gets a reply and SendAuthResponse succeeds; after
 * that, outgoing and incoming data carry a 6-byte header. Plain streams start authorized and never
 * use the header. streamlock guards the stream reference, which Disconnect nulls to end the read
 * chain, and writeLock serializes writes.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Threading;
using Torronix.ApciPlus.AuthService;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
  internal class StreamConnection
  {
    private static readonly DoubleLog Log = new DoubleLog(typeof(StreamConnection));
    private Stream stream;
    private readonly object streamlock = new object();
    private readonly bool isSsl;
    /// <summary>
    /// Defaults to NotAuthorized; ReceiveCallback uses it to choose between auth-reply parsing and
    /// message dispatch, and SendData uses it to decide whether to add the header.
    /// </summary>
    private State state;
    /// <summary>
    /// Set by handleInitAuthResponse on the receive path to release InitAuthorization, which waits
    /// on it.
    /// </summary>
    private readonly AutoResetEvent GotInitAuthRespone = new AutoResetEvent(false);
    private AuthReqMsg1 initAuthResponse;
    /// <summary>
    /// Size of the header that SendData prepends and DispatchMessage skips on SSL connections once
    /// authorized.
    /// </summary>
    private const int ActiaProxyHeaderLength = 6;
    /// <summary>
    /// Taken before streamlock in SendData; keep that lock order.
    /// </summary>
    private object writeLock = new object();


    /// <summary>
    /// The TLS handshake is synchronous, allows TLS 1.2 only, offers no client certificates and
    /// skips revocation checking, so the constructor blocks until it completes or throws; reading
    /// starts only after it.
    /// </summary>
    public StreamConnection(Stream stream, MessageDispatcher dispatcher, string targetHost)
    {
      this.stream = stream;
      Dispatcher = dispatcher;
      Running = true;
      SslStream sslStream = stream as SslStream;
      if (sslStream != null)
      {
        isSsl = true;
        sslStream.AuthenticateAsClient(targetHost, null, System.Security.Authentication.SslProtocols.Tls12, false);
      }
      else
      {
        // Plain streams skip the authorization exchange and dispatch messages from the first read.
        state = State.Authorized;
      }
      StartRead();
    }


    /// <summary>
    /// True only while the stream has not been disconnected and still reports CanRead.
    /// </summary>
    public bool IsConnected
    {
      get
      {
        lock (streamlock)
        {
          if (stream != null)
          {
            return stream.CanRead;
          }
        }
        return false;
      }
    }


    public MessageDispatcher Dispatcher { get; private set; }

    /// <summary>
    /// Creates the receive state once; the same state and its buffer are reused by every later read
    /// in the chain.
    /// </summary>
    private void StartRead()
    {
      var receiveState = new ReceiveState<Stream>(stream);
      BeginReceive(receiveState);
    }


    /// <summary>
    /// Reads into the free tail of the buffer, so unparsed bytes from earlier reads stay in front
    /// of the new ones.
    /// </summary>
    private void BeginReceive(ReceiveState<Stream> receiveState)
    {
      Stream streamer = receiveState.Receiver;
      Buffer buffer = receiveState.GetReceiveBuffer();

      streamer.BeginRead(buffer.Array, buffer.FreeIndex, buffer.FreeLength,
        ReceiveCallback, receiveState);
    }


    /// <summary>
    /// Completes one read and starts the next unless the stream is gone or closed, so only one read
    /// is outstanding at a time.
    /// </summary>
    protected void ReceiveCallback(IAsyncResult ar)
    {
      try
      {
        Log.Private.Debug("Enter ReceiveCallback");
        try
        {
          int bytesRead = 0;
          var receiveState = (ReceiveState<Stream>)ar.AsyncState;
          lock (streamlock)
          {
            var s = stream;
            // A null stream means Disconnect already ran; returning here ends the read chain
            // without restarting it.
            if (s == null)
            {
              return;
            }
            // EndRead runs under streamlock so Disconnect cannot close the stream between the null
            // check and this call.
            bytesRead = s.EndRead(ar);
          }
          if (bytesRead > 0)
          {
            receiveState.AccountForReadBytes(bytesRead);
            Log.Private.Debug($"Receive: {receiveState.Buffer}");
            try
            {
              switch (state)
              {
                case State.NotAuthorized:
                  handleInitAuthResponse(receiveState);
                  break;
                case State.Authorized:
                  DispatchMessage(receiveState);
                  break;
                case State.AuthorizationFailed:
                default:
                  // AuthorizationFailed is never assigned in this class; reaching it throws into
                  // the catch below, which drops the buffered bytes.
                  throw new ArgumentOutOfRangeException();
              }
            }
            catch (Exception e)
            {
              // A parse or dispatch error discards all buffered bytes but keeps the connection
              // reading.
              receiveState.ClearBuffer();
              Log.Private.Debug($"Error: Buffer Cleared due to:{e}");
            }

            BeginReceive(receiveState);
          }
          else
          {
            // Zero bytes means the remote side closed the stream.
            Log.Private.Debug("Socket Closed at other end.");
            Disconnect();
            Log.Private.Debug($"Got {bytesRead} bytes. Stopped Receiving.");
          }
        }
        catch (ObjectDisposedException e)
        {
          // Logged only: no Disconnect and no further read.
          Log.Private.Error(e);
        }
        catch (Exception e)
        {
          Log.Private.Error(e);
          // Any other failure tears the connection down, which raises StreamDisconnected if the
          // stream was still set.
          Disconnect();
        }
      }
      finally
      {
        Log.Private.Debug("Leave ReceiveCallback");
      }
    }


    /// <summary>
    /// Parses as many complete messages as the buffer holds and marks each one processed; a null
    /// from the parser means the rest is incomplete and stays buffered for the next read.
    /// </summary>
    private void DispatchMessage(ReceiveState<Stream> receiveState)
    {
      Buffer buffer = receiveState.Buffer;
      int startIndex = buffer.DataIndex;
      int endIndex = buffer.FreeIndex;
      int currIndex = startIndex;
      int length = endIndex - currIndex;
      int actiaProxyMsgProcessed = 0;

      // Only the first message of each pass is preceded by the header: its 6 bytes are skipped and
      // counted with that message, then the count resets. Example: 26 buffered bytes holding one
      // 20-byte message give currIndex = DataIndex + 6, length 20, and 26 processed bytes.
      if (isSsl)
      {
        currIndex += ActiaProxyHeaderLength;
        length -= ActiaProxyHeaderLength;
        actiaProxyMsgProcessed = ActiaProxyHeaderLength;
      }
      while (currIndex < endIndex)
      {
        Rp1210Message rp1210Message = Rp1210Message.CreateMessageFromVocom2(buffer.Array, currIndex, length);

        if (rp1210Message == null)
        {
          return;
        }
        // UnknownMessage instances are consumed from the buffer but not dispatched.
        if (!(rp1210Message is UnknownMessage))
        {
          Dispatcher.PutReceivedMessge(rp1210Message);
        }
        int bytesProcessed = rp1210Message.Length + actiaProxyMsgProcessed;

        receiveState.AccountForProcessedBytes(bytesProcessed);
        currIndex += rp1210Message.Length;
        actiaProxyMsgProcessed = 0;

        length = endIndex - currIndex;
      }
    }


    public bool Running { get; set; }

    public event Action StreamDisconnected;

    /// <summary>
    /// Plain streams are closed; SSL connections are left open.
    /// </summary>
    public void DisconnectIfNotSsl()
    {
      if (isSsl)
      {
        return;
      }
      Disconnect();
    }

    public void Disconnect()
    {
      // Only the first call closes the stream and raises StreamDisconnected, and that handler runs
      // while streamlock is held.
      lock (streamlock)
      {
        if (stream != null)
        {
          stream.Close();
          stream = null;
          StreamDisconnected?.Invoke();
        }
        if (isSsl)
        {
          // SSL connections return to NotAuthorized on every call.
          state = State.NotAuthorized;
        }
      }
    }

    /// <summary>
    /// Returns false without sending when the stream is already disconnected; otherwise it writes
    /// the whole buffer.
    /// </summary>
    public bool SendData(byte[] data)
    {
      byte[] buff;
      // Header layout: byte 0 copies data[5], byte 1 holds GetControlFlags, and bytes 2 to 5 hold
      // the payload length from GetBytesMSBFirst with 4 bytes. A 20-byte payload gives a 26-byte
      // frame whose length field encodes 20; data must hold at least 10 bytes.
      if (isSsl && state == State.Authorized)
      {
        buff = new byte[data.Length + ActiaProxyHeaderLength];
        Array.Copy(data, 0, buff, ActiaProxyHeaderLength, data.Length);
        buff[0] = data[5];
        buff[1] = GetControlFlags(data);
        Array.Copy(BitConverterEx.GetBytesMSBFirst((ulong)data.Length, 4), 0, buff, 2, 4);
      }
      else
      {
        buff = data;
      }

      lock (writeLock)
      lock (streamlock)
      {
        if (stream == null)
        {
          return false;
        }
        stream.Write(buff, 0, buff.Length);

      }

      // Logs at most the first 20 bytes of the frame.
      Log.Private.Debug($"Send   : {FormattedArray<byte>.Format("{0:X2}", " ", buff, Math.Min(buff.Length, 20), 0)}");

      return true;
    }

    /// <summary>
    /// Passes a data[9] value of 1 or 2 through unchanged; every other value gives 0.
    /// </summary>
    private byte GetControlFlags(byte[] data)
    {
      switch (data[9])
      {
        case 0x01:
          return 0x01;
        case 0x02:
          return 0x02;
        default: return 0;
      }
    }

    /// <summary>
    /// Returns 0 with the reply when handleInitAuthResponse has stored one within the 10-second
    /// wait, and 1 when sending failed or no reply is stored. The WaitOne result is not used;
    /// success depends only on initAuthResponse being non-null.
    /// </summary>
    public short InitAuthorization(InitAuthSend inintAutMsg, out AuthReqMsg1 retMessage)
    {
      retMessage = null;
      if (SendData(inintAutMsg.GetMessageBytes()))
      {
        GotInitAuthRespone.WaitOne(10000);
        if (initAuthResponse == null)
        {
          return 1;
        }

        retMessage = initAuthResponse;
        return 0;
      }
      return 1;
    }

    /// <summary>
    /// Handles only the first reply in the buffer, so the loop body runs at most once. A null
    /// result means the reply is incomplete and the bytes stay buffered; otherwise header.length
    /// bytes are consumed, the reply is stored and the waiter is released.
    /// </summary>
    private void handleInitAuthResponse(ReceiveState<Stream> receiveState)
    {
      Buffer buffer = receiveState.Buffer;
      int startIndex = buffer.DataIndex;
      int endIndex = buffer.FreeIndex;
      int currIndex = startIndex;
      int length = endIndex - currIndex;
      while (currIndex < endIndex)
      {
        AuthRequestReturn authRequestReturn = AuthRequestReturn.CreateAuthRequestReturn(buffer.Array, currIndex, length);

        if (authRequestReturn == null)
        {
          return;
        }
        ushort readBytes = authRequestReturn.AuthReqMsg.header.length;

        receiveState.AccountForProcessedBytes(readBytes);
        initAuthResponse = authRequestReturn.AuthReqMsg;
        GotInitAuthRespone.Set();
        return;
      }
    }

    /// <summary>
    /// On status 0 the token is sent before the state switches, so it goes out without the header
    /// and every later send and read uses the framed format. Any other status returns 1 and sends
    /// nothing.
    /// </summary>
    public short SendAuthResponse(AuthTokenSend authTokenSend)
    {
      if (authTokenSend.AuthRespMsg.status == 0)
      {
        byte[] msg = authTokenSend.GetMessageBytes();
        SendData(msg);
        state = State.Authorized;
        return 0;
      }
      return 1;
    }

    private enum State
    {
      NotAuthorized,
      Authorized,
      AuthorizationFailed
    }
  }
}
