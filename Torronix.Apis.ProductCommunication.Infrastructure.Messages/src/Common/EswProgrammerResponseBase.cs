using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Base class for the ESW Program responses that is related to a specific node.
	/// </summary>
    public abstract class EswProgrammerResponseBase : ResponseBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EswProgrammerResponseBase"/> class.
		/// </summary>
		/// <param name="nodeId">The node identifier.</param>
		protected EswProgrammerResponseBase(NodeId nodeId)
		{
			// The identifier is fixed at construction because the property has no setter.
			NodeId = nodeId;
		}

		/// <summary>
		/// Gets the node identifier.
		/// </summary>
		/// <value>
		/// The node identifier.
		/// </value>
		public NodeId NodeId { get; }
	}
}
