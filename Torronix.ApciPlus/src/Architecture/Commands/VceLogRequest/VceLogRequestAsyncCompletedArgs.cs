/*
 * Completion event data for a log request. It carries the log results together with the error,
 * cancellation flag and user state kept by AsyncCompletedEventArgs.
 */
namespace Torronix.ApciPlus.Architecture.Commands.VceLogRequest
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;

    public class VceLogRequestAsyncCompletedArgs : AsyncCompletedEventArgs, IVceLogRequestAsyncCompletedArgs
    {
        internal VceLogRequestAsyncCompletedArgs(IVceLogResults results, Exception e, bool cancelled, object userState)
            : base(e, cancelled, userState)
        {
            VceLogResults = results;
        }

        /// <summary>
        /// This getter does not call RaiseExceptionIfNecessary, so the results can be read even
        /// after an error or cancellation, and the caller must check Error and Cancelled itself.
        /// </summary>
        public IVceLogResults VceLogResults
        {
            get;
            private set;
        }

        bool IVceLogRequestAsyncCompletedArgs.Cancelled 
        { 
            get { return Cancelled; } 
        }

        Exception IVceLogRequestAsyncCompletedArgs.Error 
        {
            get { return Error; }
        }

        object IVceLogRequestAsyncCompletedArgs.UserState 
        {
            get { return UserState; }
        }
    }
}
