/*
 * Declares what a finished vehicle power state request reports: its power state result, a cancel
 * flag, any error and the caller's state object.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateRequest
{
  public interface IVehiclePowerStateRequestAsyncCompletedArgs
  {
    /// <summary>
    /// The result from the completed request
    /// </summary>
    IVehiclePowerStateResult VehiclePowerStateResult { get; }

    bool Cancelled { get; }

    Exception Error { get; }

    object UserState { get; }
  }
}
