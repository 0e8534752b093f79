using System;
using System.Threading.Tasks;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories
{
    /// <summary>
    /// The tree factory class build an activity tree from the chosen activity request and its parameters 
    /// only, based off the available supported protocols (ISO15765, J1587 and J1939) in the VCI used
    /// for the communication session.
    /// </summary>
    internal class ActivityTreeFactory : ITreeBuilderFactory
    {
        /// <summary>
        /// Only the log is null-checked here; a null communication factory is accepted and handled
        /// per method.
        /// </summary>
        private readonly ILog log;
        private readonly ICommunicationFactory communicationFactory;

        /// <summary>
        /// Rebuilt on every CreateTreeNodeBase call, so concurrent calls on one instance would
        /// overwrite each other's tree.
        /// </summary>
        private TreeNodeBase rootNode;

        /// <summary>
        /// Tree Factory constructor that takes the logging interface and communication factory instance.
        /// </summary>
        /// <param name="log">Instance of Logging interface.</param>
        /// <param name="communicationFactory">A communication factory instance.</param>
        public ActivityTreeFactory(ILog log, ICommunicationFactory communicationFactory)
        {
            // A missing communication factory is tolerated and makes CreateTreeNodeBase return a
            // bare root, but CloseConnection and ReconnectWithoutArchitectureRequest dereference
            // it directly.
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.communicationFactory = communicationFactory;
        }

        /// <summary>
        /// This function identifies, based off the protocol map, the different possible paths for an incoming activity request.
        /// The request class in question is responsible for parsing itself, besides mapping the link from the node to the 
        /// respective activity, as performed in <see cref="IBuildersSequence.GetBuildersSequences(ICommunicationHolder)"/>. The latter is called
        /// from the <see cref="RecursiveParser"/>.
        /// </summary>
        /// <param name="metadata">Activity Agent's metadata with VCI information.</param>
        /// <param name="req">Requested activity.</param>
        /// <returns>Returns the Tree node set as per the Protocol map.</returns>
        public TreeNodeBase CreateTreeNodeBase(ActivityAgentMetadata metadata, IRequest req)
        {
            log.Trace("Entering");

            // Creating the head node, marked as the root node.
            rootNode = new TreeNode<ActivityAgentMetadata>(TreeNodeBase.MarkedAsRootNode, metadata);

            // If the communication factory or its protocol adapter map is not available, return the root node only.
            if (communicationFactory?.ProtocolAdapterMap == null)
            {
                // The root node carries only the metadata here, so callers get a tree with no
                // executable children.
                return rootNode;
            }

            // Every protocol's chains hang off the same root, so a request yields one branch per
            // builder sequence per protocol, in the map's enumeration order.
            foreach (var node in communicationFactory.ProtocolAdapterMap)
            {
                // The parser method walks through the builder sequences of the request for the communication
                // holder of each protocol and adds them to the tree.
                RecursiveParser(req as IBuildersSequence, node.Value);
            }

            log.Trace("Leaving");

            return rootNode;
        }

        /// <summary>
        /// This function basically walks through the requests with its respective chained requests to build the tree set.
        /// </summary>
        /// <param name="request">Represents a specific activity request.</param>
        /// <param name="communicationHolder">Represents the built protocol communication holder.</param>
        private void RecursiveParser(IBuildersSequence request, ICommunicationHolder communicationHolder)
        {
            // Each builder sequence of the protocol is added as a chain of nodes below the root node.
            foreach (var seq in request.GetBuildersSequences(communicationHolder))
            {
                // Starting the chain from the root node.
                TreeNodeBase parser = rootNode;

                // Each element becomes the child of the previous one, so a sequence of three
                // builders forms a path root -> A -> B -> C rather than three siblings; an empty
                // sequence adds nothing.
                foreach (var element in seq)
                {
                    // While constructing the tree, the parser loop is in charge for adding each chained children 
                    // of its parents until there is no request on the chain.
                    TreeNode<IBuildable<IAdapter>> child = new TreeNode<IBuildable<IAdapter>>(parser, element);
                    parser.AddChild(child);
                    parser = child;
                }
            }
        }

        /// <summary>
        /// Closes the current communication adapter from the communication factory.
        /// </summary>
        public void CloseConnection()
        {
            // Closes every protocol connection and releases the interface, but keeps the protocol
            // map so a later reconnect can reuse it.
            communicationFactory.CloseConnectionAdapter();
        }

        /// <summary>
        /// Reconnect asynchronously without an architecture request for the current communications established.
        /// </summary>
        public async Task ReconnectWithoutArchitectureRequest()
        {
            await communicationFactory.ReconnectWithoutArchitectureRequest();
        }
    }

}
