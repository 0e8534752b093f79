/*
 * Returns an integer estimate computed from the given software.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
	public interface ISoftwareProcessingTime
	{
		int GetEstimate(ISoftware software);
	}
}
