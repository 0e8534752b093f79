/*
 * Completion data for a request of the tests available on a vehicle: the request results plus the
 * error, cancellation flag and user state of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest
{
    public class TestRequestAsyncCompletedArgs : AsyncCompletedEventArgs, ITestRequestAsyncCompletedArgs
    {
        private readonly IOnVehicleTestRequestResults testRequestResults;

        internal TestRequestAsyncCompletedArgs(IOnVehicleTestRequestResults testRequestResults, Exception e, Boolean cancelled, Object userState) 
            : base(e, cancelled, userState)
        {
            this.testRequestResults = testRequestResults;
        }

        public IOnVehicleTestRequestResults TestRequestResults
        {
			get
			{
				// Throws TargetInvocationException wrapping Error on failure or
				// InvalidOperationException on cancellation, so results are returned only after a
				// normal finish.
				RaiseExceptionIfNecessary();
				return testRequestResults; 
			}
        }

        #region ITestRequestAsyncCompletedArgs Members

        Boolean ITestRequestAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception ITestRequestAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        Object ITestRequestAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }

        #endregion
    }
}
