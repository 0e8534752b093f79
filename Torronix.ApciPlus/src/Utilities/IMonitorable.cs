/*
 * Marks an object that exposes a time monitor.
 */
namespace Torronix.ApciPlus.Utilities
{
	public interface IMonitorable
	{
		ITimeMonitor Monitor { get; }
	}
}
