using System;

namespace Torronix.ApciPlus.Error
{
	/// <summary>
	/// Implementations return null when no read error is found within the given interval.
	/// </summary>
	public interface IReadErrorable
	{
		/// <summary>
		/// Gets an exception that was caused by a read error (i.e. when the read operation is aborted for this reason)
		/// </summary>
		/// <param name="timeIntervalMs">The interval of time to attempt to get an exception</param>
		/// <returns>An exception that represents the error, or null if no exception can be found</returns>
		Exception GetReadError(uint timeIntervalMs);
	}
}
