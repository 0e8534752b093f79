/*
 * The nodes a node request found, in the order they answered. Filling a vehicle loads them into
 * it (Vehicle.Load replaces the nodes it had).
 */
using System.Collections;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    public class NodeResults : INodeResults
    {
        private readonly List<INode> nodes;

        public NodeResults(IEnumerable<INode> nodes)
        {
            this.nodes = new List<INode>(nodes);
        }

        public int Count => nodes.Count;

        public INode this[int index] => nodes[index];

        public void Fill(IVehicle vehicle)
        {
            vehicle.Load(this);
        }

        public IEnumerator<INode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
