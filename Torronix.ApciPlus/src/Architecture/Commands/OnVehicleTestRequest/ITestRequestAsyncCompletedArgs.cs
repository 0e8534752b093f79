/*
 * Completion data for an on-vehicle test request, carrying the test request results together with
 * cancellation, error and an untyped user state.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest
{
    public interface ITestRequestAsyncCompletedArgs
    {
        IOnVehicleTestRequestResults TestRequestResults { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
