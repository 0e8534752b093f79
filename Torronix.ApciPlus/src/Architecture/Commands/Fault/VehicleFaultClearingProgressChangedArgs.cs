/*
 * Carries the progress percentage and caller state for a fault-clearing command's progress
 * reports. Both values are stored by the framework ProgressChangedEventArgs base and read back
 * through the explicitly implemented interface, so interface-typed handlers see the same values.
 */
using System.ComponentModel;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
  /// <summary>
  /// Represents the <see cref="IVehicleFaultClearingProgressChangedArgs"/>
  /// data for <see cref="IVehicleFaultClearingAsyncCommand.ProgressChanged"/>
  /// event.
  /// </summary>
  public class VehicleFaultClearingProgressChangedArgs : ProgressChangedEventArgs, IVehicleFaultClearingProgressChangedArgs
  {
    /// <summary>
    /// Internal, so only code in this assembly can raise these progress reports.
    /// </summary>
    internal VehicleFaultClearingProgressChangedArgs(int progressPercentage, object userState)
      : base(progressPercentage, userState) { }

    int IVehicleFaultClearingProgressChangedArgs.ProgressPercentage
    {
      get
      {
        return this.ProgressPercentage;
      }
    }

    object IVehicleFaultClearingProgressChangedArgs.UserState
    {
      get
      {
        return this.UserState;
      }
    }
  }
}
