/*
 * Completion event data for parameter monitoring. It keeps the concrete monitoring result, exposes
 * it as its interface, and carries the error, cancellation flag and user state from
 * AsyncCompletedEventArgs.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring
{
    using System;
    using System.ComponentModel;
    using Torronix.ApciPlus.Architecture.Results;

    public class MonitoringAsyncCompletedEventArgs : AsyncCompletedEventArgs, IMonitoringAsyncCompletedEventArgs
    {
        private readonly ParameterMonitoringResult history;

        internal MonitoringAsyncCompletedEventArgs(ParameterMonitoringResult result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            this.history = result;
        }

        public IParameterMonitoringResult Histories
        {
            get
            {
                // Throws InvalidOperationException after cancellation, or
                // TargetInvocationException wrapping Error after failure, so the monitoring
                // history is only returned when the operation succeeded.
                RaiseExceptionIfNecessary();
                return this.history;
            }
        }

        bool IMonitoringAsyncCompletedEventArgs.Cancelled
        {
            get
            {
                return Cancelled;
            }
        }

        Exception IMonitoringAsyncCompletedEventArgs.Error
        {
            get
            {
                return Error;
            }
        }

        object IMonitoringAsyncCompletedEventArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
