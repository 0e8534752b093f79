/*
 * Runs one on-vehicle routine in two asynchronous stages and reports it as an observable stream of
 * responses. ExecuteAsync first hooks the completion and progress events of the test request and
 * the test run, then starts the request. When the request completes, the definition whose code
 * matches testCode gets its input and is started as the run. Progress events become
 * RoutineProgressResponse items, each run result becomes an Iso15765RoutineResponse, and the
 * stream then completes. OnError and OnCompleted both cancel the shared token source, whose
 * registered callback stops the run, and Dispose detaches every event handler and token
 * registration.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    using System;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;

    using Torronix.Apis.ProductCommunication.Adapter.Common;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
    using Torronix.ApciPlus.Architecture.Entities;
    using Torronix.ApciPlus.Architecture.Results;
    using Torronix.Apis.Domain.Products;
    using Torronix.ApciPlus.Architecture.Commands;
    using Torronix.Apis.Domain.Parameters.Values;
    using Torronix.Apis.Logging;
    using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest;
    using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun;

    /// <summary>Implements the <see cref="IRoutineExecutorAdapter"/> interface for ISO15765 based products.</summary>
    internal class Iso15765RoutineExecutorAdapter : AdapterBase<IRoutineExecutorAdapter>, IRoutineExecutorAdapter
    {
        private readonly ILog log;
        private readonly IOnVehicleTestRequest routineRequest;
        private readonly IOnVehicleTestRun routineRun;
        /// <summary>
        /// Guards Dispose so the cleanup runs only once.
        /// </summary>
        private bool alreadyDisposed;

        /// <summary>
        /// Optional; when null, the definition's own input is left unchanged.
        /// </summary>
        private readonly IValue testInput;
        /// <summary>
        /// Compared with Id.Code of each definition returned by the request to pick the one to run.
        /// </summary>
        private readonly string testCode;
        /// <summary>
        /// Cancelled by the caller's token, by OnError and by OnCompleted; cancelling it stops the
        /// run through the callback registered in SetupSubscriptions.
        /// </summary>
        private readonly CancellationTokenSource cancelationSource;
        /// <summary>
        /// Cached token, also checked in ExecuteTestRun so that a run is not started after
        /// cancellation.
        /// </summary>
        private readonly CancellationToken cancelationToken;
        /// <summary>
        /// Same instance as subscriptions, assigned in the constructor.
        /// </summary>
        private readonly IDisposable disposeObservable;
        /// <summary>
        /// Collects the token registrations and event subscriptions made in ExecuteAsync.
        /// </summary>
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        /// <summary>
        /// Copies testInput into the selected definition's input.
        /// </summary>
        private readonly ISetApciParametersService apciParametersService;

        /// <summary>Gets the protocol identifier used for this communication adapter.</summary>
        public Protocols Protocol => Protocols.Iso15765;

        /// <summary>
        /// Only request and testRun are checked for null. cancelationSource must not be null
        /// because its Token is read here, and log is used without checks throughout.
        /// </summary>
        internal Iso15765RoutineExecutorAdapter(
            ILog log,
            IOnVehicleTestRequest request,
            IOnVehicleTestRun testRun,
            IValue testInput,
            string testCode,
            Guid identifier,
            Guid correlationId,
            CancellationTokenSource cancelationSource,
            ISetApciParametersService apciParametersService)
            : base(new Subject<IResponse>())
        {
            this.routineRequest = request ?? throw new ArgumentNullException(nameof(request));
            this.routineRun = testRun ?? throw new ArgumentNullException(nameof(testRun));
            this.log = log;
            this.Identifier = identifier;
            this.CorrelationId = correlationId;

            this.testInput = testInput;
            this.testCode = testCode;
            this.cancelationSource = cancelationSource;
            this.cancelationToken = cancelationSource.Token;
            this.apciParametersService = apciParametersService;
            this.disposeObservable = this.subscriptions;
        }

        /// <summary>Execute the command.</summary>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <param name="subscribeOnScheduler">The scheduler on which to start the command.</param>
        /// <returns>The command result.</returns>
        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default, System.Reactive.Concurrency.IScheduler subscribeOnScheduler = null)
        {
            // Handlers are attached before the request starts, so a completion event raised during
            // or soon after the start call is not missed.
            this.SetupSubscriptions();
            // The caller's token cancels the internal source rather than stopping the run itself,
            // so every stop goes through one callback. If the caller's token is already cancelled,
            // Register runs the callback at once.
            this.subscriptions.Add(cancelToken.Register(() => this.cancelationSource.Cancel()));

            try
            {
                log.Trace($"[{LoggingRules.TraceWarning}] {nameof(Iso15765RoutineExecutorAdapter)}");
                // No result is taken from this call; the outcome arrives through the
                // AsyncOpCompleted event handled in SubscribeToTestRequest.
                this.routineRequest.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                log.Trace($"[{LoggingRules.TraceError}] {nameof(Iso15765RoutineExecutorAdapter)}");
                // A failure while starting is converted and ends the stream, which also cancels
                // the source.
                this.OnError(ApciConverterExtensions.GetExceptionFromApciError(ex));
            }

            return this.AsObservable();
        }

        private void SetupSubscriptions()
        {
            // A token source runs its registered callbacks once, on the thread that first calls
            // Cancel. This callback therefore also runs inside OnError and OnCompleted, after both
            // normal and failed ends.
            this.subscriptions.Add(this.cancelationToken.Register(() =>
            {
                try
                {
                    this.routineRun.Stop();
                }
                catch (Exception)
                {
                    log.Trace($"[{LoggingRules.TraceError}] {nameof(Iso15765RoutineExecutorAdapter)}");
                    log.Error("APCI return Error on IOnVehicleTestRun Stop call");
                    // If Stop throws, the stream completes rather than failing. The Cancel inside
                    // OnCompleted has no further effect here because the source is already
                    // cancelled.
                    this.OnCompleted();
                }
            }));

            this.SubscribeToTestRequest();
            this.SubscribeToTestRun();
        }

        private void SubscribeToTestRun()
        {
            this.subscriptions.Add(Observable.FromEventPattern<TestRunAsyncCompletedEvent, ITestRunAsyncCompletedArgs>(
                handler => this.routineRun.AsyncOpCompleted += handler,
                handler => this.routineRun.AsyncOpCompleted -= handler)
                    .Subscribe(
                x =>
            {
                // A run error ends the stream with the converted exception, and no results are
                // emitted.
                if (x.EventArgs.Error != null)
                {
                    log.Trace($"[{LoggingRules.TraceError}] {nameof(Iso15765RoutineExecutorAdapter)} Error");
                    log.Error("APCI return Error on IOnVehicleTestRun completed event");
                    this.OnError(ApciConverterExtensions.GetExceptionFromApciError(x.EventArgs.Error));
                }
                else
                {
                    // With zero results nothing is emitted and the stream completes below.
                    if (x.EventArgs.OnVehicleTestRunResult.Any())
                    {
                        log.Info($"Received {x.EventArgs.OnVehicleTestRunResult.Count} test run result(s).");
                        // One parser is reused for all results of this event.
                        var parameterValueParsing = new ParameterValueParsing();

                        foreach (var testRequestResult in x.EventArgs.OnVehicleTestRunResult)
                        {
                            try
                            {
                                var serviceProductValue = parameterValueParsing.GetValue(testRequestResult.Output);
                                // The status must fit in a byte; a value outside 0–255 throws
                                // OverflowException, which the catch below handles.
                                var status = Convert.ToByte(testRequestResult.TestExecutionStatus);

                                this.OnNext(new Iso15765RoutineResponse(serviceProductValue, status));
                            }
                            catch (Exception ex)
                            {
                                log.Trace($"[{LoggingRules.TraceError}] {nameof(Iso15765RoutineExecutorAdapter)} Error");
                                log.Error($"Error while converting from apci TestRunResult: {x}");
                                this.OnError(ex);

                                // Returning skips OnCompleted, so a failed conversion ends the
                                // stream with an error only. Results before it were already
                                // emitted: with three results where the second fails, one
                                // Iso15765RoutineResponse is followed by the error.
                                return;
                            }
                        }
                    }

                    log.Trace($"[{LoggingRules.TraceError}] {nameof(Iso15765RoutineExecutorAdapter)}");
                    // Reached only after every result has been emitted.
                    this.OnCompleted();
                }
            }, x =>
            {
                log.Trace($"[{LoggingRules.TraceError}] {nameof(Iso15765RoutineExecutorAdapter)} Error");
                log.Error($"Received error event: {x}");
                this.OnError(x);
            }));

            this.subscriptions.Add(Observable.FromEventPattern<TestRunProgressChangedEvent, ITestRunProgressChangedArgs>(
                handler => this.routineRun.ProgressChanged += handler,
                handler => this.routineRun.ProgressChanged -= handler)
                    .Subscribe(
                x =>
            {
                log.Trace($"[{LoggingRules.TraceInfo}] {nameof(Iso15765RoutineExecutorAdapter)} {x.EventArgs.ProgressPercentage}");

                try
                {
                    // When AsyncStartResult is null, Convert.ToByte receives null and returns 0,
                    // so the progress is reported with status 0.
                    var apciStatus = Convert.ToByte(x.EventArgs.AsyncStartResult?.Status);

                    this.OnNext(new RoutineProgressResponse(x.EventArgs.ProgressPercentage, apciStatus));
                }
                catch (Exception ex)
                {
                    // A conversion failure is only logged; that progress item is dropped and the
                    // stream goes on.
                    log.Error($"Error while converting from apci TestRunResult progress: {x} {ex}");
                }
            }, x =>
            {
                log.Error($"Received error event: {x}");
                this.OnError(x);
            }));
        }

        private void SubscribeToTestRequest()
        {
            this.subscriptions.Add(Observable.FromEventPattern<TestRequestAsyncCompletedEvent, ITestRequestAsyncCompletedArgs>(
                handler => this.routineRequest.AsyncOpCompleted += handler,
                handler => this.routineRequest.AsyncOpCompleted -= handler)
                    .Subscribe(
                x =>
                    {
                        // A request error ends the stream before any run is started.
                        if (x.EventArgs.Error != null)
                        {
                            log.Trace($"[{LoggingRules.TraceError}] {nameof(Iso15765RoutineExecutorAdapter)} Error");
                            log.Error("APCI return Error on completed event");
                            this.OnError(ApciConverterExtensions.GetExceptionFromApciError(x.EventArgs.Error));
                        }
                        else
                        {
                            log.Info($"Received {x.EventArgs.TestRequestResults.Count} test result(s).");

                            // Uses ordinal, case-sensitive string equality and takes the first
                            // match. It yields null when no code matches, which ExecuteTestRun
                            // handles.
                            var routineRequestResults = x.EventArgs.TestRequestResults.FirstOrDefault(t => t.Id.Code == this.testCode);
                            this.ExecuteTestRun(routineRequestResults);
                        }
                    },
                    x =>
                    {
                        log.Trace($"[{LoggingRules.TraceError}] {nameof(Iso15765RoutineExecutorAdapter)} Error");
                        log.Error("APCI return Error on completed event");
                        this.OnError(ApciConverterExtensions.GetExceptionFromApciError(x));
                    }));
        }

        private void ExecuteTestRun(IOnVehicleTestDefinition test)
        {
            // No matching definition ends the stream with an ArgumentNullException whose message
            // names the test code.
            if (test == null)
            {
                this.OnError(new ArgumentNullException(nameof(test), "Test " + this.testCode + " not found"));
                return;
            }

            try
            {
                if (this.testInput != null)
                {
                    // The caller's input is written into the definition before the definition is
                    // handed to the run.
                    this.apciParametersService.SetValue(this.testInput, test.Input);
                }
                this.routineRun.Test = test;
                // Cancellation can arrive while the request is running. In that case the stream
                // completes normally and the run is never started.
                if (this.cancelationToken.IsCancellationRequested)
                {
                    this.OnCompleted();
                }
                else
                {
                    this.routineRun.ExecuteAsync(null);
                }
            }
            catch (Exception ex)
            {
                log.Error($"Error when executing routine run: {ex.Message}");
                // Same conversion as ApciConverterExtensions.GetExceptionFromApciError, called in
                // extension form.
                this.OnError(ex.GetExceptionFromApciError());
            }
        }

        protected override void OnError(Exception exception)
        {
            // The base notification goes first, so observers see the error before Cancel triggers
            // the Stop callback.
            base.OnError(exception);

            this.cancelationSource.Cancel();
        }

        protected override void OnCompleted()
        {
            base.OnCompleted();
            // Same order as OnError, so the run is also stopped after a normal completion.
            this.cancelationSource.Cancel();
        }

        protected override void Dispose(bool isCallerDisposeMethod)
        {
            this.log.Trace("Entering");
            // Repeated calls return here and log only "Entering".
            if (this.alreadyDisposed)
            {
                return;
            }

            this.alreadyDisposed = true;

            // Disposing the composite detaches all event handlers and token registrations, so
            // later events and cancellations no longer reach this instance.
            this.disposeObservable?.Dispose();

            // Base cleanup runs after the handlers are detached.
            base.Dispose(true);
            this.log.Trace("Leaving");
        }
    }
}
