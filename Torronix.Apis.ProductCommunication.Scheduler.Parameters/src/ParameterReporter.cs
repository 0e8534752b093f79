/*
 * Reports a fixed, non-empty list of parameters to the product service in a single call and
 * signals only the outcome through Observable. On success the observable completes; on failure it
 * errors with the exception. ExecuteAsync blocks on the asynchronous report, so the terminal event
 * is raised before ExecuteAsync returns. Any failure inside the report, including a false result
 * from the service, surfaces as a ParamaterReportException.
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
using Torronix.Apis.ProductCommunication.Scheduler.Parameters.Exceptions;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <inheritdoc />
    public class ParameterReporter : IParameterReporter
    {
        /// <summary>
        /// The list sent in one call to the service; the constructor guarantees it is non-null and
        /// non-empty.
        /// </summary>
        private readonly IReadOnlyList<Parameter> parameters;
        /// <summary>
        /// Backs Observable; this class calls only OnCompleted or OnError on it and never OnNext,
        /// so observers learn success or failure and nothing else.
        /// </summary>
        private readonly ISubject<Infrastructure.Messages.Interfaces.IResponse> subject = new Subject<Infrastructure.Messages.Interfaces.IResponse>();
        private readonly ILog log;
        private readonly IProductServices productServices;
        private readonly Product product;

        /// <inheritdoc />
        public IObservable<Infrastructure.Messages.Interfaces.IResponse> Observable => subject.AsObservable();

        /// <summary>
        /// Generates a fresh Guid for the id and delegates to the main constructor.
        /// </summary>
        public ParameterReporter(
            IActivityScheduler scheduler,
            string partnerId,
            List<Parameter> parameters,
            ILog log,
            IProductServices productServices,
            Product product)
            : this(scheduler, partnerId, parameters, Guid.NewGuid(), log, productServices, product)
        {
        }

        /// <summary>
        /// Validates scheduler, parameters, log, productServices and product, but stores only
        /// parameters, log, productServices and product.
        /// </summary>
        public ParameterReporter(
            IActivityScheduler scheduler,
            string partnerId,
            IReadOnlyList<Parameter> parameters,
            Guid id,
            ILog log,
            IProductServices productServices,
            Product product)
        {
            if (scheduler == null) throw new ArgumentNullException(nameof(scheduler));

            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            // Rejecting an empty list here means ExecuteAsync always has at least one parameter to
            // send.
            if (!parameters.Any()) throw new ArgumentException("'parameters' can NOT be empty.", nameof(parameters));

            if (log == null) throw new ArgumentNullException(nameof(log));

            if (productServices == null) throw new ArgumentNullException(nameof(productServices));

            if (product == null) throw new ArgumentNullException(nameof(product));

            this.parameters = parameters;
            this.log = log;
            this.productServices = productServices;
            this.product = product;
        }

        /// <inheritdoc />
        public void ExecuteAsync()
        {
            try
            {
                log.Trace("Entering");
                log.Trace($"[{LoggingRules.Started}] {nameof(ParameterReporter)}");

                // GetAwaiter().GetResult() rethrows the original exception rather than an
                // AggregateException, so the catch below receives the ParamaterReportException
                // itself.
                ReportParameters(parameters).GetAwaiter().GetResult();

                log.Trace($"[{LoggingRules.Completed}] {nameof(ParameterReporter)}");

                // Reached only after the service confirmed that all changes were committed.
                subject.OnCompleted();
            }
            catch (Exception exception)
            {
                log.Trace($"[{LoggingRules.Failed}] {nameof(ParameterReporter)}");
                log.Error($"Unable to report parameter changes to NAMS. {exception}");

                // ExecuteAsync does not rethrow, so a caller learns of the failure only through
                // Observable.
                subject.OnError(exception);
            }
            finally
            {
                log.Trace("Leaving");
            }
        }

        /// <summary>
        /// Sends the whole list in one ReportParameterChanges call. A false result and any other
        /// exception are both turned into a ParamaterReportException, so ExecuteAsync sees a single
        /// exception type.
        /// </summary>
        private async Task ReportParameters(IReadOnlyList<Parameter> parameters)
        {
            try
            {
                if (parameters == null || !parameters.Any())
                {
                    log.Trace("No parameters to report.");
                    return;
                }

                log.Trace($"Reporting parameters changes to NAMS. Parameters: ({string.Join(", ", parameters.Select(p => p.ParameterCode))}). Product: '{product}'.");

                var namsResult = await productServices.ReportParameterChanges(parameters.ToList(), product);

                log.Trace($"Parameter changes reported to NAMS. Changes committed: '{namsResult}'.");

                // A false result means the service did not commit every change, and it is treated
                // as a failure even though nothing threw.
                if (!namsResult) throw new ParamaterReportException("Not all parameters were reported successfully.");
            }
            catch (ParamaterReportException)
            {
                // Rethrow - Don't wrap exception previous wrapped with our specific exception
                throw;
            }
            catch (Exception exception)
            {
                log.Error($"{"Unable to report parameter changes to NAMS."} {exception}");

                // The original exception is kept as the inner exception, so its details remain
                // available to observers of the error.
                throw new ParamaterReportException("Unable to report parameter changes to NAMS.", exception);
            }
        }
    }
}
