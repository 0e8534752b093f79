/*
 * Passes requests to an IActivityExecutor and makes the responses available through one shared Rx
 * subject. ExecuteAsync resolves a scheduler and hands the request, the subject, the token and
 * that scheduler to the executor, then returns the executor's observable. Subscribe attaches
 * observers to that same subject, so an observer added there can receive what the executor pushes
 * for any request. The routine methods wrap this scheduler in a RoutineWithMonitoringExecutor,
 * which sends its requests back through it, and Dispose passes on to the executor only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    /// <summary>
    /// This class handles the execution of requests, by sending them to the executor in a serial manner.
    /// The activity scheduler is a type of the observer pattern class. Disposing the object, will dispose the executor as well.
    /// </summary>
    [SuppressMessage("ReSharper", "InheritdocConsiderUsage")]
    internal sealed class ActivityScheduler :
        IActivityScheduler,
        IObservable<IResponse>
    {
        /// <summary>
        /// Owned by this scheduler: Dispose disposes it.
        /// </summary>
        private readonly IActivityExecutor activityExecutor;
        /// <summary>
        /// The one subject handed to the executor with every request. The public constructor
        /// creates it for each scheduler; the internal constructor takes it from the caller.
        /// </summary>
        private readonly ISubject<IResponse> subject;
        private readonly ILog log;

        /// <inheritdoc/>
        public ActivityScheduler(IActivityExecutor activityExecutor, ILog log) : this(
            activityExecutor,
            new Subject<IResponse>(),
            log)
        {
        }

        /// <summary>
        /// Lets a caller supply the subject, for example to observe it or stub it. The public
        /// constructor routes here with a new Subject&lt;IResponse&gt;.
        /// </summary>
        internal ActivityScheduler(IActivityExecutor activityExecutor, ISubject<IResponse> subject, ILog log)
        {
            activityExecutor.ArgumentNullExceptionOnNull(nameof(activityExecutor));
            subject.ArgumentNullExceptionOnNull(nameof(subject));

            this.activityExecutor = activityExecutor;
            this.subject = subject;
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <inheritdoc/>
        public IObservable<IResponse> ExecuteAsync(IRequest request,
            CancellationToken cancelToken = new CancellationToken(),
            IScheduler subscribeOnSchedular = null)
        {
            // A null scheduler falls back to the Rx Scheduler.Default, so the executor always
            // receives a non-null scheduler.
            if (subscribeOnSchedular == null)
            {
                log.Trace($"Using default scheduler");
                subscribeOnSchedular = System.Reactive.Concurrency.Scheduler.Default;
            }

            subject.SubscribeOn(subscribeOnSchedular);
            request.ArgumentNullExceptionOnNull(nameof(request));
            log.Trace("Enqueue request for execution in activity scheduler");
            // The executor gets the same resolved scheduler and the shared subject, and the
            // observable it returns is passed back unchanged.
            return activityExecutor.EnqueueForExecution(request, subject, cancelToken, subscribeOnSchedular);
        }

        /// <inheritdoc/>
        public IRoutineExecutor ExecuteRoutine(Node node, string routineCode, IValue routineInput, IParameterMonitoringOperation parameterMonitoring)
        {
            var routineDefinition = new RoutineDefinition
            {
                RoutineCode = routineCode,
                RoutineInput = routineInput,
                Node = node
            };

            // This method calls Start itself, while GetRoutineExecutor and Schedule return their
            // executors without calling it.
            var routineExecutor = new RoutineWithMonitoringExecutor(this, routineDefinition, parameterMonitoring, log);
            routineExecutor.Start();
            return routineExecutor;
        }

        /// <inheritdoc/>
        public IRoutineExecutor GetRoutineExecutor(ProductId productId, IParameterMonitoringOperation parameterMonitoring, string routineId, NodeId nodeId)
        {
            // The monitored node carries the part numbers that the routine request needs.
            var node = parameterMonitoring.ParameterCodes.Keys.FirstOrDefault(monitoredNode => monitoredNode.NodeId.Equals(nodeId))
                ?? new Node(nodeId) { ProductId = productId };
            // RoutineInput is left unset here, and Start is not called on the returned executor.
            return new RoutineWithMonitoringExecutor(this, new RoutineDefinition { RoutineCode = routineId, Node = node }, parameterMonitoring, log);
        }

        /// <inheritdoc/>
        public IRoutineExecutor StartRoutine(
            IRoutine routine,
            IEnumerable<IParameterMonitoringOperation> parameterMonitorings,
            ICommand onCompleteCommand,
            ICommand onCondition,
            Action<RoutineStatus> onComplete,
            Action<RoutineStatus> onStatus,
            Action<MonitoredParameterValue> onMonitor)
        {
            // All setup is left to RoutineWithMonitoringExecutor.StartRoutine, which receives this
            // scheduler and its log.
            return RoutineWithMonitoringExecutor.StartRoutine(this, log, routine, parameterMonitorings, onCompleteCommand, onCondition, onComplete, onStatus, onMonitor);
        }

        /// <inheritdoc/>
        public IRoutineExecutor Schedule(IEnumerable<Node> nodes, string routineCode, IValue routineInput, IParameterMonitoringOperation parameterMonitoring)
        {
            // Select is deferred, so the definitions are built only when the executor enumerates
            // the sequence, and built again on each later enumeration. A nodes sequence that
            // changes in between therefore yields different definitions. Two nodes give two
            // definitions that share the same code and input.
            var routineDefinitions = nodes.Select(node => new RoutineDefinition
            {
                RoutineCode = routineCode,
                RoutineInput = routineInput,
                Node = node
            });

            return new RoutineWithMonitoringExecutor(this, routineDefinitions, parameterMonitoring, log);
        }

        /// <inheritdoc/>
        public async Task ReconnectWithoutArchitectureRequest()
        {
            // Passed straight to the executor, and the scheduler adds no work of its own.
            await activityExecutor.ReconnectWithoutArchitectureRequest();
        }

        /// <inheritdoc/>
        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            log.Trace("Subscribe to observer.");
            return subject.Subscribe(observer);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Only the executor is disposed. The subject gets no OnCompleted here, so its
            // subscribers are not told that the stream ended.
            activityExecutor.Dispose();
        }
    }
}
