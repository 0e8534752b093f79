using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Provides the response for the adapter start programming.
	/// </summary>
	internal class EswProgrammingStartedResponse : EswProgrammerResponseBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EswProgrammingStartedResponse"/> class.
		/// </summary>
		/// <param name="nodeId">The node identifier.</param>
		public EswProgrammingStartedResponse(NodeId nodeId) : base(nodeId)
		{
		}
	}
}
