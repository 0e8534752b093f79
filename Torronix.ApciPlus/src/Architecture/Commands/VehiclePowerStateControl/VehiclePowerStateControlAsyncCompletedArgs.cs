/*
 * Completion event data for a power state control operation. It keeps the raw parameter control
 * results and hands them out wrapped in a VehiclePowerStateControlResults view. Error,
 * cancellation and user state come from AsyncCompletedEventArgs and are re-exposed through
 * explicit interface members.
 */
namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateControl
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;
    using Torronix.ApciPlus.Tea2Plus.Results;

    public class VehiclePowerStateControlAsyncCompletedArgs : AsyncCompletedEventArgs, IVehiclePowerStateControlAsyncCompletedArgs
    {
        private readonly IParameterControlResults vehiclePowerStateControlResult;

        internal VehiclePowerStateControlAsyncCompletedArgs(IParameterControlResults vehiclePowerStateControlResult, Exception e, bool cancelled, object userState)
            : base(e, cancelled, userState)
        {
            this.vehiclePowerStateControlResult = vehiclePowerStateControlResult;
        }

        public IVehiclePowerStateControlResults PowerStateControlResults
        {
            get
            {
                // Throws InvalidOperationException when the operation was cancelled, or
                // TargetInvocationException wrapping Error when one was set, so results are read
                // only after a successful run.
                RaiseExceptionIfNecessary();
                // Each read builds a new wrapper. A stored result that is not a
                // ParameterControlResults reaches the wrapper as null through the cast.
                return new VehiclePowerStateControlResults(this.vehiclePowerStateControlResult as ParameterControlResults);
            }
        }

        bool IVehiclePowerStateControlAsyncCompletedArgs.Cancelled
        {
            get
            {
                return Cancelled;
            }
        }

        Exception IVehiclePowerStateControlAsyncCompletedArgs.Error
        {
            get
            {
                return Error;
            }
        }

        object IVehiclePowerStateControlAsyncCompletedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
