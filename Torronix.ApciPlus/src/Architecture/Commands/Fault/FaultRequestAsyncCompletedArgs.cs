/*
 * Completion data for a fault request, holding the fault results with the error, cancellation flag
 * and user state of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public class FaultRequestAsyncCompletedArgs: AsyncCompletedEventArgs, IFaultRequestAsyncCompletedArgs
    {
        private IFaultResults faultResults;

        internal FaultRequestAsyncCompletedArgs(IFaultResults faultResult, Exception e, Boolean cancelled, Object userState) 
            : base(e, cancelled, userState)
        {
            this.faultResults = faultResult;
        }

        public IFaultResults FaultResults 
        {
			get
			{
				// Throws TargetInvocationException wrapping Error on failure, or
				// InvalidOperationException on cancellation, before the results are returned.
				RaiseExceptionIfNecessary();
				return faultResults; 
			}
        }

        #region IFaultRequestAsyncCompletedArgs Members

        Boolean IFaultRequestAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception IFaultRequestAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        Object IFaultRequestAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }

        #endregion
    }
}
