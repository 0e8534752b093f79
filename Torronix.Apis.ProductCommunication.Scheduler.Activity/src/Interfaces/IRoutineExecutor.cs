using System;
using System.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// A routine run with parameter monitoring: its responses come as a stream and through the
    /// handlers.
    /// </summary>
    public interface IRoutineExecutor
    {
        /// <summary>
        /// Gets the responses of the routine and of the monitoring. It completes when the routine
        /// has ended and ends with the error when the routine fails.
        /// </summary>
        IObservable<IResponse> Observable { get; }

        /// <summary>
        /// Gets or sets the handler of each monitoring response, called with the last routine
        /// progress received (null before the first).
        /// </summary>
        Action<ParameterMonitoringResponse, RoutineProgressResponse> ParameterMonitoringHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler of each routine result.
        /// </summary>
        Action<RoutineOutput<uint>> RoutineResultHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler called once when the routine has ended or failed.
        /// </summary>
        Action<RoutineFinishedMessage> RoutineFinishedHandler { get; set; }

        /// <summary>
        /// Runs the routine.
        /// </summary>
        void Start();

        /// <summary>
        /// Runs the routine and reports to <paramref name="statusCallback"/> each status, the last
        /// result, the progress in percent and what the results reported, then its end.
        /// </summary>
        /// <param name="parameterMonitoring">The parameters monitored while the routine runs.</param>
        /// <param name="statusCallback">The callback of each report.</param>
        void Start(IParameterMonitoringOperation parameterMonitoring, Action<RoutineState, RoutineResult, int, RoutineOccurrences> statusCallback);

        /// <summary>
        /// Stops the routine and the monitoring.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets whether the routine has been started and has not ended yet.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Ends the status callback through which <paramref name="subscriber"/> follows this
        /// routine (<see cref="IActivityScheduler.StartRoutine"/> subscribes it for the executor it
        /// returns); the other callbacks go on.
        /// </summary>
        /// <param name="subscriber">The executor the status callback was subscribed for.</param>
        void Unsubscribe(IRoutineExecutor subscriber);

        /// <summary>
        /// Runs the routine. The task ends when the routine has ended and fails with the error
        /// that ended it.
        /// </summary>
        Task ExecuteAsync();

        /// <summary>
        /// Raised with each result of the routine: the routine has run on one of its nodes.
        /// </summary>
        event EventHandler<RoutineStatus> EntryCompleted;

        /// <summary>
        /// Raised once when the routine has ended without error, with its last status.
        /// </summary>
        event EventHandler<RoutineStatus> RoutineEnded;

        /// <summary>
        /// Raised when the product reports a status other than 0 while the routine runs: a
        /// condition of the routine is not met.
        /// </summary>
        event EventHandler<RoutineStatus> PreconditionNotMet;

        /// <summary>
        /// Raised with each value of a monitored parameter.
        /// </summary>
        event EventHandler<MonitoredParameterValue> MetadataAvailable;
    }
}
