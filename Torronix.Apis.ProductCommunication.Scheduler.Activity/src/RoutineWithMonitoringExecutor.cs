using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    /// <summary>
    /// Runs a routine with parameter monitoring as requests on an activity scheduler, one per node
    /// the routine runs on, and hands the responses of those requests to its stream, its handlers
    /// and its events.
    /// </summary>
    public class RoutineWithMonitoringExecutor : IRoutineExecutor
    {
        private readonly IActivityScheduler activityScheduler;
        private readonly List<IRequest> requests = new List<IRequest>();

        /// <summary>
        /// Shared by the routine and every monitor of the requests, so cancelling it stops them
        /// all; the routine adapter cancels it too when the routine ends.
        /// </summary>
        private readonly CancellationTokenSource stopObservable;

        private readonly Subject<IResponse> subject = new Subject<IResponse>();
        private readonly TaskCompletionSource<bool> ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private string routineCode;
        private int input;
        private IDisposable subscription;
        private int requestsRunning;
        private volatile bool isRunning;
        private volatile bool stopped;
        private RoutineProgressResponse lastProgress;
        private RoutineOutput<uint> lastResult;
        private int output;
        private IReadOnlyDictionary<string, RoutineOutputValue> outputs = new Dictionary<string, RoutineOutputValue>();
        private RoutineStatus lastStatus;
        private Action<RoutineStatus> statusHandler;

        internal RoutineWithMonitoringExecutor(
            IActivityScheduler activityScheduler,
            IRoutineDefinition routineDefinition,
            IParameterMonitoringOperation parameterMonitoring,
            ILog log)
            : this(activityScheduler, new[] { routineDefinition }, parameterMonitoring, log)
        {
        }

        internal RoutineWithMonitoringExecutor(
            IActivityScheduler activityScheduler,
            IEnumerable<IRoutineDefinition> routineDefinitions,
            IParameterMonitoringOperation parameterMonitoring,
            ILog log)
            : this(activityScheduler, new CancellationTokenSource())
        {
            foreach (var routineDefinition in routineDefinitions)
            {
                requests.Add(new RoutineWithMonitoringRequest(routineDefinition, parameterMonitoring, Guid.NewGuid(), null, log, stopObservable));

                // Every definition names the same routine, only the node differs.
                routineCode = routineDefinition.RoutineCode;
                input = (int)GetValues(routineDefinition.RoutineInput).FirstOrDefault();
            }
        }

        /// <summary>
        /// Runs the given request; <paramref name="stopObservable"/> is the one the request's
        /// adapters were given.
        /// </summary>
        protected RoutineWithMonitoringExecutor(IActivityScheduler activityScheduler, IRequest request, CancellationTokenSource stopObservable)
            : this(activityScheduler, stopObservable)
        {
            requests.Add(request ?? throw new ArgumentNullException(nameof(request)));
        }

        private RoutineWithMonitoringExecutor(IActivityScheduler activityScheduler, CancellationTokenSource stopObservable)
        {
            this.activityScheduler = activityScheduler ?? throw new ArgumentNullException(nameof(activityScheduler));
            this.stopObservable = stopObservable;
        }

        /// <inheritdoc/>
        public event EventHandler<RoutineStatus> EntryCompleted;

        /// <inheritdoc/>
        public event EventHandler<RoutineStatus> RoutineEnded;

        /// <inheritdoc/>
        public event EventHandler<RoutineStatus> PreconditionNotMet;

        /// <inheritdoc/>
        public event EventHandler<MonitoredParameterValue> MetadataAvailable;

        /// <inheritdoc/>
        public IObservable<IResponse> Observable => subject.AsObservable();

        /// <inheritdoc/>
        public Action<ParameterMonitoringResponse, RoutineProgressResponse> ParameterMonitoringHandler { get; set; }

        /// <inheritdoc/>
        public Action<RoutineOutput<uint>> RoutineResultHandler { get; set; }

        /// <inheritdoc/>
        public Action<RoutineFinishedMessage> RoutineFinishedHandler { get; set; }

        /// <inheritdoc/>
        public bool IsRunning => isRunning;

        /// <summary>
        /// Starts a routine on its node while the parameters of all given monitoring operations
        /// are monitored, and hands what it reports to the callbacks (see
        /// <see cref="IActivityScheduler.StartRoutine"/>).
        /// </summary>
        internal static RoutineWithMonitoringExecutor StartRoutine(
            IActivityScheduler activityScheduler,
            ILog log,
            IRoutine routine,
            IEnumerable<IParameterMonitoringOperation> parameterMonitorings,
            ICommand onCompleteCommand,
            ICommand onCondition,
            Action<RoutineStatus> onComplete,
            Action<RoutineStatus> onStatus,
            Action<MonitoredParameterValue> onMonitor)
        {
            // One request monitors the parameters of every operation together, at the shortest
            // interval asked for.
            var monitorings = parameterMonitorings.ToList();
            var parameterMonitoring = new ParameterMonitoringOperation(
                monitorings
                    .SelectMany(monitoring => monitoring.ParameterCodes)
                    .GroupBy(codes => codes.Key, codes => codes.Value)
                    .ToDictionary(codes => codes.Key, codes => codes.SelectMany(code => code).ToList()),
                monitorings.Min(monitoring => monitoring.MonitoringInterval));

            // The monitored node carries the modules that the routine run reads; a node that is
            // not monitored is known by its id only.
            var node = parameterMonitoring.ParameterCodes.Keys.FirstOrDefault(monitoredNode => monitoredNode.NodeId.Equals(routine.NodeId))
                ?? new Node(routine.NodeId);

            var routineDefinition = new RoutineDefinition
            {
                RoutineCode = routine.Code,
                RoutineInput = routine.InputValue,
                Node = node
            };

            var routineExecutor = new RoutineWithMonitoringExecutor(activityScheduler, routineDefinition, parameterMonitoring, log);
            routineExecutor.statusHandler = onStatus;
            routineExecutor.PreconditionNotMet += (sender, status) => Execute(onCondition, status);
            routineExecutor.MetadataAvailable += (sender, value) => onMonitor?.Invoke(value);
            routineExecutor.RoutineEnded += (sender, status) =>
            {
                Execute(onCompleteCommand, status);
                onComplete?.Invoke(status);
            };

            routineExecutor.Start();
            return routineExecutor;
        }

        /// <inheritdoc/>
        public void Start()
        {
            isRunning = true;
            requestsRunning = requests.Count;

            // The scheduler's stream carries the responses of every request, so only this
            // routine's are taken; subscribing before the requests are queued misses none of them.
            subscription = activityScheduler
                .Where(response => requests.Any(request => request.CorrelationId == response.CorrelationId))
                .Subscribe(OnResponse, OnError);

            foreach (var request in requests)
            {
                activityScheduler.ExecuteAsync(request);
            }
        }

        /// <inheritdoc/>
        public void Start(IParameterMonitoringOperation parameterMonitoring, Action<RoutineState, RoutineResult, int, RoutineOccurrences> statusCallback)
        {
            // The monitoring was given when this executor was made; the stream reports it.
            var result = new RoutineResult(0, null);
            RoutineOccurrences occurrences = null;
            Observable.Subscribe(
                response =>
                {
                    switch (response)
                    {
                        case RoutineProgressResponse progressResponse:
                            statusCallback((RoutineState)progressResponse.RoutineStatus, result, progressResponse.Progress, occurrences);
                            break;
                        case Iso15765RoutineResponse routineResponse:
                            result = new RoutineResult(routineResponse.StatusByte, routineResponse.RoutineOutput);
                            occurrences = new RoutineOccurrences(string.Concat(GetValues(routineResponse.RoutineOutput).Select(value => value == 0 ? '0' : '1')));
                            break;
                    }
                },
                error => statusCallback(RoutineState.FinishedWithError, result, lastProgress?.Progress ?? 0, occurrences),
                () => statusCallback(stopped ? RoutineState.Aborted : RoutineState.Finished, result, 100, occurrences));
            Start();
        }

        public Task ExecuteAsync()
        {
            Start();
            return ended.Task;
        }

        /// <inheritdoc/>
        public void Stop()
        {
            stopped = true;
            stopObservable.Cancel();
        }

        /// <inheritdoc/>
        public void Unsubscribe(IRoutineExecutor subscriber)
        {
            if (ReferenceEquals(subscriber, this))
            {
                statusHandler = null;
            }
        }

        private static void Execute(ICommand command, RoutineStatus status)
        {
            if (command != null && command.CanExecute(status))
            {
                command.Execute(status);
            }
        }

        private void OnResponse(IResponse response)
        {
            // The scheduler reports the end of each request as a completed or an error response
            // carrying the request's identifier.
            switch (response)
            {
                case CompletedResponse _ when requests.Any(request => request.Identifier == response.Identifier):
                    if (Interlocked.Decrement(ref requestsRunning) == 0)
                    {
                        Finish(null);
                        subject.OnCompleted();
                    }

                    return;
                case ErrorResponse errorResponse when requests.Any(request => request.Identifier == response.Identifier):
                    OnError(errorResponse.Error);
                    return;
                case RoutineProgressResponse progressResponse:
                    lastProgress = progressResponse;
                    if (progressResponse.RoutineStatus != 0)
                    {
                        PreconditionNotMet?.Invoke(this, ReportStatus(progressResponse.RoutineStatus));
                    }

                    break;
                case ParameterMonitoringResponse monitoringResponse:
                    ParameterMonitoringHandler?.Invoke(monitoringResponse, lastProgress);
                    foreach (var monitoringValue in monitoringResponse.MonitoringValues)
                    {
                        MetadataAvailable?.Invoke(this, new MonitoredParameterValue(monitoringValue.Key.ParameterCode, monitoringValue.Value.Value));
                    }

                    break;
                case Iso15765RoutineResponse routineResponse:
                    var values = GetValues(routineResponse.RoutineOutput);
                    lastResult = new RoutineOutput<uint>(values);
                    RoutineResultHandler?.Invoke(lastResult);
                    output = (int)values.FirstOrDefault();
                    outputs = GetOutputs(routineResponse.RoutineOutput);
                    var resultStatus = ReportStatus(routineResponse.StatusByte);
                    EntryCompleted?.Invoke(this, resultStatus);
                    break;
            }

            subject.OnNext(response);
        }

        private void OnError(Exception error)
        {
            Finish(error);
            subject.OnError(error);
        }

        private void Finish(Exception error)
        {
            subscription?.Dispose();
            isRunning = false;
            RoutineFinishedHandler?.Invoke(new RoutineFinishedMessage(lastResult, error?.Message));

            if (error != null)
            {
                ended.TrySetException(error);
                return;
            }

            RoutineEnded?.Invoke(this, lastStatus ?? new RoutineStatus(0, input, output, outputs));
            ended.TrySetResult(true);
        }

        private RoutineStatus ReportStatus(int responseCode)
        {
            lastStatus = new RoutineStatus(responseCode, input, output, outputs);
            statusHandler?.Invoke(lastStatus);
            return lastStatus;
        }

        /// <summary>
        /// The elements of a routine output by name, each with its first number; an output without
        /// named elements is one element named after the routine.
        /// </summary>
        private IReadOnlyDictionary<string, RoutineOutputValue> GetOutputs(IValue routineOutput)
        {
            var elements = routineOutput is StructValue structValue
                ? structValue.Value
                : new Dictionary<string, IValue> { { routineCode ?? string.Empty, routineOutput } };

            return elements.ToDictionary(
                element => element.Key,
                element => new RoutineOutputValue(element.Key, (int)GetValues(element.Value).FirstOrDefault()));
        }

        /// <summary>
        /// The numbers of a routine value in the order its JSON form holds them; texts such as
        /// units and element names are left out.
        /// </summary>
        private static uint[] GetValues(IValue routineValue)
        {
            if (routineValue == null)
            {
                return new uint[0];
            }

            return routineValue.ToJsonObject()
                .Descendants()
                .OfType<JValue>()
                .Where(value => value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
                .Select(value => unchecked((uint)value.Value<long>()))
                .ToArray();
        }
    }
}
