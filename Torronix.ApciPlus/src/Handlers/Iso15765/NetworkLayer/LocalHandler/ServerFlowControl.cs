/*
 * Decides for which messages the network layer takes part in segmented transfer: sending first
 * and consecutive frames, and receiving them with flow control. A message is allowed when its
 * addressing was added through IFlowControl, or when its local address byte was added through the
 * incoming or outgoing lists, or when all incoming or all outgoing messages are allowed. Addresses
 * are kept in the sending direction, so an incoming message is looked up swapped.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class ServerFlowControl : IFlowControl, IAdvancedFlowControl
    {
        private readonly object syncObject = new object();
        private readonly HashSet<AI> addresses = new HashSet<AI>();
        private readonly HashSet<byte> incoming = new HashSet<byte>();
        private readonly HashSet<byte> outgoing = new HashSet<byte>();
        private bool allIncoming;
        private bool allOutgoing;

        /// <summary>
        /// reception selects the receiving direction, in which ai is the addressing of the
        /// incoming frames.
        /// </summary>
        public bool AllowFlowControl(bool reception, AI ai)
        {
            lock (this.syncObject)
            {
                if (reception)
                {
                    return this.allIncoming || this.incoming.Contains((byte)ai.TA) || this.addresses.Contains(ai.Swap());
                }

                return this.allOutgoing || this.outgoing.Contains((byte)ai.SA) || this.addresses.Contains(ai);
            }
        }

        public void Clear()
        {
            lock (this.syncObject)
            {
                this.addresses.Clear();
            }
        }

        public void Add(AI ai)
        {
            lock (this.syncObject)
            {
                this.addresses.Add(ai);
            }
        }

        public void ClearIncoming()
        {
            lock (this.syncObject)
            {
                this.allIncoming = false;
                this.incoming.Clear();
            }
        }

        public void AddIncoming(byte ta)
        {
            lock (this.syncObject)
            {
                this.incoming.Add(ta);
            }
        }

        public void RemoveIncoming(byte ta)
        {
            lock (this.syncObject)
            {
                this.incoming.Remove(ta);
            }
        }

        public void AddAllIncoming()
        {
            lock (this.syncObject)
            {
                this.allIncoming = true;
            }
        }

        public void ClearOutgoing()
        {
            lock (this.syncObject)
            {
                this.allOutgoing = false;
                this.outgoing.Clear();
            }
        }

        public void AddOutgoing(byte sa)
        {
            lock (this.syncObject)
            {
                this.outgoing.Add(sa);
            }
        }

        public void RemoveOutgoing(byte sa)
        {
            lock (this.syncObject)
            {
                this.outgoing.Remove(sa);
            }
        }

        public void AddAllOutgoing()
        {
            lock (this.syncObject)
            {
                this.allOutgoing = true;
            }
        }
    }
}
