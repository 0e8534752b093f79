/*
 * Completion and progress data for vehicle fault clearing; completion uses the same
 * IFaultClearingResults type as IFaultClearingAsyncCompletedArgs, but progress here has no item
 * list.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public interface IVehicleFaultClearingAsyncCompletedArgs
    {
        IFaultClearingResults Result { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }

    public interface IVehicleFaultClearingProgressChangedArgs
    {
        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
