/*
 * Completion data for a node request, holding the node results with the error, cancellation flag
 * and user state of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.NodeRequest
{
    public class NodeRequestAsyncCompletedArgs : AsyncCompletedEventArgs, INodeRequestAsyncCompletedArgs
    {
        private readonly INodeResults nodeResults;

        internal NodeRequestAsyncCompletedArgs(INodeResults nodeResults, Exception exception, Boolean cancelled, Object userState) 
            : base(exception, cancelled, userState)
        {
            this.nodeResults = nodeResults;
        }

        public INodeResults NodeResults
        {
            get
            {
                // Throws TargetInvocationException wrapping Error after a failure, or
                // InvalidOperationException after cancellation. The explicit interface members
                // give the flags without throwing, so check them first.
                RaiseExceptionIfNecessary();
                return nodeResults; 
            }
        }

        #region INodeRequestAsyncCompletedArgs Members

        Boolean INodeRequestAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception INodeRequestAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        Object INodeRequestAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }

        #endregion
    }
}
