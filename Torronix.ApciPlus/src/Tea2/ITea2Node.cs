/*
 * TEA2 node view: identification, MID, typed node ID, DS1 part number, MID caption, and a long
 * string form.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2.Entities;

namespace Torronix.ApciPlus.Tea2
{
	public interface ITea2Node : INode
	{
		IEcuIdentification Identification { get; }
		byte Mid { get; }
		ITea2NodeId Id { get; }
		string Ds1Partnumber { get; }
		string MidCaption { get; }
		string ToLongString();
	}
}
