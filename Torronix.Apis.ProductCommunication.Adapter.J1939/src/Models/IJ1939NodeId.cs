using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Node id of a J1939 node: its source address on the bus.
    /// </summary>
    public interface IJ1939NodeId : INodeId
    {
        byte SA { get; }
    }
}
