/*
 * Completion data for a parameter control command: the results plus the error, cancellation flag
 * and user state kept by AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterControl
{
    public class ParameterControlAsyncCompletedEventArgs : AsyncCompletedEventArgs, IParameterControlAsyncCompletedEventArgs
    {
        private readonly IParameterControlResults results;

        internal ParameterControlAsyncCompletedEventArgs(IParameterControlResults results, Exception error, Boolean cancelled, Object userState) 
            : base(error, cancelled, userState)
        {
            this.results = results;
        }

        public IParameterControlResults Results
        {
            get 
            {
                // Throws TargetInvocationException wrapping Error when the operation failed, or
                // InvalidOperationException when it was cancelled, so results are handed out only
                // for a run that finished normally; the explicit interface members read the flags
                // without throwing.
                RaiseExceptionIfNecessary();
                return results; 
            }
        }

        #region IParameterControlAsyncCompletedEventArgs Members

        Boolean IParameterControlAsyncCompletedEventArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception IParameterControlAsyncCompletedEventArgs.Error
        {
            get { return Error; }
        }

        Object IParameterControlAsyncCompletedEventArgs.UserState
        {
            get { return UserState; }
        }

        #endregion
    }
}
