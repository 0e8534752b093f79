using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// A node found on the J1939 bus, known by its source address.
    /// </summary>
    public interface IJ1939Node : INode
    {
        byte SA { get; }
    }
}
