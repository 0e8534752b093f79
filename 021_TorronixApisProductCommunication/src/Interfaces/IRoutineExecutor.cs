using System;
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
        /// Stops the routine and the monitoring.
        /// </summary>
        void Stop();
    }
}
