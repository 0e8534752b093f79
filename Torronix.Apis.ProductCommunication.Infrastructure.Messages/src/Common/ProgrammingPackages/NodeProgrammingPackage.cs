using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ProgrammingPackages
{
    /// <summary>
    /// Base class to reference to a specific node and provide programming specific base information.
    /// </summary>
    public abstract class NodeProgrammingPackage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeProgrammingPackage" /> class.
        /// </summary>
        /// <param name="node">The node.</param>
        protected NodeProgrammingPackage(Node node)
        {
            // The node is fixed at construction, and a null value is not rejected.
            Node = node;
        }

        /// <summary>
        /// Gets the node.
        /// </summary>
        /// <value>
        /// Node associated with the programming package.
        /// </value>
        public Node Node { get; }
    }
}
