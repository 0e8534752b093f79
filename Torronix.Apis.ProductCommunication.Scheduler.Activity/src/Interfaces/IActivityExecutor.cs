using System;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Turns requests into activity agents and queues them for execution.
    /// </summary>
    internal interface IActivityExecutor : IDisposable
    {
        /// <summary>
        /// Queues the request for execution; its responses are published on the observer.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="observer">The subject the responses are published on.</param>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <param name="scheduler">The scheduler to run on; the default scheduler when null.</param>
        /// <returns>The responses.</returns>
        IObservable<IResponse> EnqueueForExecution(
            IRequest request,
            ISubject<IResponse> observer,
            CancellationToken cancelToken = default,
            IScheduler scheduler = null);

        /// <summary>
        /// Opens the connections again without detecting the architecture anew.
        /// </summary>
        Task ReconnectWithoutArchitectureRequest();
    }
}
