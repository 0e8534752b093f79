/*
 * Routes each received message to the ClientHandler registered under the message's ClientId;
 * messages for ids with no handler are dropped. One lock guards the dictionary, and ReceiveMessage
 * runs while it is held. Deliveries are therefore serialized, and Register or Remove wait until a
 * delivery in progress finishes.
 */
using System.Collections.Generic;
using Torronix.Vocom2Rp1210Client;

namespace Torronix.Vocom2Rp1210Client
{
   internal class MessageDispatcher
   {
      private Dictionary<int, ClientHandler> clientHandlers = new Dictionary<int, ClientHandler>();
      private readonly object syncObject = new object();

      public void PutReceivedMessge(Rp1210Message message)
      {
         lock (this.syncObject)
         {
            if (this.clientHandlers.ContainsKey(message.ClientId) == true)
            {
               this.clientHandlers[message.ClientId].ReceiveMessage(message);
            }
         }
      }

      public void Register(ClientHandler clientHandler)
      {
         lock (this.syncObject)
         {
            this.clientHandlers.Add(clientHandler.ClientId, clientHandler);
         }
      }

      public void Remove(int clientId)
      {
         lock (this.syncObject)
         {
            // Removing an id that is not registered does nothing, so Close can run more than once.
            if (this.clientHandlers.ContainsKey(clientId))
            {
               this.clientHandlers.Remove(clientId);
            }
         }
      }
   }
}
