using System.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Builds the activity tree of a request from the available protocol connections.
    /// </summary>
    internal interface ITreeBuilderFactory
    {
        /// <summary>
        /// Builds the activity tree of the request.
        /// </summary>
        /// <param name="metadata">The settings carried in the root node.</param>
        /// <param name="req">The request.</param>
        /// <returns>The root node of the tree.</returns>
        TreeNodeBase CreateTreeNodeBase(ActivityAgentMetadata metadata, IRequest req);

        /// <summary>
        /// Closes the connections.
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// Opens the connections again without detecting the architecture anew.
        /// </summary>
        Task ReconnectWithoutArchitectureRequest();
    }
}
