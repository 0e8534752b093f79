/*
 * Progress event data for a power state control operation, carrying only a percentage and the
 * caller's user state. It adds no fields of its own. The explicit interface members forward to the
 * values stored by ProgressChangedEventArgs, so consumers can depend on the interface instead of
 * the framework type.
 */
namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateControl
{
    using System.ComponentModel;

    public class VehiclePowerStateControlProgressChangedArgs : ProgressChangedEventArgs, IVehiclePowerStateControlProgressChangedArgs
    {
        internal VehiclePowerStateControlProgressChangedArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }

        int IVehiclePowerStateControlProgressChangedArgs.ProgressPercentage
        {
            get
            {
                return ProgressPercentage;
            }
        }

        object IVehiclePowerStateControlProgressChangedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
