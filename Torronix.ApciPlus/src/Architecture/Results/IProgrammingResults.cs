/*
 * Declares programming results: ISoftwareDownloadNodeResult items found by position or node id,
 * results from before and after programming, and a statistics report built as a sequence of
 * strings. ISoftwareDownloadResults extends this type and adds BootloaderResults of the same type.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Tea2Plus;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Contains response from software download command.
  /// </summary>
  public interface IProgrammingResults : IResults, IEnumerable<ISoftwareDownloadNodeResult>
  {
    ISoftwareDownloadNodeResult this[int index] { get; }

    ISoftwareDownloadNodeResult this[INodeId nodeId] { get; }

    bool Contains(INodeId nodeId);

    IEnumerable<string> CreateStatisticsReport();

    IPostProgrammingResult PostProgrammingResult { get; }

    IPreProgrammingResult PreProgrammingResult { get; }
  }
}
