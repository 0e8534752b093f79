/*
 * Completion event data for a traffic request. It pairs the traffic results with the error,
 * cancellation flag and user state from AsyncCompletedEventArgs, and re-exposes those through
 * explicit interface members.
 */
namespace Torronix.ApciPlus.Architecture.Commands.TrafficRequest
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;

    public class TrafficRequestAsyncCompletedArgs : AsyncCompletedEventArgs, ITrafficRequestAsyncCompletedArgs
    {
        internal TrafficRequestAsyncCompletedArgs(ITrafficRequestResults results, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            TrafficRequestResults = results;
        }

        /// <summary>
        /// Set once in the constructor. Reading it performs no RaiseExceptionIfNecessary check, so
        /// the caller decides from Error and Cancelled whether the results are meaningful.
        /// </summary>
        public ITrafficRequestResults TrafficRequestResults
        {
            get;
            private set;
        }

        bool ITrafficRequestAsyncCompletedArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception ITrafficRequestAsyncCompletedArgs.Error
        {
            get { return Error; }
        }

        object ITrafficRequestAsyncCompletedArgs.UserState
        {
            get { return UserState; }
        }
    }
}
