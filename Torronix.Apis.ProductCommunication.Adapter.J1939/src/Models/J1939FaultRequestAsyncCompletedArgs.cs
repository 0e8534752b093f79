/*
 * Carries the outcome of a finished J1939 fault request: the typed fault results, a cancellation
 * flag, an optional error and optional caller state. All are set once in the constructor and
 * exposed read-only.
 */
using System;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939FaultRequestAsyncCompletedArgs : IJ1939FaultRequestAsyncCompletedArgs
    {
        public J1939FaultRequestAsyncCompletedArgs(IJ1939FaultResults faultResults, bool cancelled, Exception error = null, object userState = null)
        {
            FaultResults = faultResults;
            Cancelled = cancelled;
            Error = error;
            UserState = userState;
        }

        /// <summary>
        /// The explicit implementation returns the same results object, typed as the base
        /// IFaultResults.
        /// </summary>
        IFaultResults IFaultRequestAsyncCompletedArgs.FaultResults => FaultResults;

        public IJ1939FaultResults FaultResults { get; }

        public bool Cancelled { get; }

        public Exception Error { get; }

        public object UserState { get; }
    }
}
