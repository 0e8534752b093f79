using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Executes requests on a product one after another and streams the responses of all of them.
    /// Disposing the scheduler closes its connections.
    /// </summary>
    public interface IActivityScheduler : IExecutable<IRequest, IResponse>, IObservable<IResponse>, IDisposable
    {
        /// <summary>
        /// Opens the connections again without detecting the architecture anew.
        /// </summary>
        Task ReconnectWithoutArchitectureRequest();

        /// <summary>
        /// Starts a routine on a node while the given parameters are monitored.
        /// </summary>
        /// <param name="node">The node that runs the routine.</param>
        /// <param name="routineCode">The routine code.</param>
        /// <param name="routineInput">The routine input; null when the routine takes none.</param>
        /// <param name="parameterMonitoring">The parameters monitored while the routine runs.</param>
        /// <returns>The executor of the running routine.</returns>
        IRoutineExecutor ExecuteRoutine(Node node, string routineCode, IValue routineInput, IParameterMonitoringOperation parameterMonitoring);

        /// <summary>
        /// Prepares a routine without input to run on the node of a product while the given
        /// parameters are monitored; <see cref="IRoutineExecutor.Start()"/> runs it.
        /// </summary>
        /// <param name="productId">The product the node belongs to.</param>
        /// <param name="parameterMonitoring">The parameters monitored while the routine runs.</param>
        /// <param name="routineId">The routine code.</param>
        /// <param name="nodeId">The node that runs the routine.</param>
        /// <returns>The executor of the routine, not started yet.</returns>
        IRoutineExecutor GetRoutineExecutor(ProductId productId, IParameterMonitoringOperation parameterMonitoring, string routineId, NodeId nodeId);

        /// <summary>
        /// Starts a routine on its node while the parameters of all given monitoring operations
        /// are monitored (at the shortest of their intervals), and hands what it reports to the
        /// callbacks.
        /// </summary>
        /// <param name="routine">The routine, its input and its node.</param>
        /// <param name="parameterMonitorings">The parameters monitored while the routine runs.</param>
        /// <param name="onCompleteCommand">Executed with the last status when the routine has ended
        /// without error, if it can execute with it; null for none.</param>
        /// <param name="onCondition">Executed with each status that tells of a condition not met
        /// (see <see cref="IRoutineExecutor.PreconditionNotMet"/>), if it can execute with it; null
        /// for none.</param>
        /// <param name="onComplete">Called with the last status when the routine has ended without
        /// error.</param>
        /// <param name="onStatus">Called with each status the routine reports (a condition not met
        /// at its start, and the status of its result), until <see cref="IRoutineExecutor.Unsubscribe"/>
        /// ends it.</param>
        /// <param name="onMonitor">Called with each value of a monitored parameter.</param>
        /// <returns>The executor of the running routine.</returns>
        IRoutineExecutor StartRoutine(
            IRoutine routine,
            IEnumerable<IParameterMonitoringOperation> parameterMonitorings,
            ICommand onCompleteCommand,
            ICommand onCondition,
            Action<RoutineStatus> onComplete,
            Action<RoutineStatus> onStatus,
            Action<MonitoredParameterValue> onMonitor);

        /// <summary>
        /// Prepares a routine to run on each of the given nodes while the given parameters are
        /// monitored; <see cref="IRoutineExecutor.ExecuteAsync"/> runs it.
        /// </summary>
        /// <param name="nodes">The nodes that run the routine.</param>
        /// <param name="routineCode">The routine code.</param>
        /// <param name="routineInput">The routine input; null when the routine takes none.</param>
        /// <param name="parameterMonitoring">The parameters monitored while the routine runs.</param>
        /// <returns>The executor of the routine, not started yet.</returns>
        IRoutineExecutor Schedule(IEnumerable<Node> nodes, string routineCode, IValue routineInput, IParameterMonitoringOperation parameterMonitoring);
    }
}
