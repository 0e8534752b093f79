/*
 * Progress event data for a power state request. Along with the percentage and caller token kept
 * by ProgressChangedEventArgs, it carries the power state result reported at that step. The
 * interface members are explicit implementations that forward to the inherited properties, so
 * callers using the interface see the same values.
 */
namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateRequest
{
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;

    public class VehiclePowerStateRequestProgressChangedArgs : ProgressChangedEventArgs, IVehiclePowerStateRequestProgressChangedArgs
    {
        private readonly IVehiclePowerStateResult vehiclePowerState;

        /// <summary>
        /// The result is stored as given, with no null check.
        /// </summary>
        internal VehiclePowerStateRequestProgressChangedArgs(IVehiclePowerStateResult vehiclePowerState, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            this.vehiclePowerState = vehiclePowerState;
        }

        public IVehiclePowerStateResult VehiclePowerState
        {
            get
            {
                // Returned directly. Unlike the completion args that call
                // RaiseExceptionIfNecessary, no error check runs here.
                return this.vehiclePowerState;
            }
        }

        int IVehiclePowerStateRequestProgressChangedArgs.ProgressPercentage
        {
            get
            {
                return this.ProgressPercentage;
            }
        }

        object IVehiclePowerStateRequestProgressChangedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
