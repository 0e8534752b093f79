using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    /// <summary>
    /// Runs a routine with parameter monitoring as one request on an activity scheduler, and hands
    /// the responses of that request to its stream and its handlers.
    /// </summary>
    internal sealed class RoutineWithMonitoringExecutor : IRoutineExecutor
    {
        private readonly IActivityScheduler activityScheduler;
        private readonly RoutineWithMonitoringRequest request;

        /// <summary>
        /// Shared by the routine and every monitor of the request, so cancelling it stops them
        /// all; the routine adapter cancels it too when the routine ends.
        /// </summary>
        private readonly CancellationTokenSource stopObservable = new CancellationTokenSource();

        private readonly Subject<IResponse> subject = new Subject<IResponse>();
        private IDisposable subscription;
        private RoutineProgressResponse lastProgress;
        private RoutineOutput<uint> lastResult;

        public RoutineWithMonitoringExecutor(
            IActivityScheduler activityScheduler,
            IRoutineDefinition routineDefinition,
            IParameterMonitoringOperation parameterMonitoring,
            ILog log)
        {
            this.activityScheduler = activityScheduler ?? throw new ArgumentNullException(nameof(activityScheduler));
            request = new RoutineWithMonitoringRequest(routineDefinition, parameterMonitoring, Guid.NewGuid(), null, log, stopObservable);
        }

        /// <inheritdoc/>
        public IObservable<IResponse> Observable => subject.AsObservable();

        /// <inheritdoc/>
        public Action<ParameterMonitoringResponse, RoutineProgressResponse> ParameterMonitoringHandler { get; set; }

        /// <inheritdoc/>
        public Action<RoutineOutput<uint>> RoutineResultHandler { get; set; }

        /// <inheritdoc/>
        public Action<RoutineFinishedMessage> RoutineFinishedHandler { get; set; }

        /// <inheritdoc/>
        public void Start()
        {
            // The scheduler's stream carries the responses of every request, so only this
            // request's are taken; subscribing before the request is queued misses none of them.
            subscription = activityScheduler
                .Where(response => response.CorrelationId == request.CorrelationId)
                .Subscribe(OnResponse, OnError);

            activityScheduler.ExecuteAsync(request);
        }

        /// <inheritdoc/>
        public void Stop()
        {
            stopObservable.Cancel();
        }

        private void OnResponse(IResponse response)
        {
            // The scheduler reports the end of the request as a completed or an error response
            // carrying the request's identifier.
            switch (response)
            {
                case CompletedResponse _ when response.Identifier == request.Identifier:
                    Finish(null);
                    subject.OnCompleted();
                    return;
                case ErrorResponse errorResponse when response.Identifier == request.Identifier:
                    OnError(errorResponse.Error);
                    return;
                case RoutineProgressResponse progressResponse:
                    lastProgress = progressResponse;
                    break;
                case ParameterMonitoringResponse monitoringResponse:
                    ParameterMonitoringHandler?.Invoke(monitoringResponse, lastProgress);
                    break;
                case Iso15765RoutineResponse routineResponse:
                    lastResult = new RoutineOutput<uint>(GetValues(routineResponse.RoutineOutput));
                    RoutineResultHandler?.Invoke(lastResult);
                    break;
            }

            subject.OnNext(response);
        }

        private void OnError(Exception error)
        {
            Finish(error.Message);
            subject.OnError(error);
        }

        private void Finish(string error)
        {
            subscription?.Dispose();
            RoutineFinishedHandler?.Invoke(new RoutineFinishedMessage(lastResult, error));
        }

        /// <summary>
        /// The numbers of the routine output in the order its JSON form holds them; texts such as
        /// units and element names are left out.
        /// </summary>
        private static uint[] GetValues(Domain.Parameters.Values.IValue routineOutput)
        {
            if (routineOutput == null)
            {
                return new uint[0];
            }

            return routineOutput.ToJsonObject()
                .Descendants()
                .OfType<JValue>()
                .Where(value => value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
                .Select(value => unchecked((uint)value.Value<long>()))
                .ToArray();
        }
    }
}
