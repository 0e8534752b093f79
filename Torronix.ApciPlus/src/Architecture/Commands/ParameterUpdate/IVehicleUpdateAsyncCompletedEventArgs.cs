/*
 * Completion data for a vehicle parameter update, carrying update results together with
 * cancellation, error and user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterUpdate
{
    public interface IVehicleUpdateAsyncCompletedEventArgs
    {
        IVehicleParameterUpdateResults Result { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
