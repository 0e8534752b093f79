/*
 * Wraps APCI programming results for one node and adapts them to the domain interfaces. Each APCI
 * result becomes a node result bound to that node, and bootloader results are wrapped the same
 * way. The report and the pre- and post-programming results fall back to an empty report or empty
 * errors when the APCI data is null.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using ApciProgrammingResults = Torronix.ApciPlus.Architecture.Results.IProgrammingResults;
using ApciSoftwareDownloadResults = Torronix.ApciPlus.Architecture.Results.ISoftwareDownloadResults;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    /// <summary>
    /// Programming results of an ISO15765 software download. The download addresses one node, so
    /// every APCI node result is reported for that node; missing APCI results give an empty list.
    /// </summary>
    internal class Iso15765SoftwareDownloadResults : ProgrammingResultsBase, ISoftwareDownloadResults
    {
        private readonly ApciProgrammingResults results;
        private readonly Node node;

        /// <summary>
        /// The Select maps each APCI result's Error and Aborted into a node result, and node.NodeId
        /// is read for each mapped item.
        /// </summary>
        internal Iso15765SoftwareDownloadResults(ApciProgrammingResults results, Node node)
            : base(results?.Select(result => (ISoftwareDownloadNodeResult)new Iso15765SoftwareDownloadNodeResult(node.NodeId, result.Error, result.Aborted)))
        {
            this.results = results;
            this.node = node;
        }

        /// <summary>
        /// A new wrapper is made on each get, and only when the APCI results also carry bootloader
        /// results; otherwise this returns null.
        /// </summary>
        public IProgrammingResults BootloaderResults =>
            (results as ApciSoftwareDownloadResults)?.BootloaderResults is ApciProgrammingResults bootloaderResults
                ? new Iso15765SoftwareDownloadResults(bootloaderResults, node)
                : null;

        public override IEnumerable<string> CreateStatisticsReport()
        {
            return results?.CreateStatisticsReport() ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Never null: with no APCI results the wrapper gets null errors.
        /// </summary>
        public override IProgrammingResult PreProgrammingResult => new Iso15765ProgrammingResult(results?.PreProgrammingResult?.Errors);

        public override IProgrammingResult PostProgrammingResult => new Iso15765ProgrammingResult(results?.PostProgrammingResult?.Errors);
    }
}
