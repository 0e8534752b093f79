/*
 * Identifies a J1939 node by its source address byte. Clone returns a new instance with the same
 * address, and the explicit INodeId.Clone forwards to it.
 */
using Newtonsoft.Json;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939NodeId : IJ1939NodeId
    {
        public J1939NodeId(byte sa)
        {
            SA = sa;
        }

        public byte SA { get; }

        public IJ1939NodeId Clone()
        {
            return new J1939NodeId(SA);
        }

        INodeId INodeId.Clone()
        {
            return Clone();
        }
    }
}
