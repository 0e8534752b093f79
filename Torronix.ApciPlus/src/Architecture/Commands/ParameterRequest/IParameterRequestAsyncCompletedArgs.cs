/*
 * Completion data for a parameter request, carrying parameter results together with cancellation,
 * error and user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    public interface IParameterRequestAsyncCompletedArgs
    {
        IParameterResults ParameterResults { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
