/*
 * Exposes a Tea2Plus parameter together with an unsigned offset and data size, all read-only.
 */
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.DefineDynamicDataIdentifierRequest
{
	public interface IRangedParameter
	{
		ITea2PlusParameter Parameter { get; }
		uint Offset { get; }
		uint DataSize { get; }

		string ToString();
	}
}
