/*
 * Completion event data for a parameter request. It pairs the parameter results with the error,
 * cancellation flag and user state from AsyncCompletedEventArgs, re-exposed through explicit
 * interface members.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;

    public class ParameterRequestAsyncCompletedArgs : AsyncCompletedEventArgs, IParameterRequestAsyncCompletedArgs
    {
        private IParameterResults parameterResults;

        internal ParameterRequestAsyncCompletedArgs(IParameterResults parameterResults, Exception e, bool cancelled, object userState)
            : base(e, cancelled, userState)
        {
            this.parameterResults = parameterResults;
        }

        public IParameterResults ParameterResults
        {
            get
            {
                // Throws InvalidOperationException when cancelled, or TargetInvocationException
                // wrapping Error when failed, so reading results requires a successful completion.
                RaiseExceptionIfNecessary();
                return this.parameterResults;
            }
        }

        bool IParameterRequestAsyncCompletedArgs.Cancelled 
        {
            get
            {
                return Cancelled;
            }
        }

        Exception IParameterRequestAsyncCompletedArgs.Error
        {
            get
            {
                return Error;
            }
        }

        object IParameterRequestAsyncCompletedArgs.UserState
        {
            get 
            {
                return UserState;
            }
        }
    }
}
