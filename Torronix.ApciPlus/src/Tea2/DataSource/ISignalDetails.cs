/*
 * Base for signal details, exposing only the signal's size in bytes.
 */
namespace Torronix.ApciPlus.Tea2.DataSource
{
	public interface ISignalDetails
	{
		byte NumberOfBytes { get; }
	}
}
