/*
 * Completion event data for a parameter update. It keeps the update results next to the error,
 * cancellation flag and user state from AsyncCompletedEventArgs, re-exposed through explicit
 * interface members.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterUpdate
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;

    public class ParameterUpdateAsyncCompletedArgs : AsyncCompletedEventArgs, IParameterUpdateAsyncCompletedArgs
    {
        private IParameterUpdateResults resultResults;

        internal ParameterUpdateAsyncCompletedArgs(
            IParameterUpdateResults resultResults,
            Exception exception,
            bool cancelled, 
            object userState)
            : base(exception, cancelled, userState)
        {
            this.resultResults = resultResults;
        }

        public IParameterUpdateResults ResultResults
        {
            get
            {
                // Throws InvalidOperationException after cancellation, or
                // TargetInvocationException wrapping Error after a failure, so the results are
                // only handed out for a completed, error-free update.
                RaiseExceptionIfNecessary();
                return this.resultResults;
            }
        }

        bool IParameterUpdateAsyncCompletedArgs.Cancelled
        {
            get
            {
                return Cancelled;
            }
        }

        Exception IParameterUpdateAsyncCompletedArgs.Error
        {
            get
            {
                return Error;
            }
        }

        object IParameterUpdateAsyncCompletedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
