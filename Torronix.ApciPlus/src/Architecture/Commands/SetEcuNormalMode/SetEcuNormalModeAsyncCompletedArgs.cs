/*
 * Completion event data for the set-normal-mode command. It holds its results together with the
 * error, cancellation flag and user state from AsyncCompletedEventArgs, forwarded through explicit
 * interface members.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SetEcuNormalMode
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;

    public class SetEcuNormalModeAsyncCompletedArgs : AsyncCompletedEventArgs, ISetEcuNormalModeAsyncCompletedArgs
    {
        internal SetEcuNormalModeAsyncCompletedArgs(ISetEcuNormalModeResults results, Exception e, bool cancelled, object userState)
            : base(e, cancelled, userState)
        {
            SetEcuNormalModeResults = results;
        }

        /// <summary>
        /// Assigned only in the constructor. The getter skips RaiseExceptionIfNecessary, so results
        /// are returned even when Error is set or the operation was cancelled.
        /// </summary>
        public ISetEcuNormalModeResults SetEcuNormalModeResults
        {
            get;
            private set;
        }

        bool ISetEcuNormalModeAsyncCompletedArgs.Cancelled
        {
            get
            {
                return Cancelled;
            }
        }

        Exception ISetEcuNormalModeAsyncCompletedArgs.Error
        {
            get
            {
                return Error;
            }
        }

        object ISetEcuNormalModeAsyncCompletedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
