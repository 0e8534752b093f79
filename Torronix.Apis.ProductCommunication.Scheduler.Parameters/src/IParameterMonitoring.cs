using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// Monitors parameter values until stopped.
    /// </summary>
    public interface IParameterMonitoring
    {
        /// <summary>
        /// Gets the response observable.
        /// </summary>
        IObservable<IResponse> Observable { get; }

        /// <summary>
        /// Starts monitoring.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops monitoring.
        /// </summary>
        void Stop();
    }
}
