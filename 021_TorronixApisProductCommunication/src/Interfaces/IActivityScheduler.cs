using System;
using System.Threading.Tasks;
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
        /// Starts a routine without input on the node of a product while the given parameters are
        /// monitored.
        /// </summary>
        /// <param name="productId">The product the node belongs to.</param>
        /// <param name="parameterMonitoring">The parameters monitored while the routine runs.</param>
        /// <param name="routineId">The routine code.</param>
        /// <param name="nodeId">The node that runs the routine.</param>
        /// <returns>The executor of the running routine.</returns>
        IRoutineExecutor GetRoutineExecutor(ProductId productId, IParameterMonitoringOperation parameterMonitoring, string routineId, NodeId nodeId);
    }
}
