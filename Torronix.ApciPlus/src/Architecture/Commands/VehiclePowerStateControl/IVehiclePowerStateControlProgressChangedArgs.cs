/*
 * Declares the progress report for a vehicle power state control call: a percentage and the
 * caller's state.
 */
namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateControl
{
  public interface IVehiclePowerStateControlProgressChangedArgs
  {
    int ProgressPercentage { get; }

    object UserState { get; }
  }
}
