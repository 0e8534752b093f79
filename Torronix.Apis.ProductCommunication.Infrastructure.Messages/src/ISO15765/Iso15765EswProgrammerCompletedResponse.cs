using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765
{
	/// <summary>
	/// Provides the ESW programmer response for ISO 15765 adapters ECU Software Programmer completed response.
	/// </summary>
	public sealed class Iso15765EswProgrammerCompletedResponse : EswProgrammerResponseBase
	{
		/// <summary>
		/// Gets the is cancelled parameter.
		/// </summary>
		/// <value>
		/// The is cancelled parameter.
		/// </value>
		public bool IsCancelled { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Iso15765EswProgrammerCompletedResponse" /> class.
		/// </summary>
		/// <param name="nodeNameId">The node identifier.</param>
		/// <param name="isCancelled">if set to <c>true</c> [is cancelled].</param>
		public Iso15765EswProgrammerCompletedResponse( NodeNameId nodeNameId, bool isCancelled = false) : base(nodeNameId)
		{
			// Defaults to false; the node name identifier is passed to the base as its node
			// identifier.
			IsCancelled = isCancelled;
		}
	}
}
