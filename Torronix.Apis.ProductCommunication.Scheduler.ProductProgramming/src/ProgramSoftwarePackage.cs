/*
 * Sends one node programming request built from software packages to an activity scheduler and
 * relays the responses that belong to it to subscribers. The constructor builds the request with
 * its correlation id and identifier. ExecuteAsync subscribes to the scheduler before executing the
 * request, so no response is missed. Responses are filtered by correlation id, and programming
 * results and completion also by identifier; errors and completion end the relayed stream and drop
 * the scheduler subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ProgrammingPackages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    using System.Reactive.Linq;

    /// <summary>
    /// The ProgramSoftwarePackage is an activity that takes a software package as input and download it to the nodes (ECUs).
    /// </summary>
    public class ProgramSoftwarePackage : IProgramSoftwarePackage
    {
        private readonly ILog log;

        private readonly IActivityScheduler activityScheduler;

        private readonly NodeProgrammingRequest request;

        /// <summary>
        /// A Subject does not replay, so observers must call Subscribe before ExecuteAsync to see
        /// every response.
        /// </summary>
        private readonly Subject<IResponse> subject;

        /// <summary>
        /// Assigned only after Subscribe returns; the null-conditional Dispose calls in the
        /// handlers cover a terminal response arriving before that.
        /// </summary>
        private IDisposable schedulerSubscription;

        public ProgramSoftwarePackage(
            IActivityScheduler activityScheduler,
            string partnerId,
            Dictionary<string, Stream> contentReferencesStreams,
            List<NodeProgrammingPackage> softwarePackages,
            Product product,
            ILog log,
            bool forceLowSpeedProgramming = false,
            Guid? id = null)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.activityScheduler = activityScheduler ?? throw new ArgumentNullException(nameof(activityScheduler));

            // product must not be null because its Nodes are read here; when no id is given a new
            // Guid is used.
            this.request = new NodeProgrammingRequest(partnerId, new ProgressStatus(), id ?? Guid.NewGuid(), contentReferencesStreams, softwarePackages, product.Nodes, log, forceLowSpeedProgramming: forceLowSpeedProgramming);

            this.subject = new Subject<IResponse>();
        }

        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            return this.subject.Subscribe(observer);
        }

        public void ExecuteAsync()
        {
            this.log.Trace($"Entering");

            this.log.Trace($"[{LoggingRules.Scheduling}] ProgramSoftwarePackage");

            this.schedulerSubscription = this.activityScheduler.Subscribe(
                x =>
                {
                    // Responses for other requests on the shared scheduler are ignored.
                    if (!x.CorrelationId.Equals(this.request.CorrelationId))
                    {
                        return;
                    }

                    if (x is ErrorResponse errorResponse)
                    {
                        this.log.Error($"Received error response from program software package: {errorResponse.Error}");
                        this.subject.OnError(errorResponse.Error);
                        this.schedulerSubscription?.Dispose();
                        return;
                    }

                    if (x is ProgressResponse progressResponse)
                    {
                        this.subject.OnNext(progressResponse);
                        return;
                    }

                    // Warnings are forwarded without ending the stream, though they are logged at
                    // error level.
                    if (x is WarningResponse warningResponse)
                    {
                        this.log.Error($"Received warning response from ProgramSoftwarePackage request: {warningResponse.Error}");
                        this.subject.OnNext(x);
                        return;
                    }

                    // Error, progress and warning responses pass on correlation id alone; the
                    // remaining types must also match the request identifier.
                    if (!x.Identifier.Equals(this.request.Identifier))
                    {
                        return;
                    }

                    if (x is EswProgrammerResponseBase responseBase)
                    {
                        this.log.Trace($"Node: [{responseBase.NodeId}] programming completed");
                        this.subject.OnNext(x);
                    }

                    // Not exclusive with the previous check, so a response of both types would be
                    // forwarded and then complete the stream.
                    if (x is CompletedResponse)
                    {
                        this.log.Trace($"ProgramSoftwarePackage request completed.");
                        this.log.Trace($"[{LoggingRules.Scheduled}] ProgramSoftwarePackage");
                        this.subject.OnCompleted();
                        this.schedulerSubscription?.Dispose();
                    }
                },
                x =>
                {
                    this.log.Error("Received error response in ProgramSoftwarePackage request " + x.ToString());
                    this.subject.OnError(x);
                    this.schedulerSubscription?.Dispose();
                });

            // The request is executed only when the scheduler also implements IExecutable;
            // otherwise this method sends nothing and the subscription stays open.
            if (this.activityScheduler is IExecutable<IRequest, IResponse> scheduler)
            {
                scheduler.ExecuteAsync(this.request);
            }

            this.log.Trace($"Leaving");
        }
    }
}
