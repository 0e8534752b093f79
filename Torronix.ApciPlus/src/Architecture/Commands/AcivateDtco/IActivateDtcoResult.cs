/*
 * Declares read-only completion and progress data for Dtco activation, with the Cancelled, Error
 * and UserState members of the .NET event-based async pattern.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.AcivateDtco
{
    public interface IActivateDtcoAsyncCompletedArgs
    {
        IActivationResults ActivationResults { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }

    public interface IActivateDtcoProgressChangedArgs
    {
        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
