/*
 * Completion data for parameter control, carrying the control results together with cancellation,
 * error and user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterControl
{
    public interface IParameterControlAsyncCompletedEventArgs
    {
        IParameterControlResults Results { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
