/*
 * Declares the progress report for a power state request, which carries a power state result along
 * with the percentage and the caller's state.
 */
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateRequest
{
  public interface IVehiclePowerStateRequestProgressChangedArgs
  {
    IVehiclePowerStateResult VehiclePowerState { get; }

    int ProgressPercentage { get; }

    object UserState { get; }
  }
}
