/*
 * Completion data for a fault request, carrying fault results together with cancellation, error
 * and user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public interface IFaultRequestAsyncCompletedArgs
    {
        IFaultResults FaultResults { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
