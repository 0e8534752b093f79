using System;
using System.Reactive.Concurrency;
using System.Threading;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces
{
    /// <summary>
    /// Represents anything that executes a request and reports its outcome as a stream of responses.
    /// </summary>
    /// <typeparam name="TRequest">Type of the request.</typeparam>
    /// <typeparam name="TResponse">Type of the responses.</typeparam>
    public interface IExecutable<TRequest, TResponse>
    {
        /// <summary>
        /// Starts executing the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <param name="subscribeOnSchedular">The scheduler to subscribe on; the default scheduler when null.</param>
        /// <returns>The responses of the request.</returns>
        IObservable<TResponse> ExecuteAsync(TRequest request, CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnSchedular = null);
    }
}
