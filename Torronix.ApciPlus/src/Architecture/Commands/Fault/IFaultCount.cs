/*
 * Pairs a node id with its fault count, a ushort from 0 to 65535.
 */
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
	public interface IFaultCount
	{
		INodeId NodeId { get; }

		ushort Count { get; }
	}
}
