/*
 * Node ID carrying a MID byte, with a typed Clone.
 */
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2
{
	public interface ITea2NodeId : INodeId
	{
		byte Mid { get; }
		ITea2NodeId Clone();
	}
}
