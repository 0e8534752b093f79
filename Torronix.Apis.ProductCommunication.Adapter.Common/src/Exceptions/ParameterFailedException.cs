/*
 * Base exception for parameter failures that turns APCI node-to-parameter results into domain
 * NodeId-to-Parameter entries. The full constructor stores the source nodes, then resolves each
 * APCI node id with GetNodeId and converts its parameter with ParameterParsing, skipping ids that
 * resolve to null. Subclasses call GetNodeId after the base constructor, relying on the source
 * nodes being set by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    [Serializable]
    public class ParameterFailedException : Exception
    {
        /// <summary>
        /// The initializer gives an empty list for the constructors that take no nodes, so
        /// GetNodeId returns null for Tea2Plus ids there.
        /// </summary>
        private readonly List<Node> sourceNodes = new List<Node>();

        /// <summary>
        /// Publicly settable; the dictionary constructor of ParameterValueConflictException
        /// replaces it outright.
        /// </summary>
        public Dictionary<NodeId, Parameter> NodeToParameters { get; set; } = new Dictionary<NodeId, Parameter>();

        public ParameterFailedException(string message)
            : base(message)
        {
        }

        public ParameterFailedException()
        {
        }

        public ParameterFailedException(string message, Exception apciException, List<Node> sourceNodes = null, IDictionary<INodeId, IParameter> nodeParameters = null)
            : base(message, apciException)
        {
            this.sourceNodes = sourceNodes ?? new List<Node>();
            if (nodeParameters == null)
            {
                return;
            }

            foreach (KeyValuePair<INodeId, IParameter> nodeParameter in nodeParameters)
            {
                NodeId nodeId = GetNodeId(nodeParameter.Key);

                if (nodeId != null)
                {
                    Parameter parameter = GetParameter(nodeParameter.Value, nodeId);
                    // Add throws ArgumentException if two APCI ids resolve to the same NodeId, for
                    // example two Tea2Plus ids with the same physical address.
                    this.NodeToParameters.Add(nodeId, parameter);
                }
            }
        }

        private Parameter GetParameter(IParameter apciParameter, NodeId nodeId)
        {
            ParameterParsing parameterParsing = new ParameterParsing();
            // The parameter is converted against a one-node list built from the resolved id, not
            // against the full source list.
            return parameterParsing.ConvertFromApci(apciParameter, new List<Node> { new Node(nodeId) });
        }

        /// <summary>
        /// Tea2 ids map straight to a MidId. Tea2Plus ids are looked up by physical address and
        /// give null when no source node matches, as with an empty source list. Any other type
        /// throws.
        /// </summary>
        protected NodeId GetNodeId(INodeId apciNode)
        {
            if (apciNode is ITea2NodeId tea2Node)
            {
                return new MidId(tea2Node.Mid.ToString());
            }

            if (apciNode is ITea2PlusNodeId apciTea2PlusNode)
            {
                return this.sourceNodes.FirstOrDefault(node => node.PhysicalAddress == apciTea2PlusNode.PhysicalAddress)?.NodeId;
            }

            throw new WrongTypeOfNodeException("Apci node id type not supported. '" + apciNode.GetType().FullName + "'.");
        }
    }
}
