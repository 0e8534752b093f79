using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// Reports changed parameters to the product services.
    /// </summary>
    public interface IParameterReporter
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
