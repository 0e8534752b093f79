/*
 * Exposes a settable ISignalSource so it can be assigned after construction.
 */
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tea2.DataSource
{
	public interface ISignalSourceProvider
	{
		ISignalSource SignalSource { get; set; }
	}
}
