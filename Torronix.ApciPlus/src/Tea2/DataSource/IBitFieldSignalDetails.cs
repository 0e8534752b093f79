/*
 * Signal details that add an enumerable of bit-field members to the byte count.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Tea2.Entities;

namespace Torronix.ApciPlus.Tea2.DataSource
{
	public interface IBitFieldSignalDetails : ISignalDetails
	{
		IEnumerable<BitFieldMember> Members { get; }
	}
}
