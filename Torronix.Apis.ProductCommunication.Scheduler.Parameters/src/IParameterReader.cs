using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// Reads parameter values from the vehicle.
    /// </summary>
    public interface IParameterReader
    {
        /// <summary>
        /// Gets the response observable.
        /// </summary>
        IObservable<IResponse> Observable { get; }

        /// <summary>
        /// Sends the request to the scheduler; the outcome arrives through the observable.
        /// </summary>
        void ExecuteAsync();
    }
}
