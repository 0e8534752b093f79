/*
 * Reserve returns a wait handle plus an opaque context, which UnReserve must be given back.
 */
using System.Threading;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.ApplicationLayerBase
{
	public interface IReservable
	{
		WaitHandle Reserve(TAType taType, ushort ta, int priority, uint durationMs, out object context);

		void UnReserve(TAType taType, ushort ta, object context);
	}
}
