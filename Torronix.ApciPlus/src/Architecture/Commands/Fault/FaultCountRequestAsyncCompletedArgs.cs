/*
 * Completion data for a fault count request: the count results plus the error, cancellation flag
 * and user state of AsyncCompletedEventArgs.
 */
using System;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using System.ComponentModel;


namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public class FaultCountRequestAsyncCompletedArgs: AsyncCompletedEventArgs, IFaultCountRequestAsyncCompletedArgs
    {
        private IFaultCountResults countResults;

        internal FaultCountRequestAsyncCompletedArgs(IFaultCountResults countResults, Exception e, Boolean cancelled, Object userState) 
            : base(e, cancelled, userState)
        {
            this.countResults = countResults;
        }

        public IFaultCountResults FaultCountResults
        {
			get
			{
				// Throws TargetInvocationException wrapping Error when the request failed, or
				// InvalidOperationException when it was cancelled. The explicit interface members
				// expose those flags without throwing.
				RaiseExceptionIfNecessary();
				return countResults; 
			}
        }

        #region IFaultCountRequestAsyncCompletedArgs Members

        Boolean IFaultCountRequestAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception IFaultCountRequestAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        Object IFaultCountRequestAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }

        #endregion
    }
}
