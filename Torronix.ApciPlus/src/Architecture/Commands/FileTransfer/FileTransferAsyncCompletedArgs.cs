/*
 * Completion data for a file transfer, holding the transfer results with the error, cancellation
 * flag and user state of AsyncCompletedEventArgs. Its interface is declared in the
 * FingerprintRequest namespace and is implemented explicitly.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.FileTransfer
{
    public class FileTransferAsyncCompletedArgs : AsyncCompletedEventArgs, Commands.FingerprintRequest.IFileTransferAsyncCompletedArgs
    {
        private readonly IFileTransferResults results;

        internal FileTransferAsyncCompletedArgs(IFileTransferResults results, Exception exception, Boolean cancelled, Object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public IFileTransferResults Results
        {
            get
            {
                // Throws TargetInvocationException wrapping Error if the transfer failed, or
                // InvalidOperationException if it was cancelled, before the results are returned.
                RaiseExceptionIfNecessary();
                return results;
            }
        }
        #region IFileTransferAsyncCompletedArgs Members

        bool Commands.FingerprintRequest.IFileTransferAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception Commands.FingerprintRequest.IFileTransferAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        object Commands.FingerprintRequest.IFileTransferAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }

        #endregion
    }
}
