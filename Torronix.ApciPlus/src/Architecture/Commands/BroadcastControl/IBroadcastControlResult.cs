/*
 * Declares completion and progress data for broadcast control; completion carries the broadcast
 * control results alongside cancellation, error and an untyped user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.BroadcastControl
{
    public interface IBroadcastControlAsyncCompletedEventArgs
    {
        IBroadcastControlResults BroadcastControlResults { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }

    public interface IBroadcastControlProgressChangedEventArgs
    {
        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
