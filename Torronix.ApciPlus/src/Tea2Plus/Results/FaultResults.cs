/*
 * The faults a fault request read (Tea2Plus or Tea2 faults), with the errors of the nodes that
 * could not be read. Filling a node or vehicle adds the faults to it (a node gets only its own).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    public class FaultResults : IFaultResults
    {
        private readonly List<IFault> faults;
        /// <summary>
        /// Errors are kept apart from the faults; ClearErrors empties only this list and leaves the
        /// faults as they are.
        /// </summary>
        private readonly List<Exception> errors;

        public FaultResults(IEnumerable<IFault> faults, IEnumerable<Exception> errors)
        {
            this.faults = new List<IFault>(faults);
            this.errors = new List<Exception>(errors);
        }

        public int Count => faults.Count;

        public ReadOnlyCollection<Exception> Errors => errors.AsReadOnly();

        public IFault this[int index] => faults[index];

        /// <summary>
        /// Only IFaultEx faults carry a doid, so Tea2 faults are never found here; gives the first
        /// match by ordinal string comparison, or null.
        /// </summary>
        public IFault this[string doid] => faults.OfType<IFaultEx>().FirstOrDefault(f => f.Doid == doid);

        public bool Contains(INodeId nodeId)
        {
            // Tea2 faults count as well, since NodeIdOf reads the node id of both kinds.
            return faults.Any(f => Equals(NodeIdOf(f), nodeId));
        }

        public void ClearErrors()
        {
            errors.Clear();
        }

        public void Fill(INode node)
        {
            // A fault whose node id cannot be read (neither IFaultEx nor Tea2.Fault) has a null id
            // and never goes into a node, although Fill(IVehicle) adds it to the vehicle.
            foreach (IFault fault in faults.Where(f => Equals(NodeIdOf(f), node.Id)))
            {
                node.Faults.Add(fault);
            }
        }

        public void Fill(IVehicle vehicle)
        {
            // Adds every fault of either kind, with no check here for faults the vehicle already
            // holds.
            foreach (IFault fault in faults)
            {
                vehicle.Faults.Add(fault);
            }
        }

        private static INodeId NodeIdOf(IFault fault)
        {
            // Tries IFaultEx first, then Tea2.Fault; the cast to INodeId gives both sides of ??
            // one type. The result is null for any other fault type and for a null fault.
            return (INodeId)(fault as IFaultEx)?.NodeId ?? (fault as Tea2.Fault)?.NodeId;
        }

        public IEnumerator<IFault> GetEnumerator()
        {
            return faults.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
