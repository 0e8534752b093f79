/*
 * Completion data for clearing faults on a vehicle. It holds clearing results of the same type
 * used for single fault clearing, with the error, cancellation flag and user state of
 * AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public class VehicleFaultClearingAsyncCompletedArgs: AsyncCompletedEventArgs, IVehicleFaultClearingAsyncCompletedArgs
    {
        private readonly IFaultClearingResults result;

        internal VehicleFaultClearingAsyncCompletedArgs(IFaultClearingResults result, Exception exception, Boolean cancelled, Object userState)
            : base(exception, cancelled, userState)
        {
            this.result = result;
        }

        public IFaultClearingResults Result
        {
            get
            {
                // Throws TargetInvocationException wrapping Error after a failure, or
                // InvalidOperationException after cancellation, so only a normally finished run
                // yields a result.
                RaiseExceptionIfNecessary();
                return result;
            }
        }

        #region IVehicleFaultClearingAsyncCompletedArgs Members

        Boolean IVehicleFaultClearingAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception IVehicleFaultClearingAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        Object IVehicleFaultClearingAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }

        #endregion
    }
}
