using System;
using System.Reactive.Concurrency;
using System.Threading;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces
{
    /// <summary>
    /// Represents an activity that runs a communication, publishes its responses to subscribers and can describe
    /// itself as JSON.
    /// </summary>
    public interface IActivity : IObservable<IResponse>, IIdentifiable, IPrioritizable, IDisposable
    {
        /// <summary>
        /// Starts the communication.
        /// </summary>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <param name="subscribeOnScheduler">The scheduler to subscribe on.</param>
        /// <returns>The responses of the activity.</returns>
        IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnScheduler = default(IScheduler));

        /// <summary>
        /// Gets the activity as JSON.
        /// </summary>
        /// <param name="includeTypeNames">True to include the type names.</param>
        /// <returns>The JSON text.</returns>
        string GetJSON(bool includeTypeNames = false);
    }
}
