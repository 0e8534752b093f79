/*
 * Completion data for a fault clearing command, joining the clearing results with the error,
 * cancellation flag and user state of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public class FaultClearingAsyncCompletedArgs : AsyncCompletedEventArgs, IFaultClearingAsyncCompletedArgs
    {
        private IFaultClearingResults result;

        internal FaultClearingAsyncCompletedArgs(IFaultClearingResults result, Exception exception, Boolean cancelled, Object userState)
            : base(exception, cancelled, userState)
        {
            this.result = result;
        }

        public IFaultClearingResults Result
        {
			get
			{
				// Throws TargetInvocationException wrapping Error after a failure, or
				// InvalidOperationException after cancellation, so a result is returned only for a
				// normal finish.
				RaiseExceptionIfNecessary();
				return result; 
			}
        }

        #region IFaultClearingAsyncCompletedArgs Members

        Boolean IFaultClearingAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception IFaultClearingAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        Object IFaultClearingAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }

        #endregion

    }
}
