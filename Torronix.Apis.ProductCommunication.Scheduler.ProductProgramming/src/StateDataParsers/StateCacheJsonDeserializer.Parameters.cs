/*
 * Converts dynamic JSON values into domain objects: a list of node IDs, a list of parameters, and
 * a product ID built from the chassis field.
 */
using Torronix.Apis.Domain.Products;
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers
{
    internal partial class StateCacheJsonDeserializer
    {
        public List<NodeId> GetNodeIds(dynamic jsonResponseObject)
        {
            var nodeIds = new List<NodeId>();

            // Each element is parsed in enumeration order, so the list keeps the JSON order.
            foreach (var node in jsonResponseObject)
            {
                nodeIds.Add(NodeParser.ParseNodeId(node));
            }
            return nodeIds;
        }

        public List<Parameter> GetParameters(dynamic jsonResponseObject)
        {
            var parameterList = new List<Parameter>();

            // A null input gives an empty list rather than null, so callers can iterate the result
            // directly.
            if (jsonResponseObject == null)
                return parameterList;

            foreach (var parameter in jsonResponseObject)
            {
                parameterList.Add(new ParameterParser(parameter).Parse());
            }
            return parameterList;
        }

        internal ProductId GetProductIdentifier(dynamic productIdentifier)
        {
            // Returns null when either the object or its chassis member is missing; otherwise
            // chassis is turned into text with ToString before it is wrapped.
            if (productIdentifier == null || productIdentifier.chassis == null)
                return null;

            return new ProductId(new ChassisId(productIdentifier.chassis.ToString()));
        }
    }
}
