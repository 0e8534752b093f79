/*
 * Progress arguments of a vehicle mode request.
 */
using System.ComponentModel;

namespace Torronix.ApciPlus.Tea2Plus.Commands.VehicleModeRequest
{
    /// <summary>
    /// Carries only the percentage and the caller's user state, both held by the base
    /// ProgressChangedEventArgs.
    /// </summary>
    public class VehicleModeRequestProgressChangedArgs : ProgressChangedEventArgs
    {
        public VehicleModeRequestProgressChangedArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }
    }
}
