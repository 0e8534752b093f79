/*
 * Completion data for fault clearing, carrying the clearing results together with cancellation,
 * error and user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public interface IFaultClearingAsyncCompletedArgs
    {
        IFaultClearingResults Result { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
