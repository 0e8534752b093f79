/*
 * Completion data for an on-vehicle test run, pairing the run results with the error, cancellation
 * flag and user state of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun
{
    public class TestRunAsyncCompletedArgs: AsyncCompletedEventArgs, ITestRunAsyncCompletedArgs
    {
        private readonly IOnVehicleTestRunResults onVehicleTestRunResult;

        internal TestRunAsyncCompletedArgs(IOnVehicleTestRunResults testRunResults, Exception error, Boolean cancelled, Object userState)
            : base(error, cancelled, userState)
        {
            this.onVehicleTestRunResult = testRunResults;
        }

        public IOnVehicleTestRunResults OnVehicleTestRunResult
        {
            get
			{
				// Throws TargetInvocationException wrapping Error after a failed run, or
				// InvalidOperationException after a cancelled one, before any result is returned.
				// The explicit interface members read those flags without throwing, so check them
				// first.
				RaiseExceptionIfNecessary();
				return onVehicleTestRunResult; 
			}
        }

        #region ITestRunAsyncCompletedArgs Members

        Boolean ITestRunAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception ITestRunAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        Object ITestRunAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }

        #endregion
    }
}
