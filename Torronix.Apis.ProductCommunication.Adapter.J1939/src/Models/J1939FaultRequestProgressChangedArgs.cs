/*
 * Reports the progress of a J1939 fault request with the faults found so far, a percentage and
 * optional caller state, all fixed at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939FaultRequestProgressChangedArgs : IJ1939FaultRequestProgressChangedArgs
    {
        public J1939FaultRequestProgressChangedArgs(IList<IJ1939Fault> faults, int progressPercentage, object userState = null)
        {
            Faults = faults;
            ProgressPercentage = progressPercentage;
            UserState = userState;
        }

        /// <summary>
        /// Builds a new list on every access, so edits to it never reach Faults. OfType also drops
        /// any null entries.
        /// </summary>
        IList<IFault> IFaultRequestProgressChangedArgs.Faults => Faults.OfType<IFault>().ToList();

        public IList<IJ1939Fault> Faults { get; }

        public int ProgressPercentage { get; }

        public object UserState { get; }
    }
}
