/*
 * Carries the outcome of a finished node request: results, cancellation flag, error and caller
 * state. All four are required by the constructor and read-only afterwards.
 */
using System;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939NodeRequestAsyncCompletedArgs : INodeRequestAsyncCompletedArgs
    {
        public J1939NodeRequestAsyncCompletedArgs(INodeResults nodeResults, bool cancelled, Exception error, object userState)
        {
            // Nothing is validated, so results may be null alongside a cancellation or an error.
            NodeResults = nodeResults;
            Cancelled = cancelled;
            Error = error;
            UserState = userState;
        }

        public INodeResults NodeResults { get; }

        public bool Cancelled { get; }

        public Exception Error { get; }

        public object UserState { get; }
    }
}
