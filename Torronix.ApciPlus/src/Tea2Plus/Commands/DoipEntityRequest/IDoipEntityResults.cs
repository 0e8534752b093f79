/*
 * Read-only indexed collection of DoIP entities with a count, which can also produce a sequence of
 * DoIP vehicles.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.DoIP.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest
{
	internal interface IDoipEntityResults : IEnumerable<IDoipEntity>
	{
		int Count { get; }

		IDoipEntity this[int index] { get; }

		IEnumerable<IDoipVehicle> GetDoipVehicles();
	}
}
