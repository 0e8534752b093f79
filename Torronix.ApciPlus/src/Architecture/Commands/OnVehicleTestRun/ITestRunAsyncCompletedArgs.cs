/*
 * Completion data for an on-vehicle test run, carrying the run results together with cancellation,
 * error and an untyped user state.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun
{
    public interface ITestRunAsyncCompletedArgs
    {
        IOnVehicleTestRunResults OnVehicleTestRunResult { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
