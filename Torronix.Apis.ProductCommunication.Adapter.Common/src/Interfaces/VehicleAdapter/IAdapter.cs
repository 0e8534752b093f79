/*
 * A vehicle adapter: one step of vehicle work that starts on ExecuteAsync and reports its
 * responses, errors and completion to its subscribers.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IAdapter : IObservable<IResponse>
    {
        /// <summary>
        /// Starts the adapter's work.
        /// </summary>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <param name="subscribeOnScheduler">The scheduler to subscribe on.</param>
        /// <returns>The stream of responses of this adapter.</returns>
        IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken),
            IScheduler subscribeOnScheduler = null);
    }
}
