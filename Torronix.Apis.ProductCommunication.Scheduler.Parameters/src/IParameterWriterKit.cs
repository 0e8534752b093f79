using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// Installs an accessory kit: orders its parameters and writes them together with the tunable parameters.
    /// </summary>
    public interface IParameterWriterKit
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
