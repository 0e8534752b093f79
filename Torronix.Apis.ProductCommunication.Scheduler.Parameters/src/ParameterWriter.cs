/*
 * Writes parameters through the activity scheduler and, once the write request completes, reports
 * the written parameters to the product service. The constructor builds a ParameterWriterRequest
 * with a given or new id. ExecuteAsync subscribes to the scheduler and passes each response to the
 * base class's OnNextHandler, which filters by this request and forwards the response to the
 * subject; it then starts the request. When the base class sees the completed response, it calls
 * OnCompletedAction, which reports the collected parameters in two groups, by MID source nodes and
 * then by node-name source nodes, before the subject completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using LoggingRules = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.LoggingRules;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <inheritdoc />
    public class ParameterWriter : ParameterWriterBase, IParameterWriter
    {
        /// <summary>
        /// Receives every response forwarded by OnNextHandler and any scheduler error; its
        /// completion or error also disposes the scheduler subscription.
        /// </summary>
        private readonly ISubject<Infrastructure.Messages.Interfaces.IResponse> subject;
        private readonly IProductServices productServices;
        private readonly Product product;

        /// <summary>
        /// Constructor that takes all input parameters, including an explicit ID for the Parameter Writer Request.
        /// </summary>
        public ParameterWriter(
            IActivityScheduler scheduler,
            string partnerId,
            List<Parameter> parameters,
            Guid id,
            ILog log,
            IProductServices productServices,
            Product product)
            : base(scheduler, parameters, partnerId, log)
        {
            subject = new Subject<Infrastructure.Messages.Interfaces.IResponse>();
            // OnNextHandler compares each response's CorrelationId and Identifier with this
            // request, so the request must be assigned before ExecuteAsync subscribes. The base
            // constructor has already validated scheduler, log and the non-empty parameter list.
            request = new ParameterWriterRequest(parameters, partnerId, id, log);
            this.productServices = productServices ?? throw new ArgumentNullException(nameof(productServices));
            this.product = product ?? throw new ArgumentNullException(nameof(product));
        }

        /// <summary>
        /// Constructor without the ID for the Parameter Writer Request.
        /// </summary>
        public ParameterWriter(
            IActivityScheduler scheduler,
            string partnerId,
            List<Parameter> parameters,
            ILog log,
            IProductServices productServices,
            Product product)
            : this(scheduler, partnerId, parameters, Guid.NewGuid(), log, productServices, product)
        {
        }

        /// <inheritdoc />
        public IObservable<Infrastructure.Messages.Interfaces.IResponse> Observable => subject.AsObservable();

        /// <inheritdoc />
        public void ExecuteAsync()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.Started}] {nameof(ParameterWriter)}");

            // Routes every scheduler response through the base class filter, with this writer's
            // subject as the observer.
            void OnNext(Infrastructure.Messages.Interfaces.IResponse x) => OnNextHandler(x, subject);

            // Handles errors raised by the scheduler stream itself, as opposed to ErrorResponse
            // messages, and ends the subject with them.
            void OnError(Exception x)
            {
                log.Trace($"[{LoggingRules.Failed}] {nameof(ParameterWriter)}");
                log.Error($"Error in {nameof(ParameterWriter)}: {x}");

                subject.OnError(x);
            }

            // Subscribes before starting the request so no response for it is missed; the
            // subscription is disposed once the subject completes or errors.
            var schedulerSubscription = scheduler.Subscribe(OnNext, OnError);
            // The returned subscription is discarded because its only job is to dispose the
            // scheduler subscription once the subject terminates.
            _ = subject.Subscribe(_ => { }, _ => schedulerSubscription.Dispose(), () => schedulerSubscription.Dispose());
            // If the scheduler does not implement IExecutable, the request is never started and no
            // response for it will arrive. The returned task is discarded, so ExecuteAsync returns
            // without waiting for the write.
            _ = (scheduler as Infrastructure.Messages.Interfaces.IExecutable<IRequest, Infrastructure.Messages.Interfaces.IResponse>)?.ExecuteAsync(request);

            log.Trace("Leaving");
        }

        /// <inheritdoc />
        internal override void OnCompletedAction(List<Parameter> parametersToReport)
        {
            // ReportParameter MID nodes and Names
            _ = ReportParameter(parametersToReport.Where(param => param.SourceNodes.OfType<MidId>().Any()).ToList()).GetAwaiter().GetResult();
            // Both reports block until they finish. ReportParameter turns service failures into
            // false, and the results are ignored, so a failed report does not stop the completion
            // that follows in the base class.
            _ = ReportParameter(parametersToReport.Where(param => param.SourceNodes.OfType<NodeNameId>().Any()).ToList()).GetAwaiter().GetResult();

            log.Trace($"[{LoggingRules.Completed}] {nameof(ParameterWriter)}");
        }

        /// <summary>
        /// Returns false without calling the service when the list is empty; for example, if no
        /// parameter has a MidId source node, the first call returns false at once. Otherwise it
        /// returns the service result, and any exception is logged and becomes false.
        /// </summary>
        private async Task<bool> ReportParameter(List<Parameter> parameters)
        {
            if (!parameters.Any())
                return false;

            try
            {
                log.Trace($"Reporting parameters changes to NAMS. Parameters: ({string.Join(", ", parameters.Select(p => p.ParameterCode))}). Product: {product}");

                var result = await productServices.ReportParameterChanges(parameters.ToList(), product);

                log.Trace($"Parameter changes reported to NAMS. Changes committed = {result}");

                return result;
            }
            catch (Exception exception)
            {
                log.Error($"Unable to report parameter changes to NAMS. {exception}");
                return false;
            }
        }
    }
}
