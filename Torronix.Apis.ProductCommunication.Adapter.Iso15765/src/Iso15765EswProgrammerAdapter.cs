/*
 * Runs an ESW software download over ISO 15765 for one Tea2Plus node and reports it to callers as
 * a stream of IResponse values. The constructor checks the node and the specification XML.
 * ExecuteAsync first hooks the download's ProgressChanged and AsyncOperationCompleted events
 * through Rx subscriptions, then adds the XML package, starts the download and emits a started
 * response. Progress events update the shared ProgressStatus. The completion event ends the stream
 * with a completed response, a cancel response or an error. The two subscription fields are
 * replaced on every ExecuteAsync call and released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    /// <summary>
    /// API for ISO15765's new ESW software download integration
    /// </summary>
    internal class Iso15765EswProgrammerAdapter : AdapterBase<IEswProgrammerAdapter>, IEswProgrammerAdapter
    {
        private readonly ILog log;
        /// <summary>
        /// Used only in log lines and in the responses. The cast on assignment uses "as", so this
        /// is null when the node's id is not a NodeNameId.
        /// </summary>
        private readonly NodeNameId nodeNameId;
        private readonly IIso15765SoftwareDownload softwareDownload;
        /// <summary>
        /// Held unchanged and passed to AddPackage on every ExecuteAsync call.
        /// </summary>
        private readonly string programmingSpecificationXml;

        /// <summary>
        /// Variable for observables.
        /// </summary>
        private IDisposable softwareDownloadProgressObservable;

        /// <summary>
        /// Variable for observables.
        /// </summary>
        private IDisposable softwareDownloadAsyncObservable;

        /// <summary>
        /// Gets the product communication protocol we use for doing this task.
        /// </summary>
        public Protocols Protocol
        {
            get
            {
                return Protocols.ISO15765;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765EswProgrammerAdapter"/> class. Constructor
        /// </summary>
        /// <param name="subject">Receiving adapters as a subject</param>
        /// <param name="node">Node that will be programmed</param>
        /// <param name="softwareDownload">Instance of the require software download adapter</param>
        /// <param name="programmingSpecificationXml">XML needed</param>
        /// <param name="identifier">Unique identifier</param>
        /// <param name="correlationId">Correlation id this represents</param>
        /// <param name="progress">Progress to store result in</param>
        /// <param name="log">Possibility to log the communication of programming.</param>
        public Iso15765EswProgrammerAdapter(
            ISubject<IResponse> subject, 
            ILog log, 
            Node node, 
            IIso15765SoftwareDownload softwareDownload,
            string programmingSpecificationXml, 
            Guid identifier, 
            Guid correlationId, 
            ProgressStatus progress) : 
            base(subject, progress, null)
        {
            if (node == null) throw new ArgumentNullException("node");
            // Only Tea2Plus nodes are accepted; any other node fails here, before any field is
            // set.
            if (!node.IsTea2PlusNode) throw new ArgumentException("Node is not Tea2Plus", "node");
            if (string.IsNullOrWhiteSpace(programmingSpecificationXml)) throw new ArgumentException("Empty value not allowed.", "programmingSpecificationXml");

            // The log is checked before the software download adapter. When both are null, the
            // exception names "log".
            this.log = log ?? throw new ArgumentNullException("log");
            this.nodeNameId = node.NodeId as NodeNameId;
            this.programmingSpecificationXml = programmingSpecificationXml;

            this.Identifier = identifier;
            this.CorrelationId = correlationId;

            // Let ApciPlusLib know that the software download adapter is allowed to run
            ApciPlus.Tools.ApiAuthorization.SoftwareDownloadAuthorizationKey = 23894752384UL;

            this.softwareDownload = softwareDownload ?? throw new ArgumentNullException("softwareDownload");
        }

        /// <summary>
        /// Execute api request
        /// </summary>
        /// <param name="cancelToken">Cancel token</param>
        /// <param name="subscribeOnScheduler">Scheduler to use when subscribing on the adapter</param>
        /// <returns>Response message; asynchronous result</returns>
        public IObservable<IResponse> ExecuteAsync(
           CancellationToken cancelToken = default,
           IScheduler subscribeOnScheduler = null)
        {
            log.Trace("Entering");

            // The subscriptions are made before the download starts, so progress and completion
            // events raised early in the download reach the handlers.
            SetupSubscriptions();

            try
            {
                log.Trace($"[{LoggingRules.ApiDetails}] {nameof(Iso15765EswProgrammerAdapter)} for node {nodeNameId} ");

                // The package must be added before the download starts. Any exception from either
                // call is passed to OnError after GetExceptionFromApciError converts it.
                softwareDownload.AddPackage(programmingSpecificationXml);
                softwareDownload.ExecuteAsync();
            }
            catch (Exception exc)
            {
                OnError(exc.GetExceptionFromApciError());
            }

            // Tell the new adapter that programming has started
            OnNext(new EswProgrammingStartedResponse(nodeNameId));

            log.Trace("Leaving");
            // Callers get the adapter's own stream, filtered by OfType to IResponse values.
            return this.AsObservable().OfType<IResponse>();
        }

        /// <summary>
        /// Prepares subscriptions to software download
        /// </summary>
        private void SetupSubscriptions()
        {
            // This is to prevent double subscription. This is called upon by user more than once all depending on demand for progress task.
            DisposeObservables();

            // Listens to progress changed event for the software download adapter.
            this.softwareDownloadProgressObservable = Observable
                .FromEventPattern<SoftwareDownloadProgressChangedArgs>(
                    handler => this.softwareDownload.ProgressChanged += handler,
                    handler => this.softwareDownload.ProgressChanged -= handler)
                .Subscribe(
                (args) =>
                {
                    // Update with new progress percentage value
                    if (this.ProgressStatus.UpdateProgress(args.EventArgs.ProgressPercentage))
                    {
                        // The percentage is logged only when UpdateProgress returns true.
                        this.log.Trace($"[{LoggingRules.ApiProgress}] Percentage: {args.EventArgs.ProgressPercentage}");
                    }
                },
                    exception =>
                    {
                        // An error on the progress stream ends the whole adapter stream through
                        // OnError, not just progress reporting.
                        this.CompleteWithException(exception, $"Failed during software download: {exception}");
                    });

            // Listens to Software Download event that Software Download have finished.
            this.softwareDownloadAsyncObservable = Observable
                .FromEventPattern<SoftwareDownloadAsyncCompletedArgs>(
                    handler => this.softwareDownload.AsyncOperationCompleted += handler,
                    handler => this.softwareDownload.AsyncOperationCompleted -= handler)
                .Subscribe(
                    eventPattern =>
                    {
                        // Cancellation is checked first, then the exception, then the results. For
                        // example, a cancelled run that also carries an exception ends with a
                        // cancel response, not an error.
                        var eventArgs = eventPattern.EventArgs;
                        this.log.Trace($"Apci software download Completed: {eventArgs}");
                        if (eventArgs.IsCancelled)
                        {
                            this.CompleteWithCancel();
                            return;
                        }

                        if (eventArgs.Exception != null)
                        {
                            this.CompleteWithException(eventArgs.Exception, $"Failed to software download: {eventArgs.Exception}");
                            return;
                        }

                        // The results are examined only when the run was neither cancelled nor
                        // failed. On failure, the aggregated EswProgrammerException becomes the
                        // stream's error.
                        if (this.IsProgrammingResultValid(eventArgs.Results, out var error))
                        {
                            this.log.Trace("Software Download successfully.");
                            this.CompleteWithSuccess();
                        }
                        else
                        {
                            this.CompleteWithException(error, $"Programming result not valid {error}");
                        }
                    },
                    exception =>
                    {
                        this.CompleteWithException(exception, $"Failed to software download: {exception}");
                    });
        }

        /// <summary>
        /// Collects every per-node, pre-programming and post-programming failure into one list and
        /// returns true only when that list is empty. For example, one node with an exception, one
        /// aborted node and one post-programming exception give 3 errors, and the exception message
        /// reads "3 errors during Programming."
        /// </summary>
        private bool IsProgrammingResultValid(IProgrammingResults results, out EswProgrammerException exception)
        {
            exception = null;

            var errors = new List<Exception>(0);

            foreach (var nodeResult in results)
            {
                // For a node that has an exception and is also aborted, only the exception is
                // counted, because the abort check is in the else branch.
                if (nodeResult.Exception != null)
                {
                    this.log.Error($"Error in NodeId: {((INodable)nodeResult).NodeId}, Error: {nodeResult.Exception.Message}");
                    errors.Add(nodeResult.Exception);
                }
                else if (nodeResult.IsAborted)
                {
                    this.log.Warn($"NodeId: {((INodable)nodeResult).NodeId}, Aborted");
                    // The aborted node's id becomes the message of the new exception.
                    errors.Add(new EswProgrammerAbortedException($"{((INodable)nodeResult).NodeId}"));
                }
            }

            var preResult = results.PreProgrammingResult;
            // A null PreProgrammingResult or a null Exceptions list counts as no error, because
            // the comparison with true fails on null.
            if (preResult?.Exceptions?.Any() == true)
            {
                this.log.Warn($"Found error in {nameof(IProgrammingResults.PreProgrammingResult)}");
                foreach (var preResultException in preResult.Exceptions)
                {
                    this.log.Error($"Failed in Pre Programming. {preResultException}");
                    errors.Add(preResultException);
                }
            }

            // Attach post programming errors
            var postResult = results.PostProgrammingResult;
            // This uses the same null handling as the pre-programming check: a missing result or
            // list adds nothing.
            if (postResult?.Exceptions?.Any() == true)
            {
                this.log.Warn($"Found error in {nameof(IProgrammingResults.PostProgrammingResult)}");
                foreach (var nodeErrorResult in postResult.Exceptions)
                {
                    this.log.Error($"Failed in Post Programming. {nodeErrorResult}");
                    errors.Add(nodeErrorResult);
                }
            }

            if (errors.Any())
            {
                // All collected errors go in one AggregateException, which is the inner exception.
                // The message gives only their count.
                exception = new EswProgrammerException($"{errors.Count} errors during Programming.", new AggregateException(errors));
            }

            // Returns false exactly when the out exception was set above.
            return exception == null;
        }

        /// <summary>
        /// Complete with success.
        /// </summary>
        private void CompleteWithSuccess()
        {
            this.log.Trace($"[{LoggingRules.ApiFinished}] {nameof(Iso15765EswProgrammerAdapter)} completed with success for node {nodeNameId} ");

            // The success response passes false as the second argument. CompleteWithCancel passes
            // true, and this is the only difference between the two responses.
            var result = new Iso15765EswProgrammerCompletedResponse(nodeNameId, false);

            this.OnNext(result);
            // OnNext comes before OnCompleted, so subscribers receive the final response before
            // the stream ends.
            this.OnCompleted();
        }

        /// <summary>
        /// Complete with cancel.
        /// </summary>
        private void CompleteWithCancel()
        {
            this.log.Trace($"[{LoggingRules.ApiFinished}] {nameof(Iso15765EswProgrammerAdapter)} completed with cancel for node {nodeNameId} ");

            var result = new Iso15765EswProgrammerCompletedResponse(nodeNameId, true);

            this.OnNext(result);
            // As with success, the cancel response is sent before the stream completes.
            this.OnCompleted();
        }

        /// <summary>
        /// Complete with exception.
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <param name="logMessage">Log message</param>
        private void CompleteWithException(Exception exception, string logMessage)
        {
            this.log.Trace($"[{LoggingRules.ApiFinished}] {nameof(Iso15765EswProgrammerAdapter)} completed with exception for node {nodeNameId} ");
            this.log.Error(logMessage);
            // The stream ends with the exception itself. The log message is written only to the
            // log.
            this.OnError(exception);
        }

        /// <summary>
        /// Dispose the observables.
        /// </summary>
        private void DisposeObservables()
        {
            // The null-conditional calls allow this to run before any subscription exists.
            // Resetting the fields to null makes a repeated call do nothing.
            this.softwareDownloadProgressObservable?.Dispose();
            this.softwareDownloadProgressObservable = null;
            this.softwareDownloadAsyncObservable?.Dispose();
            this.softwareDownloadAsyncObservable = null;
        }

        /// <summary>
        /// The base class is disposed first, and then the event subscriptions are released, which
        /// unhooks the handlers from the software download adapter.
        /// </summary>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            base.Dispose(isCallerDisposeMethod);

            DisposeObservables();
        }
    }
}
