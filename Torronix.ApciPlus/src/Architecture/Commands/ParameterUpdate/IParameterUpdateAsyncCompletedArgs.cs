/*
 * Completion data for a parameter update; the result property, named ResultResults, is an
 * IParameterUpdateResults, with cancellation, error and user state.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterUpdate
{
    public interface IParameterUpdateAsyncCompletedArgs
    {
        IParameterUpdateResults ResultResults { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
