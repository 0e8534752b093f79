/*
 * Completion data for setting ECU normal mode, carrying its results together with cancellation,
 * error and an untyped user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.SetEcuNormalMode
{
    public interface ISetEcuNormalModeAsyncCompletedArgs
    {
        ISetEcuNormalModeResults SetEcuNormalModeResults { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
