/*
 * Keyed collections that index items by their node id, so lookups by id are direct and adding a
 * second item with an existing id throws ArgumentException.
 */
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.NodeRequest
{
    public class NodableDictionary<Element>: KeyedCollection<INodeId, Element> 
        where Element: INodable
    {
        protected override INodeId GetKeyForItem(Element element)
        {
            return element.NodeId;
        }
    }

    public class NodeDictionary: KeyedCollection<INodeId, INode>
    {
        public NodeDictionary()
        {
        }

        /// <summary>
        /// Copies each node of other in order; since other already has unique keys, the copy holds
        /// the same set of ids.
        /// </summary>
        public NodeDictionary(NodeDictionary other)
        {
            foreach (var node in other)
            {
                this.Add(node);
            }
        }

        protected override INodeId GetKeyForItem(INode node)
        {
            return node.Id;
        }
    }
}
