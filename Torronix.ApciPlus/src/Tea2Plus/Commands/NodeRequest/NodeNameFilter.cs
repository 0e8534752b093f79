/*
 * Limits a node request to the nodes with the listed names. The list given to the constructor or
 * setter is kept by reference. Clone builds an array of cloned names, so the copy is independent
 * of that list. ToString joins each name's text with commas inside "NodeNameFilter(...)".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest
{
    /// <summary>
    /// This filter is used to specify that only the nodes with the given names are used for the request
    /// </summary>
    /// <remarks>
    /// The NodeNameFilter is used when using the "NodeList" override for the method
    /// <see cref="ApciPlusApi.RequestNodes"/>
    /// </remarks>
    [Serializable]
    public class NodeNameFilter : INodeRequestFilter
    {
        /// <summary>
        /// Constructor which initializes the filter
        /// </summary>
        public NodeNameFilter()
        {
            NodeNames = new List<NodeName>();
        }

        /// <summary>
        /// Constructor which initializes the filter with an array with the names
        /// </summary>
        /// <param name="nodeNames">the names of the nodes</param>
        public NodeNameFilter(IList<NodeName> nodeNames)
        {
            // No copy is made, so the filter sees later changes the caller makes to nodeNames.
            NodeNames = nodeNames;
        }

        /// <summary>
        /// Gets/Sets the names of the nodes
        /// </summary>
        public IList<NodeName> NodeNames { get; set; }

        object IFilter.Clone()
        {
            return Clone();
        }

        public NodeNameFilter Clone()
        {
            // The clone holds an array, and an array used as an IList cannot grow or shrink, so
            // Add or Remove on the clone's NodeNames throws NotSupportedException.
            return new NodeNameFilter(NodeNames.Select(x => (NodeName)x.Clone()).ToArray());
        }

        public override string ToString()
        {
            FormattedArray<string> nodesAsList = new FormattedArray<string>("{0}", ",", NodeNames.Select(n => n.ToString()).ToArray());
            return string.Format("{0}({1})", GetType().Name, nodesAsList);
        }
    }
}
