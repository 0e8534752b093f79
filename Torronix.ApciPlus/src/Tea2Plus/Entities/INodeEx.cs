/*
 * A node that also exposes its ECU identification data.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface INodeEx : INode
    {
        IEcuIdentification Identification { get; }
    }
}
