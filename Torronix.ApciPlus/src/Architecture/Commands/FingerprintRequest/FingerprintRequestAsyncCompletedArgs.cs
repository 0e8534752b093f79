/*
 * Completion data for a fingerprint request: the fingerprint results together with the error,
 * cancellation flag and user state held by AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.FingerprintRequest
{
    public class FingerprintRequestAsyncCompletedArgs : AsyncCompletedEventArgs, IFingerprintRequestAsyncCompletedArgs
    {
        private IFingerprintResults fingerprintResults = null;

        internal FingerprintRequestAsyncCompletedArgs(IFingerprintResults fingerprintResults, Exception e, Boolean cancelled, Object userState) 
            :base(e, cancelled, userState)
        {
            this.fingerprintResults = fingerprintResults;
        }

        public IFingerprintResults FingerprintResults
        {
			get
			{
				// Reading the results after a failed or cancelled request throws
				// TargetInvocationException wrapping Error or InvalidOperationException
				// respectively; the explicit interface members never throw.
				RaiseExceptionIfNecessary();
				return fingerprintResults; 
			}
        }

        #region IFingerprintRequestAsyncCompletedArgs Members

        Boolean IFingerprintRequestAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception IFingerprintRequestAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        Object IFingerprintRequestAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }

        #endregion
    }
}
