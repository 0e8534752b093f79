using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Contains response from software download command.
  /// </summary>
  public interface ISoftwareDownloadResults : IProgrammingResults
  {
    /// <summary>
    /// Gets the result from Bootloader programming if a secondary bootloader has been downloaded.
    /// </summary>
    IProgrammingResults BootloaderResults { get; }
  }
}
