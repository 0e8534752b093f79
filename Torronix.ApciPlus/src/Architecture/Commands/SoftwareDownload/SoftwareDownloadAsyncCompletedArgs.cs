/*
 * Completion event data for a software download. It holds the download results plus the error,
 * cancellation flag and user state from AsyncCompletedEventArgs, re-exposed through explicit
 * interface members.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;

    public class SoftwareDownloadAsyncCompletedArgs : AsyncCompletedEventArgs, ISoftwareDownloadAsyncCompletedArgs
    {
        private ISoftwareDownloadResults results;

        internal SoftwareDownloadAsyncCompletedArgs(
            ISoftwareDownloadResults results,
            Exception exception,
            bool cancelled,
            object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ISoftwareDownloadResults Results
        {
            get
            {
                // Throws InvalidOperationException if cancelled, or TargetInvocationException
                // wrapping Error if one is set. A handler must therefore check Cancelled and Error
                // first, or be ready to catch.
                RaiseExceptionIfNecessary();
                return this.results;
            }
        }

        bool ISoftwareDownloadAsyncCompletedArgs.Cancelled
        {
            get
            {
                return Cancelled;
            }
        }

        Exception ISoftwareDownloadAsyncCompletedArgs.Error
        {
            get
            {
                return Error;
            }
        }

        object ISoftwareDownloadAsyncCompletedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
