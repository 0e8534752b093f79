using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    /// <summary>
    /// Completion of a TEA2 software download. A TEA2 download programs one unit and reports no
    /// results per node, so the results hold no node entries and no pre- or post-programming
    /// results; only the statistics report comes from the download.
    /// </summary>
    internal class J1587SoftwareDownloadAsyncCompletedArgs : SoftwareDownloadAsyncCompletedArgs
    {
        public J1587SoftwareDownloadAsyncCompletedArgs(Torronix.ApciPlus.Tea2.SoftwareDownloadAsyncCompletedArgs args)
            : base(args.Error, args.Cancelled)
        {
            Results = new J1587SoftwareDownloadResults(args.Results);
        }

        private sealed class J1587SoftwareDownloadResults : ProgrammingResultsBase, ISoftwareDownloadResults
        {
            private readonly Torronix.ApciPlus.Tea2.ISoftwareDownloadResults results;

            public J1587SoftwareDownloadResults(Torronix.ApciPlus.Tea2.ISoftwareDownloadResults results)
                : base(null)
            {
                this.results = results;
            }

            public IProgrammingResults BootloaderResults => null;

            public override IProgrammingResult PreProgrammingResult => null;

            public override IProgrammingResult PostProgrammingResult => null;

            public override IEnumerable<string> CreateStatisticsReport()
            {
                return results?.CreateStatisticsReport() ?? new List<string>();
            }
        }
    }
}
