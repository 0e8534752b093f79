/*
 * Carries the outcome of an asynchronous vehicle power-state request: the result object, plus the
 * error, cancellation flag and caller state kept by the base AsyncCompletedEventArgs. The
 * interface members forward to those base properties.
 */
using System;
using System.ComponentModel;

using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.VehiclePowerStateRequest
{
    public class VehiclePowerStateRequestAsyncCompletedArgs : AsyncCompletedEventArgs, IVehiclePowerStateRequestAsyncCompletedArgs
    {
        private readonly IVehiclePowerStateResult vehiclePowerStateResult;

        internal VehiclePowerStateRequestAsyncCompletedArgs(
            IVehiclePowerStateResult vehiclePowerStateResult, Exception e, bool cancelled, object userState)
            : base(e, cancelled, userState)
        {
            this.vehiclePowerStateResult = vehiclePowerStateResult;
        }

        public IVehiclePowerStateResult VehiclePowerStateResult
        {
            get
            {
                // Throws when the request failed or was cancelled, with Error wrapped in a
                // TargetInvocationException or as an InvalidOperationException, so check Error and
                // Cancelled before reading the result.
                this.RaiseExceptionIfNecessary();
                return vehiclePowerStateResult;
            }
        }

        #region Implementation of IVehiclePowerStateRequestAsyncCompletedArgs

        bool IVehiclePowerStateRequestAsyncCompletedArgs.Cancelled
        {
            get { return this.Cancelled; }
        }

        Exception IVehiclePowerStateRequestAsyncCompletedArgs.Error
        {
            get { return this.Error; }
        }

        object IVehiclePowerStateRequestAsyncCompletedArgs.UserState
        {
            get { return this.UserState; }
        }
        #endregion
    }
}
