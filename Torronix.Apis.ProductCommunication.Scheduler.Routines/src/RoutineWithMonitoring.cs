using System;
using System.Collections.Generic;
using System.Threading;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Routines
{
    /// <summary>
    /// Runs a routine on a node while parameters are monitored, through the activity scheduler.
    /// </summary>
    /// <seealso cref="IRoutineExecutor" />
    public class RoutineWithMonitoring : RoutineWithMonitoringExecutor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoutineWithMonitoring" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="partnerId">The partner identifier.</param>
        /// <param name="routineDefinition">The routine, its input and the node that runs it.</param>
        /// <param name="log">The log.</param>
        /// <param name="parameterMonitoring">The parameters monitored while the routine runs.</param>
        /// <param name="id">The identifier; a new one is taken when none is given.</param>
        public RoutineWithMonitoring(IActivityScheduler scheduler, string partnerId, IRoutineDefinition routineDefinition, ILog log, IParameterMonitoringOperation parameterMonitoring, Guid id = default(Guid))
            : this(scheduler, partnerId, routineDefinition, log, parameterMonitoring, id, new CancellationTokenSource())
        {
        }

        private RoutineWithMonitoring(IActivityScheduler scheduler, string partnerId, IRoutineDefinition routineDefinition, ILog log, IParameterMonitoringOperation parameterMonitoring, Guid id, CancellationTokenSource stopObservable)
            : base(
                scheduler,
                new RoutineWithMonitoringRequest(routineDefinition, OnRoutineNode(parameterMonitoring, routineDefinition), id == default(Guid) ? Guid.NewGuid() : id, partnerId, log, stopObservable),
                stopObservable)
        {
        }

        private static IParameterMonitoringOperation OnRoutineNode(IParameterMonitoringOperation parameterMonitoring, IRoutineDefinition routineDefinition)
        {
            if (parameterMonitoring is ParameterMonitoringOperation operation && operation.ParameterCodes == null && operation.RoutineNodeParameterCodes != null)
            {
                operation.ParameterCodes = new Dictionary<Node, List<string>> { { routineDefinition.Node, operation.RoutineNodeParameterCodes } };
            }

            return parameterMonitoring;
        }
    }
}
