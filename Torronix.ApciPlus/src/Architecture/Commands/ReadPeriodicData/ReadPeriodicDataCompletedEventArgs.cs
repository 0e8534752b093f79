/*
 * Completion event data for a periodic data read. It stores the concrete result object and hands
 * it out as its interface, alongside the error, cancellation flag and user state from
 * AsyncCompletedEventArgs.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ReadPeriodicData
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;
    using Torronix.ApciPlus.Tea2Plus.Results;

    public class ReadPeriodicDataCompletedEventArgs : AsyncCompletedEventArgs, IReadPeriodicDataCompletedEventArgs
    {
        private readonly ReadPeriodicDataResult result;

        internal ReadPeriodicDataCompletedEventArgs(ReadPeriodicDataResult result, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
            this.result = result;
        }

        public IReadPeriodicDataResult Result
        {
            get
            {
                // Returned without RaiseExceptionIfNecessary, so a handler gets the stored value
                // directly even after an error or cancellation.
                return result;
            }
        }

        bool IReadPeriodicDataCompletedEventArgs.Cancelled
        {
            get { return Cancelled; }
        }

        Exception IReadPeriodicDataCompletedEventArgs.Error
        {
            get { return Error; }
        }

        object IReadPeriodicDataCompletedEventArgs.UserState
        {
            get { return UserState; }
        }
    }
}
