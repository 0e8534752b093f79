/*
 * Progress data for fault clearing that carries a list of per-item progress entries alongside the
 * percentage.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public interface IFaultClearingProgressChangedArgs
    {
        IList<IFaultClearingProgress> ProgressItems { get; }

        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
