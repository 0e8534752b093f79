using System.Collections.Generic;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Represents the results from the programming flow
	/// </summary>
	public interface IProgrammingResults : IEnumerable<ISoftwareDownloadNodeResult>
	{
		/// <summary>
		/// Gets the <see cref="ISoftwareDownloadNodeResult"/> by the node index.
		/// </summary>
		/// <value>
		/// The <see cref="ISoftwareDownloadNodeResult"/>.
		/// </value>
		/// <param name="index">The index.</param>
		/// <returns>ISoftwareDownloadNodeResult for a given Node index</returns>
		ISoftwareDownloadNodeResult this[int index] { get; }

		/// <summary>
		/// Gets the <see cref="ISoftwareDownloadNodeResult"/> with the specified node identifier.
		/// </summary>
		/// <value>
		/// The <see cref="ISoftwareDownloadNodeResult"/>.
		/// </value>
		/// <param name="nodeId">The node identifier.</param>
		ISoftwareDownloadNodeResult this[NodeId nodeId] { get; }

		/// <summary>
		/// Check if results contain specified NodeId
		/// </summary>
		/// <param name="nodeId"></param>
		/// <returns>true if NodeId is contained, false if not</returns>
		bool Contains(NodeId nodeId);

		/// <summary>
		/// Creates a statistics report of the programming results.
		/// </summary>
		IEnumerable<string> CreateStatisticsReport();

		/// <summary>
		/// Gets the pre-programming results.
		/// </summary>
		IProgrammingResult PreProgrammingResult { get; }

		/// <summary>
		/// Gets the post-programming results.
		/// </summary>
		IProgrammingResult PostProgrammingResult { get; }
	}
}
