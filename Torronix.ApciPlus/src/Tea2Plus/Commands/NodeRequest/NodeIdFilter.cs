/*
 * Limits a node request to the nodes with the listed ids. Nodes keeps the caller's list itself,
 * while the INodeIdFilter view converts in both directions: reading yields a new list of INodeId,
 * and writing accepts only exact Tea2PlusNodeId instances. Clone clones every id, and ToString
 * lists the ids as hex strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest
{
    /// <summary>
    /// This filter is used to specify that only the nodes with the given ids are used for the request
    /// </summary>
    /// <remarks>
    /// The NodeIdFilter is used when using the "NodeList" override for the method
    /// <see cref="ApciPlusApi.RequestNodes"/>
    /// </remarks>
    [Serializable]
    public class NodeIdFilter : INodeIdFilter
    {
        /// <summary>
        /// Constructor which initializes the filter
        /// </summary>
        public NodeIdFilter()
        {
            Nodes = new List<Tea2PlusNodeId>();
        }

        /// <summary>
        /// Constructor which initializes the filter with an array with the nodes
        /// </summary>
        /// <param name="nodes">the nodes</param>
        public NodeIdFilter(IList<Tea2PlusNodeId> nodes)
        {
            // The list is stored by reference, not copied, so later changes the caller makes to it
            // show up in the filter.
            Nodes = nodes;
        }

        /// <summary>
        /// Gets/Sets the nodes of the filter
        /// </summary>
        public IList<Tea2PlusNodeId> Nodes { get; set; }

        /// <summary>
        /// The nodes of the filter
        /// </summary>
        IList<INodeId> INodeIdFilter.Nodes
        {
            // A new list is built on every read, so adding to the returned list does not change
            // Nodes.
            get { return Nodes.Cast<INodeId>().ToList(); }
            set
            {
                // The GetType() equality check rejects subclasses of Tea2PlusNodeId as well as
                // other INodeId types. An empty list passes the check and clears the filter, and a
                // null value makes All throw ArgumentNullException.
                if (value.All(n => n.GetType() == typeof (Tea2PlusNodeId)))
                {
                    Nodes = value.Cast<Tea2PlusNodeId>().ToList();
                }
                else
                {
                    throw new ArgumentException(string.Format("Node ids need to be of type {0}",
                                                               typeof (Tea2PlusNodeId)));
                }
            }
        }

        object IFilter.Clone()
        {
            return Clone();
        }

        public NodeIdFilter Clone()
        {
            // Each id's Clone returns object, hence the cast. The copy gets a new list of cloned
            // ids.
            return new NodeIdFilter(Nodes.Select(x => (Tea2PlusNodeId)x.Clone()).ToList());
        }

        public override string ToString()
        {
            FormattedArray<string> nodesAsList = new FormattedArray<string>("{0}", ",", Nodes.Select(n => n.ToHexString()).ToArray());
            return string.Format("{0}({1})", GetType().Name, nodesAsList);
        }
    }
}
