/*
 * Serializable keyed collection of faults indexed by fault id. Adding a fault whose id is already
 * present throws ArgumentException, and the copy constructor re-adds each fault in order.
 */
using System;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    [Serializable]
    public class FaultDictionary: KeyedCollection<IFaultId, IFault>
    {
        public FaultDictionary()
        {

        }

        public FaultDictionary(FaultDictionary other)
        {
            foreach (var fault in other)
            {
                this.Add(fault);
            }
        }

        protected override IFaultId GetKeyForItem(IFault fault)
        {
            return fault.Id;
        }
    }
}
