/*
 * Completion data for reading periodic data, carrying one result together with cancellation, error
 * and user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.ReadPeriodicData
{
    public interface IReadPeriodicDataCompletedEventArgs
    {
        IReadPeriodicDataResult Result { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
