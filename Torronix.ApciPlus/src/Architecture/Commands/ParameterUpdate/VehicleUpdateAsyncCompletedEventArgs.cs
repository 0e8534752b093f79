/*
 * Completion event data for a vehicle-wide parameter update. It holds the update results with the
 * error, cancellation flag and user state from AsyncCompletedEventArgs.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterUpdate
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;

    public class VehicleUpdateAsyncCompletedEventArgs : AsyncCompletedEventArgs, IVehicleUpdateAsyncCompletedEventArgs
    {
        private IVehicleParameterUpdateResults result;

        internal VehicleUpdateAsyncCompletedEventArgs(IVehicleParameterUpdateResults result, Exception error, bool cancelled, object userState) 
            : base(error, cancelled, userState)
        {
            this.result = result;
        }

        public IVehicleParameterUpdateResults Result
        {
            get
            {
                // Throws InvalidOperationException if the update was cancelled, or
                // TargetInvocationException wrapping Error if it failed, so handlers should check
                // those properties before reading.
                RaiseExceptionIfNecessary();
                return this.result;
            }
        }

        bool IVehicleUpdateAsyncCompletedEventArgs.Cancelled
        {
            get
            {
                return Cancelled;
            }
        }

        Exception IVehicleUpdateAsyncCompletedEventArgs.Error
        {
            get
            {
                return Error;
            }
        }

        object IVehicleUpdateAsyncCompletedEventArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
