/*
 * Progress data for a fault request that carries a list of faults together with the percentage and
 * user state.
 */
using Torronix.ApciPlus.Architecture.Entities;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public interface IFaultRequestProgressChangedArgs
    {
        IList<IFault> Faults { get; }

        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
