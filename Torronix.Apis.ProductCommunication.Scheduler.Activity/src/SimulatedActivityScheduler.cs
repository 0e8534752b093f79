/*
 * Answers requests from fixed in-memory data instead of a device. ExecuteAsync sorts requests by
 * type: product identifier and node reader requests yield one node response per configured node,
 * and parameter reader requests yield a progress response and a parameter response per matching
 * parameter. Each run ends with a CompletedResponse. All responses go synchronously, on the
 * calling thread, to the single observer stored by Subscribe, so Subscribe has to run before
 * ExecuteAsync. The observable returned by ExecuteAsync itself is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    internal class SimulatedActivityScheduler : IActivityScheduler
    {
        /// <summary>
        /// These are the factory's own list instances, not copies, so a change made to them on
        /// either side shows in later simulated responses.
        /// </summary>
        private readonly List<Node> nodes;
        private readonly List<Parameter> Parameters;
        private readonly int simulatedDelay;

        /// <summary>
        /// Null until Subscribe runs. The Generate methods call OnNext on it without a check, which
        /// then throws a NullReferenceException.
        /// </summary>
        private IObserver<IResponse> Observer { get; set; }

        public SimulatedActivityScheduler(List<Node> nodes, List<Parameter> parameters, int simulatedDelay)
        {
            this.nodes = nodes;
            this.simulatedDelay = simulatedDelay;
            Parameters = parameters;
        }

        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            // A later call replaces the earlier observer, which then gets nothing more. The
            // returned disposable does nothing, so disposing it does not detach the observer.
            Observer = observer;
            return Disposable.Empty;
        }

        /// <summary>
        /// There is nothing to release, because the class holds no executor or subscription.
        /// </summary>
        public void Dispose()
        {
        }

        public IRoutineExecutor ExecuteRoutine(Node node, string routineCode, IValue routineInput, IParameterMonitoringOperation parameterMonitoring)
        {
            // Routines are not simulated: starting one ends in the ArgumentException of ExecuteAsync.
            var routineDefinition = new RoutineDefinition
            {
                RoutineCode = routineCode,
                RoutineInput = routineInput,
                Node = node
            };

            var routineExecutor = new RoutineWithMonitoringExecutor(this, routineDefinition, parameterMonitoring, null);
            routineExecutor.Start();
            return routineExecutor;
        }

        public IRoutineExecutor GetRoutineExecutor(ProductId productId, IParameterMonitoringOperation parameterMonitoring, string routineId, NodeId nodeId)
        {
            // Unlike the live scheduler, this starts the routine at once through ExecuteRoutine,
            // with no routine input.
            return ExecuteRoutine(new Node(nodeId) { ProductId = productId }, routineId, null, parameterMonitoring);
        }

        public IRoutineExecutor StartRoutine(
            IRoutine routine,
            IEnumerable<IParameterMonitoringOperation> parameterMonitorings,
            ICommand onCompleteCommand,
            ICommand onCondition,
            Action<RoutineStatus> onComplete,
            Action<RoutineStatus> onStatus,
            Action<MonitoredParameterValue> onMonitor)
        {
            // Like ExecuteRoutine, this ends in the ArgumentException of ExecuteAsync; so does
            // running what Schedule returns.
            return RoutineWithMonitoringExecutor.StartRoutine(this, null, routine, parameterMonitorings, onCompleteCommand, onCondition, onComplete, onStatus, onMonitor);
        }

        public IRoutineExecutor Schedule(IEnumerable<Node> nodes, string routineCode, IValue routineInput, IParameterMonitoringOperation parameterMonitoring)
        {
            var routineDefinitions = nodes.Select(node => new RoutineDefinition
            {
                RoutineCode = routineCode,
                RoutineInput = routineInput,
                Node = node
            });

            return new RoutineWithMonitoringExecutor(this, routineDefinitions, parameterMonitoring, null);
        }

        public Task ReconnectWithoutArchitectureRequest()
        {
            // There is no connection to re-establish, so the task is already complete.
            return Task.CompletedTask;
        }

        public IObservable<IResponse> ExecuteAsync(IRequest request,
            CancellationToken cancelToken = new CancellationToken(),
            IScheduler subscribeOnSchedular = null)
        {
            // cancelToken and subscribeOnSchedular are not used. A null request matches no case
            // and reaches default, where request.GetType() throws a NullReferenceException instead
            // of the ArgumentException.
            switch (request)
            {
                case ProductIdentifierRequest _:
                case NodeReaderRequest _:
                    GenerateNodeData(request);
                    break;
                case ParameterReaderRequest parameterReaderRequest:
                    GenerateParameterData(parameterReaderRequest);
                    break;
                default:
                    throw new ArgumentException(
                        $"Request type {request.GetType()} is not supported in the simulated activity scheduler.");
            }

            // Empty completes straight away. By the time this returns, the data has already been
            // pushed to Observer, so callers must read results through Subscribe.
            return Observable.Empty<IResponse>();
        }

        private void GenerateNodeData(IRequest request)
        {
            foreach (var node in nodes)
            {
                Observer.OnNext(
                    new Iso15765NodeReaderResponse(new List<Node> { node })
                    {
                        CorrelationId = request.CorrelationId,
                        Identifier = request.Identifier
                    });

                // A delay of 0 skips the sleep. Otherwise each node blocks the calling thread; for
                // example, three nodes with a 100 ms delay hold ExecuteAsync for about 300 ms.
                // Thread.Sleep treats -1 as infinite and throws on other negative values.
                if (simulatedDelay != 0)
                {
                    Thread.Sleep(simulatedDelay);
                }
            }

            Observer.OnNext(new CompletedResponse
            {
                CorrelationId = request.CorrelationId,
                Identifier = request.Identifier
            });
        }

        private void GenerateParameterData(ParameterReaderRequest request)
        {
            // The output follows the order of the configured list, not the request's code list. A
            // code requested twice still matches its parameter only once, and unknown codes are
            // ignored.
            var parameters = Parameters
                .Where(parameter => request.ParameterCodeList.Contains(parameter.ParameterCode))
                .ToList();

            for (var i = 0; i < parameters.Count; i++)
            {
                // The cast truncates, so three parameters give progress values of 33, 66 and 100.
                // With no matching parameters the loop never runs, so there is no division by zero
                // and only the CompletedResponse is sent.
                var progress = (int)((i + 1) / (double)parameters.Count * 100);
                Observer.OnNext(new ProgressResponse(ProgrammingState.ReadingData, progress)
                {
                    Identifier = request.Identifier,
                    CorrelationId = request.CorrelationId
                });

                // Progress is sent before the parameter it counts, so the value 100 arrives just
                // ahead of the last parameter.
                Observer.OnNext(new Iso15765ParameterReaderResponse(new List<Parameter> { parameters[i] })
                {
                    Identifier = request.Identifier,
                    CorrelationId = request.CorrelationId
                });

                if (simulatedDelay != 0)
                {
                    Thread.Sleep(simulatedDelay);
                }
            }

            Observer.OnNext(new CompletedResponse
            {
                Identifier = request.Identifier,
                CorrelationId = request.CorrelationId
            });
        }
    }
}
