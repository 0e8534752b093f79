/*
 * Turns a request into an activity agent, hands it to the controller and translates the agent's
 * outcome into responses on the caller's subject. EnqueueForExecution fills metadata from the
 * request, builds a context tree through the factory, and builds an agent over that tree. It then
 * subscribes to the agent through the request's subscription proxy before it enqueues and
 * activates. Agent errors and completion become ErrorResponse and CompletedResponse items pushed
 * with OnNext, so the caller's stream normally stays open; only a branch connection failure ends
 * it with OnError.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    using Exceptions;
    using Torronix.Apis.Logging;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
    using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
    using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

    internal sealed class ActivityExecutor : IActivityExecutor
    {
        private readonly ILog log;
        private readonly ITreeBuilderFactory treeBuilderFactory;
        private readonly IActivityAgentController activityAgentController;
        private readonly IActivityAgentBuilder activityAgentBuilder;

        public ActivityExecutor(
            ILog log,
            ITreeBuilderFactory treeBuilderFactory,
            IActivityAgentController activityAgentController,
            IActivityAgentBuilder activityAgentBuilder)
        {
            treeBuilderFactory.ArgumentNullExceptionOnNull(nameof(treeBuilderFactory));
            activityAgentController.ArgumentNullExceptionOnNull(nameof(activityAgentController));
            activityAgentBuilder.ArgumentNullExceptionOnNull(nameof(activityAgentBuilder));

            this.log = log;
            this.treeBuilderFactory = treeBuilderFactory;
            this.activityAgentController = activityAgentController;
            this.activityAgentBuilder = activityAgentBuilder;
        }

        public IObservable<IResponse> EnqueueForExecution(
          IRequest request,
          ISubject<IResponse> observer,
          CancellationToken cancelToken = default,
          IScheduler scheduler = null)
        {
            request.ArgumentNullExceptionOnNull(nameof(request));

            var activityAgentMetadata = new ActivityAgentMetadata();

            activityAgentMetadata.GetActivityAgentMetadata(cancelToken, scheduler, request.Identifier);

            var treeNodeBase = treeBuilderFactory.CreateTreeNodeBase(activityAgentMetadata, request);

            var agent = activityAgentBuilder
                .WithExecutionContext(treeNodeBase)
                .Build();

            // The subscription is made before the agent reaches the controller, which may start it
            // at once.
            request
                .GetSubscriptionProxy(agent)
                .Subscribe(
                    result =>
                    {
                        observer.OnNext(result);
                    },
                    error =>
                    {
                        // If parallel execution and any exception is AdapterConnectionException; Connection is not okay.
                        if (
                            error is ParallelExecutionException pex
                            &&
                            pex.Exceptions.Any(exception => exception is AdapterConnectionException)
                            )
                        {
                            // Stops the controller from starting further queued agents before the
                            // caller's stream is ended with the error.
                            this.activityAgentController.Cancel();
                            observer.OnError(error);
                        }
                        else
                        {
                            // Any other failure, including a ParallelExecutionException without
                            // connection errors, is sent as an item tagged with the request's
                            // identifiers, leaving the caller's subject open.
                            observer.OnNext(
                                new ErrorResponse(error)
                                {
                                    Identifier = request.Identifier,
                                    CorrelationId = request.CorrelationId
                                });
                        }
                    },
                    () =>
                    {
                        // Completion is also sent as an item rather than OnCompleted, so the
                        // subject stays open for further items.
                        observer.OnNext(new CompletedResponse
                        {
                            Identifier = request.Identifier,
                            CorrelationId = request.CorrelationId
                        });
                    },
                    cancelToken);

            log.Debug($"Enqueue request for execution. Id: {request.Identifier} CorrelationId: {request.CorrelationId}");

            this.activityAgentController.EnqueueForExecution(agent);
            // Activate is needed because the controller deactivates itself whenever its queue
            // empties; it returns at once if already active.
            this.activityAgentController.Activate();

            return observer.AsObservable();
        }

        public async Task ReconnectWithoutArchitectureRequest()
        {
            await this.treeBuilderFactory.ReconnectWithoutArchitectureRequest();
        }

        public void Dispose()
        {
            // Stops further agents from starting before the factory's connection is closed; agents
            // already running are not stopped here.
            this.activityAgentController.Cancel();
            this.treeBuilderFactory.CloseConnection();
        }
    }
}
