/*
 * Serves one RP1210 client id over a shared StreamConnection. The constructor registers the
 * handler with the connection's MessageDispatcher, which calls ReceiveMessage for each incoming
 * message carrying that id. ReceiveMessage files each message into a per-command queue under
 * syncObject and sets the AutoResetEvent paired with that queue. SendReceive sends a request and
 * then blocks for up to TimeOut until the matching queue has an entry. ReadMessage traffic is
 * pulled instead by GetMessage or WaitForMessage. Close runs when called directly or when the
 * stream reports a disconnect; it unregisters the handler, wakes a blocked reader and calls
 * DisconnectIfNotSsl on the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torronix.Vocom2Rp1210Client
{
   // handles a single client connection
   internal class ClientHandler
   {
      // constants
      const int TimeOut = 10000; // 10 seconds

      #region private variables
      private int clientId;
      /// <summary>
      /// Volatile, so a thread waking in WaitForMessage sees the flag set by Close on another
      /// thread without taking a lock.
      /// </summary>
      private volatile bool isClosed = false;

      private StreamConnection connection;
      
      // our read message queue
      private Queue<Rp1210Message> ReadMessageQueue = new Queue<Rp1210Message>();

      // waiting queue for clientconnect
      private Queue<Rp1210Message> ClientConnectQueue = new Queue<Rp1210Message>();

      // waiting queue for SendCommand
      private Queue<Rp1210Message> SendCommandQueue = new Queue<Rp1210Message>();

      // waiting queue for read detailed
      private Queue<Rp1210Message> ReadDetailedQueue = new Queue<Rp1210Message>();

      /// <summary>
      /// Holds ClientDisconnect replies until WaitForClientDisconnect takes them.
      /// </summary>
      private Queue<Rp1210Message> ClientDisconnectQueue = new Queue<Rp1210Message>();
      // waiting queue for getHardwareState
      private Queue<Rp1210Message> GetHwStatusQueue = new Queue<Rp1210Message>();

      /// <summary>
      /// Each event is paired with one queue and is set whenever ReceiveMessage enqueues to it. An
      /// AutoResetEvent lets one WaitOne through and then clears itself, so one signal wakes one
      /// waiter.
      /// </summary>
      private AutoResetEvent receivedReadMessage = new AutoResetEvent(false);
      private AutoResetEvent receivedClientConnectMessage = new AutoResetEvent(false);
      private AutoResetEvent receivedSendCommandMessage = new AutoResetEvent(false);
      private AutoResetEvent receivedReadDetailedMessage = new AutoResetEvent(false);
      private AutoResetEvent receivedClientDisconnectMessage = new AutoResetEvent(false);
      private AutoResetEvent receivedGetHwStatusMessage = new AutoResetEvent(false);


      // queue sync component
      private object syncObject = new object();

      /// <summary>
      /// One lock per request type allows a single outstanding request of each type, while
      /// different types can run at once. They are separate from syncObject, which guards only the
      /// queues, so a sender blocked in a wait does not stop ReceiveMessage from filling queues.
      /// </summary>
      private readonly object hwStatusSync = new object();
      private readonly object clientConnectSync = new object();
      private readonly object clientDisconnectSync = new object();
      private readonly object readDetailedSync = new object();
      private readonly object sendCommandSync = new object();
      private readonly object sendAutTokenhSync = new object();
      #endregion

      /// <summary>
      /// Static, so it is created when the class is first used; Architecture.NetFactory must
      /// already be set by then.
      /// </summary>
      static IDebugLog log = Architecture.NetFactory.CreateLog("APCI-ClientHandler");


      #region public methods and properties

      
      // constructor
      public ClientHandler(int clientId, StreamConnection connection)
      {
         this.connection = connection;
         this.clientId = clientId;
         // The dispatcher stores handlers by ClientId using Dictionary.Add, so registering a
         // second handler with the same id on the same dispatcher throws.
         connection.Dispatcher.Register(this);   
         this.connection.StreamDisconnected += new Action(this.Connection_StreamDisconnected);

         log.Info(String.Format("Created Handler for clientId = {0}",clientId));
      }

      private void Connection_StreamDisconnected()
      {
         log.Info(String.Format("Socket disconnected. ClientId = {0}", clientId));
         this.Close();
      }

      // cleanly closes/deletes everything about the client handler
      public void Close()
      {
         // make sure all waiters release dependant locks
         isClosed = true;

         // Unregistering first stops the dispatcher from routing further messages here while the
         // handler shuts down.
         connection.Dispatcher.Remove(clientId);
         // Only the read-message event is set, so a thread in WaitForMessage wakes and sees
         // isClosed. Threads waiting on request replies return only at their own timeout.
         receivedReadMessage.Set();
         this.connection.DisconnectIfNotSsl();
         
         log.Info(String.Format("Closed Client Handler for ClientId = {0}", clientId));
         
      }

      public int ClientId
      {
         get { return this.clientId; }
      }


      // handles a recieved message 
      public void ReceiveMessage(Rp1210Message message)
      {
         log.Info(message.ToString());

         // Enqueue and Set happen under the same lock that readers use to dequeue, so a reader
         // never sees the event without the message.
         lock (syncObject)
         {
            switch (message.Command)
            {
               case Rp1210StreamCommand.ClientConnect:
                  ClientConnectQueue.Enqueue(message);
                  log.Info(String.Format("Enqueue: {0}", message.ToString()));
                  receivedClientConnectMessage.Set();      
                  break;
               case Rp1210StreamCommand.ClientDisconnect:
                  ClientDisconnectQueue.Enqueue(message);
                  log.Info(String.Format("Enqueue: {0}", message.ToString()));
                  receivedClientDisconnectMessage.Set();
                  break;
               case Rp1210StreamCommand.GetHardwareStatus:
                  GetHwStatusQueue.Enqueue(message);
                  log.Info(String.Format("Enqueue: {0}", message.ToString()));
                  receivedGetHwStatusMessage.Set();
                  break;
               case Rp1210StreamCommand.ReadDetailedVersion:
                  ReadDetailedQueue.Enqueue(message);
                  log.Info(String.Format("Enqueue: {0}", message.ToString()));
                  receivedReadDetailedMessage.Set();
                  break;
               case Rp1210StreamCommand.ReadMessage:
                  ReadMessageQueue.Enqueue(message);
                  log.Info(String.Format("Enqueue: {0}", message.ToString()));
                  receivedReadMessage.Set();
                  break;
               case Rp1210StreamCommand.SendCommand:
                  SendCommandQueue.Enqueue(message);
                  log.Info(String.Format("Enqueue: {0}", message.ToString()));
                  receivedSendCommandMessage.Set();
                  break;
               // Commands without a queue here, such as Ioctl, SendMessage or an unknown command,
               // are dropped.
               default:
                  break;
            }
         }
      }

      // and implementations to dll level functions
      private ReadMessageReturn GetNextMessage()
      {
         lock (syncObject)
         {
            if (ReadMessageQueue.Count > 0)
            {
               // Only ReadMessage-command messages enter this queue, and CreateMessageFromVocom2
               // builds those as ReadMessageReturn, so the cast holds for messages from that
               // factory.
               ReadMessageReturn rmr = ReadMessageQueue.Dequeue() as ReadMessageReturn;
               log.Info(String.Format("Dequeue: {0}", rmr.ToString()));

               // Keeps the event in step with the queue. It stays set while messages remain, so
               // the next WaitForMessage returns at once, and it is cleared once the queue is
               // empty.
               if (ReadMessageQueue.Count == 0)
               {
                  receivedReadMessage.Reset();
               }
               else
               {
                  receivedReadMessage.Set();
               }
               return rmr;
            }

            // Clears any leftover signal when nothing is queued, so a later wait does not wake for
            // a message that is not there.
            receivedReadMessage.Reset();
            return null;
         }
      }

      /// <summary>
      /// Non-blocking read: returns the message length, or 0 with message null when nothing is
      /// queued.
      /// </summary>
      public short GetMessage(out byte[] message)
      {
         message = null;

         ReadMessageReturn rmr = GetNextMessage();

         if (rmr == null)
         {
            return 0;
         }
         else
         {
            message = rmr.ApiMessage;
            // The unchecked cast wraps lengths above 32767. Example: a 40000-byte message returns
            // -25536.
            return unchecked((short)message.Length);
         }
      }


      /// <summary>
      /// Blocking read: returns a queued message at once, otherwise waits up to 10,000 ms. It
      /// returns 0 on timeout and -148 if the handler was closed while waiting.
      /// </summary>
      public short WaitForMessage(out byte[] message)
      {
         message = null;

         ReadMessageReturn rmr = GetNextMessage();

         if (rmr == null)
         {
            // wait for a signal that a message is available
            if (receivedReadMessage.WaitOne(TimeOut))
            {
               // Check whether the connection was closed during the wait. Do not read any message from ReadMessageQueue.
               if (isClosed)
               {
                  return -148;
               }

               // and grab the message
               rmr = GetNextMessage();

               // The signal can outlive the message, for example when another reader took it
               // first, so an empty queue here is reported as 0, the same as a timeout.
               if (rmr == null)
               {
                  return 0;
               }

               message = rmr.ApiMessage;
               return unchecked((short)message.Length);
            }
            else
            {
               // timed out
               return 0;
            }
         }
         else
         {
            message = rmr.ApiMessage;
            return unchecked((short)message.Length);
         }
      }

      /// <summary>
      /// Sends nothing for any other command and returns 0 with retMessage null.
      /// </summary>
      public short SendReceive(Rp1210Message message, out Rp1210Message retMessage)
      {
         if (message.Command == Rp1210StreamCommand.GetHardwareStatus)
         {
            return SendReceiveHardwareStatus(message, out retMessage);
         }
         else if (message.Command == Rp1210StreamCommand.ClientConnect)
         {
            return SendReceiveClientConnect(message, out retMessage);
         }
         else if (message.Command == Rp1210StreamCommand.ClientDisconnect)
         {
            return SendReceiveClientDisconnect(message, out retMessage);
         }
         else if (message.Command == Rp1210StreamCommand.ReadDetailedVersion)
         {
            return SendReceiveReadDetailed(message, out retMessage);
         }
         else if (message.Command == Rp1210StreamCommand.SendCommand)
         {
            return SendReceiveSendCommand(message, out retMessage);
         }
         else
         {
            retMessage = null;
            return 0;
         }
      }

      /// <summary>
      /// Discards any reply left over from an earlier request that timed out, so the next wait
      /// pairs only with the reply to the request about to be sent.
      /// </summary>
      private void DiscardStaleReply(Queue<Rp1210Message> queue, AutoResetEvent received)
      {
         // Clear and Reset run under syncObject, so ReceiveMessage cannot enqueue and signal
         // between them and leave a signal with an empty queue.
         lock (syncObject)
         {
            queue.Clear();
            received.Reset();
         }
      }

      // don't allow multiple outstanding calls to this
      private short SendReceiveHardwareStatus(Rp1210Message message, out Rp1210Message retMessage)
      {
         lock (hwStatusSync)
         {
            retMessage = null;

            // Discarding must come before the send. Clearing afterwards could throw away the real
            // reply if it arrived quickly.
            DiscardStaleReply(GetHwStatusQueue, receivedGetHwStatusMessage);

            short ret = this.Send(message);

            // A send failure returns its code without waiting, and retMessage stays null.
            if (ret != 0)
            {
               return ret;
            }

            return WaitForGetHwStatus(out retMessage);
         }
      }

      private short SendReceiveClientConnect(Rp1210Message message, out Rp1210Message retMessage)
      {
         lock (clientConnectSync)
         {
            retMessage = null;

            DiscardStaleReply(ClientConnectQueue, receivedClientConnectMessage);

            short ret = this.Send(message);

            if (ret != 0)
            {
               return ret;
            }

            return WaitForClientConnect(out retMessage);
         }
      }

      private short SendReceiveClientDisconnect(Rp1210Message message, out Rp1210Message retMessage)
      {
         lock (clientDisconnectSync)
         {
            retMessage = null;

            // This path sends without clearing ClientDisconnectQueue first, so
            // WaitForClientDisconnect takes whatever reply is at the head of that queue.
            short ret = this.Send(message);

            if (ret != 0)
            {
               return ret;
            }

            return WaitForClientDisconnect(out retMessage);
         }
      }


      private short SendReceiveReadDetailed(Rp1210Message message, out Rp1210Message retMessage)
      {
         lock (readDetailedSync)
         {
            retMessage = null;

            DiscardStaleReply(ReadDetailedQueue, receivedReadDetailedMessage);

            short ret = this.Send(message);

            if (ret != 0)
            {
               return ret;
            }
            
            return WaitForReadDetailed(out retMessage);
         }
      }


      private short SendReceiveSendCommand(Rp1210Message message, out Rp1210Message retMessage)
      {
         lock (sendCommandSync)
         {
            retMessage = null;

            DiscardStaleReply(SendCommandQueue, receivedSendCommandMessage);

            short ret = this.Send(message);

            if (ret != 0)
            {
               return ret;
            }

            return WaitForSendCommand(out retMessage);
         }
      }

      private short SendAuthToken(Rp1210Message message, out Rp1210Message retMessage)
      {
         lock (sendAutTokenhSync)
         {
            retMessage = null;

            return this.Send(message);
         }
      }

      #region waitForXXX methods
      private short WaitForClientConnect(out Rp1210Message retMessage)
      {
         retMessage = null;

         // Waits up to TimeOut (10,000 ms); on timeout it returns 495 with retMessage null.
         if (receivedClientConnectMessage.WaitOne(TimeOut))
         {
            lock (syncObject)
            {
               retMessage = ClientConnectQueue.Dequeue();
               // A late reply after an earlier timeout was discarded before sending, so the event
               // is set only while the queue holds a reply.
               return (ERR_CODES.SUCCESS);
            }
         }
         else
         {
            log.Error("WaitForClientConnect timed out.");
            return (495); 
         }
      }

      private short WaitForClientDisconnect(out Rp1210Message retMessage)
      {
         retMessage = null;

         if (receivedClientDisconnectMessage.WaitOne(TimeOut))
         {
            lock (syncObject)
            {
               // Dequeue throws InvalidOperationException on an empty queue, so this relies on the
               // event being set only together with an enqueue.
               retMessage = ClientDisconnectQueue.Dequeue();
               return (ERR_CODES.SUCCESS);
            }
         }
         else
         {
            log.Error("WaitForClientDisconnect timed out.");
            return (495);
         }
      }

      private short WaitForReadDetailed(out Rp1210Message retMessage)
      {
         retMessage = null;

         if (receivedReadDetailedMessage.WaitOne(TimeOut))
         {
            lock (syncObject)
            {
               // The signal is set only by ReceiveMessage while it enqueues, and DiscardStaleReply
               // clears both before the request goes out, so the queue holds the reply here.
               retMessage = ReadDetailedQueue.Dequeue();
               return (ERR_CODES.SUCCESS);
            }
         }
         else
         {
            log.Error("WaitForReadDetailed timed out.");

            return (495);
         }
      }


      private short WaitForSendCommand(out Rp1210Message retMessage)
      {
         retMessage = null;

         if (receivedSendCommandMessage.WaitOne(TimeOut))
         {
            lock (syncObject)
            {
               // Same wait-then-dequeue pattern as the other waits; a timeout returns 495 and
               // leaves the queue untouched.
               retMessage = SendCommandQueue.Dequeue();
               return (ERR_CODES.SUCCESS);
            }
         }
         else
         {
            log.Error("WaitForSendCommand timed out.");
            return 495;
         }
      }

      private short WaitForGetHwStatus(out Rp1210Message retMessage)
      {
         retMessage = null;

         if (receivedGetHwStatusMessage.WaitOne(TimeOut))
         {
            lock (syncObject)
            {
               retMessage = GetHwStatusQueue.Dequeue();
               return (ERR_CODES.SUCCESS);
            }
         }
         else
         {
            log.Error("WaitForGetHwStatus timed out.");
            return 495;
         }
      }
      #endregion

      // Sends a general message back to the adapter
      public short Send(Rp1210Message message)
      {
         log.Info(message.ToString());

         try
         {
            // Exceptions from serializing or sending, such as UnknownMessage's
            // NotSupportedException or ClientConnectSend's length check, are logged and rethrown.
            // Callers of SendReceive therefore get an exception here, not an error code.
            if (connection.SendData(message.GetMessageBytes()))
            {
               log.Info(String.Format("Message sent {0}", message));
               return ERR_CODES.SUCCESS;
            }
            else
            {
               log.Info("SendData returned false.");
               // A false return from SendData becomes error code 159 and no exception is thrown.
               return 159;
            }
         }
         catch( System.Exception e )
         {
            log.Error("Error sending: " + e.Message);
            throw;
         }
      }
      #endregion 
   }
}
