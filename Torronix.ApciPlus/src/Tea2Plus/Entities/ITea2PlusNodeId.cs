/*
 * Node ID extended with a ushort physical address and a Clone method.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
	public interface ITea2PlusNodeId : INodeId
	{
		ushort PhysicalAddress { get; }
		ITea2PlusNodeId Clone();
	}
}
