namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using Common;
    using Common.Exceptions;
    using Common.Interfaces.VehicleAdapter;
    using Extensions;
    using Torronix.ApciPlus.Architecture.Entities;
    using Torronix.Apis.Domain.Parameters;
    using Torronix.Apis.Domain.Products;
    using Torronix.Apis.Logging;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;

    /// <summary>
    /// Defines the <see cref="J1587EswProgrammerAdapter" />
    /// </summary>
    internal class J1587EswProgrammerAdapter : AdapterBase<IEswProgrammerAdapter>, IEswProgrammerAdapter
    {
        /// <summary> The observable used to report progress. </summary>
        private IDisposable softwareDownloadProgressObservable;

        /// <summary> The observable used on download async operations complete. </summary>
        private IDisposable softwareDownloadAsyncObservable;

        /// <summary> The log handler. </summary>
        private readonly ILog log;

        /// <summary> This node's id. </summary>
        private readonly MidId midId;

        /// <summary> The software download request. </summary>
        private readonly IJ1587SoftwareDownload softwareDownload;

        /// <inheritdoc />
        public Protocols Protocol => Protocols.J1587;

        /// <summary>
        /// Initializes a new instance of the <see cref="J1587EswProgrammerAdapter"/> class.
        /// </summary>
        /// <param name="subject">The subject for the subscription.</param>
        /// <param name="log">The log handler.</param>
        /// <param name="node">The target node management.</param>
        /// <param name="softwareDownload">The software download request to use.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <param name="progress">The progress.</param>
        /// <exception cref="ArgumentNullException">Target node cannot be null</exception>
        /// <exception cref="ArgumentException">Not a TEA2 based node, invalid target.</exception>
        public J1587EswProgrammerAdapter(
            ISubject<IResponse> subject,
            ILog log,
            Node node,
            IJ1587SoftwareDownload softwareDownload,
            Guid identifier,
            Guid correlationId,
            ProgressStatus progress)

            : base(subject, progress)
        {
            // Validation runs before base state is used, so a null node fails here rather than
            // deep inside a later NodeId cast.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Only nodes without the Tea2 plus flag are accepted; a Tea2 plus node is rejected
            // with ArgumentException.
            if (node.IsTea2PlusNode)
            {
                throw new ArgumentException("Node is not Tea2", nameof(node));
            }

            this.log = log ?? throw new ArgumentNullException(nameof(log));
            // The "as" cast leaves midId null when NodeId is not a MidId, with no exception; later
            // logs and responses then carry a null mid.
            this.midId = node.NodeId as MidId;
            Identifier = identifier;
            CorrelationId = correlationId;
            this.softwareDownload = softwareDownload ?? throw new ArgumentNullException(nameof(softwareDownload));
        }

        /// <inheritdoc/>
        public IObservable<IResponse> ExecuteAsync(
            CancellationToken cancelToken = default(CancellationToken),
            IScheduler subscribeOnScheduler = null)
        {
            this.log.Trace("Entering");

            // Subscriptions must be wired before the download starts, or progress and completion
            // events raised early by ExecuteAsync would be lost.
            this.SetupSubscriptions();

            try
            {
                this.log.Trace($"[{LoggingRules.PerfStart}] {nameof(J1587EswProgrammerAdapter)} for mid {this.midId}");

                // notify to listeners the start of Programming
                this.OnNext(new EswProgrammingStartedResponse(this.midId));

                // This call only starts the work; the outcome arrives later through the
                // AsyncOperationCompleted event handled in SetupSubscriptions.
                this.softwareDownload.ExecuteAsync();
            }
            catch (Exception ex)
            {
                // Only synchronous start failures land here; failures reported asynchronously go
                // through CompleteWithException instead.
                this.OnError(ex.GetExceptionFromApciError());
            }

            this.log.Trace("Leaving");
            // The same stream is returned even after OnError here, so the caller still receives
            // the error when subscribing.
            return this.AsObservable().OfType<IResponse>();
        }

        /// <summary>
        /// The method where we setup all subscriptions to APCI.
        /// </summary>
        private void SetupSubscriptions()
        {
            // Calling ExecuteAsync again drops the previous event handlers first, so one event
            // never produces duplicate responses.
            this.DisposeObservables();

            this.softwareDownloadProgressObservable = Observable.FromEventPattern<SoftwareDownloadProgressChangedArgs>(
                h => this.softwareDownload.ProgressChanged += h,
                h => this.softwareDownload.ProgressChanged -= h)
                .Subscribe(
                    x =>
                    {
                        // The trace is written only when UpdateProgress returns true, which keeps
                        // repeated percentages out of the log.
                        if (this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                        {
                            this.log.Trace($"[{LoggingRules.PerfProgress}] Percentage: {x.EventArgs.ProgressPercentage}");
                        }
                    },
                    exception => { this.CompleteWithException(exception, $"Failed during software download: {exception}"); });

            this.softwareDownloadAsyncObservable = Observable.FromEventPattern<SoftwareDownloadAsyncCompletedArgs>(
                h => this.softwareDownload.AsyncOperationCompleted += h,
                h => this.softwareDownload.AsyncOperationCompleted -= h)
                .Subscribe(
                    eventPattern =>
                    {
                        var args = eventPattern.EventArgs;
                        this.log.Trace($"Apci software download Completed: {args}");

                        // A cancel emits the cancelled response and returns: exception and result
                        // checks are not run.
                        if (args.IsCancelled)
                        {
                            this.CompleteWithCancel();
                            return;
                        }

                        if (args.Exception != null)
                        {
                            this.CompleteWithException(args.Exception, $"Failed to download software: {args.Exception}");
                            // An exception in the args wins over the results, which are not
                            // inspected.
                            return;
                        }

                        // Success needs every node result, the pre-programming result and the
                        // post-programming result to be free of errors and aborts.
                        if (this.IsProgrammingResultValid(args.Results, out EswProgrammerException exception))
                        {
                            this.log.Trace("Software Download successfully.");
                            this.CompleteWithSuccess();
                        }
                        else
                        {
                            this.CompleteWithException(exception, $"Programming result not valid {exception}");
                        }
                    },
                    exception => { this.CompleteWithException(exception, $"Failed to download software: {exception}"); });
        }

        /// <summary>
        /// The method to check if the error responses contains any errors.
        /// </summary>
        /// <param name="results">The programming results.</param>
        /// <param name="exception">The error result.</param>
        /// <returns>The <see cref="bool"/>, true if programming was error free.</returns>
        private bool IsProgrammingResultValid(IProgrammingResults results, out EswProgrammerException exception)
        {
            exception = null;
            // Errors gather from all sources, so one failure report lists everything at once
            // instead of stopping at the first error.
            var exceptions = new List<Exception>(0);

            foreach (var nodeResult in results)
            {
                // A node with an exception is counted once, even if it is also marked aborted.
                if (nodeResult.Exception != null)
                {
                    this.log.Error(string.Format("Error in NodeId: {0}, Error: {1}", nodeResult.NodeId, nodeResult.Exception.Message));
                    exceptions.Add(nodeResult.Exception);
                }
                else if (nodeResult.IsAborted)
                {
                    this.log.Warn(string.Format("NodeId: {0}, Aborted", nodeResult.NodeId));
                    exceptions.Add(new EswProgrammerAbortedException($"{nodeResult.NodeId}"));
                }
            }

            // Missing pre- or post-programming results count as no errors; a null Exceptions list
            // is skipped the same way.
            if (results.PreProgrammingResult is { } preProgrammingResult)
            {
                if (preProgrammingResult.Exceptions?.Any() == true)
                {
                    this.log.Warn("Found error in PreProgrammingResult");

                    foreach (var preProgrammingException in preProgrammingResult.Exceptions)
                    {
                        this.log.Error($"Failed in Pre Programming. {preProgrammingException}");
                        exceptions.Add(preProgrammingException);
                    }
                }
            }

            if (results.PostProgrammingResult is { } postProgrammingResult)
            {
                if (postProgrammingResult.Exceptions?.Any() == true)
                {
                    this.log.Warn("Found error in PostProgrammingResult");

                    foreach (var postProgrammingException in postProgrammingResult.Exceptions)
                    {
                        this.log.Error($"Failed in Post Programming. {postProgrammingException}");
                        exceptions.Add(postProgrammingException);
                    }
                }
            }

            // For example, 2 node errors and 1 post error give "3 errors during Programming."
            // wrapping an AggregateException of all 3.
            if (exceptions.Any())
            {
                exception = new EswProgrammerException(
                    string.Format("{0} errors during Programming.", exceptions.Count),
                    new AggregateException(exceptions));
            }

            return exception == null;
        }

        /// <summary>
        /// Completes the observables this instance with success.
        /// </summary>
        private void CompleteWithSuccess()
        {
            this.log.Trace($"[{LoggingRules.PerfEnd}] {nameof(J1587EswProgrammerAdapter)} completed with success for mid {this.midId}");

            // Parameters that failed to program are reported inside the success response, so
            // success does not mean every parameter was written.
            var parameterResults = this.GetParameterResults(this.softwareDownload.FailedParameters);

            var completeResponse = new J1587EswProgrammerCompletedResponse(this.midId, parameterResults, false);
          
            this.OnNext(completeResponse);
          
            // OnNext must come before OnCompleted; values pushed after completion are not
            // delivered.
            this.OnCompleted();
        }

        /// <summary>
        /// Completes the observables this instance with cancel.
        /// </summary>
        private void CompleteWithCancel()
        {
            this.log.Trace($"[{LoggingRules.PerfEnd}] {nameof(J1587EswProgrammerAdapter)} completed with cancel for mid {this.midId}");

            // Parameter results are null on cancel.
            var completeResponse = new J1587EswProgrammerCompletedResponse(this.midId, null, true);
            this.OnNext(completeResponse);
            this.OnCompleted();
        }

        /// <summary>
        /// Completes the observables this instance with an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="logMessage">The log message.</param>
        private void CompleteWithException(Exception exception, string logMessage)
        {
            this.log.Trace($"[{LoggingRules.PerfEnd}] {nameof(J1587EswProgrammerAdapter)} completed with exception for mid {this.midId}");
            this.log.Error(logMessage);
            this.OnError(exception);
        }

        /// <summary>
        /// The method to clean-up all APCI subscriptions.
        /// </summary>
        private void DisposeObservables()
        {
            this.softwareDownloadProgressObservable?.Dispose();
            this.softwareDownloadProgressObservable = null;

            this.softwareDownloadAsyncObservable?.Dispose();
            this.softwareDownloadAsyncObservable = null;
        }

        /// <summary>
        /// The dispose method of this instance.
        /// </summary>
        /// <param name="isCallerDisposeMethod">true if caller is dispose method. This indicates that pure
        /// .NET managed members should also be handled.</param>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            base.Dispose(isCallerDisposeMethod);
            // The base is disposed before the event handlers are detached.
            this.DisposeObservables();
        }

        /// <summary>
        /// Method to convert the parameters from APCI to our domain parameters.
        /// </summary>
        /// <returns>The list of <see cref="Parameter"/>.</returns>
        private List<Parameter> GetParameterResults(IList<IParameter> args)
        {
            var parameterParsing = new ParameterParsing();
            // The node list starts empty on each call; conversion gets no node context.
            var nodes = new List<Node>();

            // A null FailedParameters list throws at this call.
            return args.ToList()
                .Select(param => parameterParsing.ConvertFromApci(param, nodes))
                .ToList();
        }
    }
}
