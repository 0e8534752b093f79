using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Represent the results from the software download for a specific node.
	/// </summary>
	internal abstract class ProgrammingResultsBase : List<ISoftwareDownloadNodeResult>, IProgrammingResults
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProgrammingResultsBase"/> class.
		/// </summary>
		/// <param name="softwareDownloadNodeResults">Results from the software download process</param>
		protected ProgrammingResultsBase(IEnumerable<ISoftwareDownloadNodeResult> softwareDownloadNodeResults)
		{
			// A null input yields an empty result list instead of an exception.
			if (softwareDownloadNodeResults == null)
			{
				return;
			}

			// Items are stored in input order, and duplicate node identifiers are kept.
			AddRange(softwareDownloadNodeResults);
		}

		/// <summary>
		/// Gets the <see cref="ISoftwareDownloadNodeResult"/> with the specified node identifier.
		/// </summary>
		/// <value>
		/// The <see cref="ISoftwareDownloadNodeResult"/>.
		/// </value>
		/// <param name="nodeId">Identifier of node</param>
		/// <returns>ISoftwareDownloadNodeResult matching nodeId</returns>
		public ISoftwareDownloadNodeResult this[NodeId nodeId] => this.First(s => s.NodeId.Equals(nodeId));

		/// <summary>
		/// Check if results contain specified NodeId.
		/// </summary>
		/// <param name="nodeId">Identifier of node</param>
		/// <returns>true if NodeId is contained, false if not</returns>
		public bool Contains(NodeId nodeId) => this.Any(s => s.NodeId.Equals(nodeId));

		/// <summary>
		/// Creates a statistics report of the programming results.
		/// </summary>
		/// <returns>Statistics about programming results</returns>
		public abstract IEnumerable<string> CreateStatisticsReport();

		/// <summary>
		/// Gets the pre-programming results.
		/// </summary>
		/// <value>
		/// The pre programming result.
		/// </value>
		public abstract IProgrammingResult PreProgrammingResult { get; }

		/// <summary>
		/// Gets the post-programming results.
		/// </summary>
		public abstract IProgrammingResult PostProgrammingResult { get; }
	}
}
