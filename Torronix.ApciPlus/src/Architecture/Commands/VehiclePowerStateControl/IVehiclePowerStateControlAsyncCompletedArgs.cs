/*
 * Declares what a finished vehicle power state control call reports: its results, whether it was
 * cancelled, any error, and the caller's state object.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateControl
{
  public interface IVehiclePowerStateControlAsyncCompletedArgs
  {
    /// <summary>
    /// The result from the completed request
    /// </summary>
    IVehiclePowerStateControlResults PowerStateControlResults { get; }

    bool Cancelled { get; }

    Exception Error { get; }

    object UserState { get; }
  }
}
