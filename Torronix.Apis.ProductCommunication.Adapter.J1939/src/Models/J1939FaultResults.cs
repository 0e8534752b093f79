/*
 * Holds J1939 fault results as a list of faults plus a read-only lamp map keyed by byte, and
 * tracks nodes on a vehicle. Fill(IVehicle) must be called first, because Fill(INode) and Contains
 * both work through that stored vehicle's Nodes collection and do nothing without it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939FaultResults : List<IJ1939Fault>, IJ1939FaultResults
    {
        public J1939FaultResults()
        {
        }

        public J1939FaultResults(IList<IJ1939Fault> j1939FaultList, IDictionary<byte, J1939Lamps> lamps) : base(j1939FaultList)
        {
            // ReadOnlyDictionary wraps the given dictionary rather than copying it, so later
            // changes to the source show through. The parameterless constructor leaves Lamps null.
            Lamps = new ReadOnlyDictionary<byte, J1939Lamps>(lamps);
        }

        public void Fill(IVehicle vehicle)
        {
            j1939vehicle = vehicle;
        }

        public void ClearErrors()
        {
            Errors = null;
        }

        public ReadOnlyCollection<Exception> Errors { get; private set; } = null;

        public new IEnumerator<IFault> GetEnumerator()
        {
            return (IEnumerator<IFault>)base.GetEnumerator();
        }

        public void Fill(INode node)
        {
            if (node == null)
                return;

            if (j1939vehicle?.Nodes == null)
                return;

            // Removing first keeps a single entry for a node that is filled again, as judged by
            // the collection's own equality.
            if (j1939vehicle.Nodes.Contains(node))
                j1939vehicle.Nodes.Remove(node);

            j1939vehicle.Nodes.Add(node);
        }

        public bool Contains(INodeId nodeId)
        {
            if (nodeId == null)
                return false;

            // Ids are compared with ==, which for interface-typed operands is reference equality,
            // so a cloned id with the same address does not match.
            return j1939vehicle?.Nodes?.FirstOrDefault(n => n.Id == nodeId) != null;
        }

        public IFault this[string doid] => throw new NotSupportedException();

        public new IFault this[int index] => base[index];

        public IReadOnlyDictionary<byte, J1939Lamps> Lamps { get; }

        private IVehicle j1939vehicle = null;
    }
}
