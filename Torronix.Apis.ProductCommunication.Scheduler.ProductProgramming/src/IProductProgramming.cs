using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    /// <summary>
    /// A product programming operation that is run, and on an error retried or cancelled, by its client.
    /// </summary>
    public interface IProductProgramming
    {
        /// <summary>
        /// Exposes progress, errors waiting for a client action and key cycling requests; completes when the operation is done.
        /// </summary>
        IObservable<IResponse> Observable { get; }

        /// <summary>
        /// Starts the operation.
        /// </summary>
        void ExecuteAsync();

        /// <summary>
        /// Resumes the operation after an error or a key cycle.
        /// </summary>
        void Retry();

        /// <summary>
        /// Cancels the operation after an error.
        /// </summary>
        void Cancel();
    }
}
