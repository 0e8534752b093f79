/*
 * Holds the number of faults counted for one control unit, pairing its node identifier with a
 * count that only this assembly can raise, one step at a time, through Increment.
 */
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    public class Tea2PlusFaultCount : IFaultCount
    {
        private Tea2PlusNodeId nodeId;
        private ushort count;

        public Tea2PlusFaultCount(Tea2PlusNodeId nodeId, ushort count)
        {
            this.nodeId = nodeId;
            this.count = count;
        }

        /// <summary>
        /// The interface view returns the same node identifier as the typed property.
        /// </summary>
        INodeId IFaultCount.NodeId => this.NodeId;

        public Tea2PlusNodeId NodeId => this.nodeId;

        public ushort Count => this.count;

        internal void Increment()
        {
            this.count++;
        }
    }
}
