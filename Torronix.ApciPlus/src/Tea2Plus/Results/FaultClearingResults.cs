/*
 * The outcome of clearing faults, one result per node: without error when the node cleared its
 * faults, else with the refusal. Filling a vehicle removes the faults of the cleared nodes from it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    /// <summary>
    /// Kept in the order given; the constructor copies the sequence into a new list, so later
    /// changes to the caller's collection do not reach these results.
    /// </summary>
    public class FaultClearingResults : IFaultClearingResults
    {
        private readonly List<FaultClearingResult> results;

        public FaultClearingResults(IEnumerable<FaultClearingResult> results)
        {
            this.results = new List<FaultClearingResult>(results);
        }

        public int Count => results.Count;

        public IFaultClearingResult this[int index] => results[index];

        /// <summary>
        /// Matches node ids by Equals and gives null when no result is for that node; when two
        /// results name the same node, the first in order wins.
        /// </summary>
        public IFaultClearingResult this[INodeId nodeId] => results.FirstOrDefault(r => Equals(r.NodeId, nodeId));

        public bool Contains(INodeId nodeId)
        {
            return results.Any(r => Equals(r.NodeId, nodeId));
        }

        public void Fill(IVehicle vehicle)
        {
            // Only nodes whose clearing succeeded (Error is null) are touched; a node that refused
            // keeps its faults both in the vehicle and in the node.
            foreach (FaultClearingResult result in results.Where(r => r.Error == null))
            {
                // ToList takes a snapshot first, because removing from vehicle.Faults while
                // enumerating it would break the enumeration; faults that are not IFaultEx carry
                // no node id here and stay.
                foreach (IFaultEx fault in vehicle.Faults.OfType<IFaultEx>().Where(f => Equals(f.NodeId, result.NodeId)).ToList())
                {
                    vehicle.Faults.Remove(fault);
                }

                INode node = vehicle.Nodes.FirstOrDefault(n => Equals(n.Id, result.NodeId));
                // A cleared node id that is not among the vehicle's nodes is skipped.
                node?.Faults.Clear();
            }
        }

        public IEnumerator<IFaultClearingResult> GetEnumerator()
        {
            return results.Cast<IFaultClearingResult>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
