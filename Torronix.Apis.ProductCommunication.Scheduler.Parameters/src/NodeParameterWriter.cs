using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// NodeParameterWriter
    /// </summary>
    /// <seealso cref="ParameterWriterBase" />
    /// <seealso cref="INodeParameterWriter" />
    public class NodeParameterWriter : ParameterWriterBase, INodeParameterWriter
    {
        /// <summary>
        /// Every observer subscribed here shares this one subject, so a terminal error reaches all
        /// of them and the subject accepts no further notifications afterwards.
        /// </summary>
        private readonly Subject<IResponse> subject = new Subject<IResponse>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeParameterWriter" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="partnerId">The partner identifier.</param>
        /// <param name="log">The log.</param>
        /// <param name="node">The node.</param>
        /// <exception cref="System.ArgumentNullException">
        /// node
        /// or
        /// log
        /// or
        /// scheduler
        /// </exception>
        public NodeParameterWriter(IActivityScheduler scheduler, List<Parameter> parameters, string partnerId, ILog log, Node node) : base(scheduler, parameters, partnerId, log)
        {
            // Only the node is checked here; the base constructor is expected to reject a null log
            // or scheduler, and parameters may still be null when it reaches the dictionary.
            var nodes = node ?? throw new ArgumentNullException(nameof(node));
            // ReSharper disable once JoinDeclarationAndInitializer
            Dictionary<Node, List<Parameter>> n;

            // The request always carries exactly one entry, mapping the given node to the full
            // parameter list.
            n = new Dictionary<Node, List<Parameter>> { { nodes, parameters } };
            // A new Guid is drawn for every instance, so two writers built from the same arguments
            // still send distinct requests.
            request = new NodeParameterWriterRequest(n, partnerId, Guid.NewGuid(), new ProgressStatus(), log);
        }

        /// <summary>
        /// Subscribes an observer in order to send notifications to it.
        /// </summary>
        /// <param name="observer">The observer which receives <c>IResponse</c>s.</param>
        /// <returns>An <c>IDisposable</c> to unsubscribe the observer.</returns>
        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            // Observers that subscribe after ExecuteAsync has started miss any responses already
            // pushed, because a plain subject does not replay.
            return subject.Subscribe(observer);
        }

        /// <summary>
        /// Executes the asynchronous.
        /// </summary>
        public  void ExecuteAsync()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.ServicesProperties}] NodeParameterWriter");
            // The scheduler subscription is added before the request is sent, so a response that
            // arrives at once is not lost; calling this method twice adds a second subscription
            // and forwards each response twice. It is disposed once the subject completes or errors.
            var schedulerSubscription = scheduler.Subscribe(x => OnNextHandler(x, subject), x =>
            {
                log.Error($"Error in {nameof(NodeParameterWriter)}: {x}");
                subject.OnError(x);
            });
            _ = subject.Subscribe(_ => { }, _ => schedulerSubscription.Dispose(), () => schedulerSubscription.Dispose());

            (scheduler as IExecutable<IRequest, IResponse>)?.ExecuteAsync(request);
            log.Trace("Leaving");
        }
    }
}
