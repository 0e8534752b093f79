using System;
using System.Threading;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Routines
{
    /// <summary>
    /// Runs a routine on a node, without parameter monitoring, through the activity scheduler.
    /// </summary>
    /// <seealso cref="IRoutineExecutor" />
    public class RoutineExecutor : RoutineWithMonitoringExecutor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoutineExecutor" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="partnerId">The partner identifier.</param>
        /// <param name="routineCode">The routine code.</param>
        /// <param name="routineInput">The routine input; null when the routine takes none.</param>
        /// <param name="node">The node that runs the routine.</param>
        /// <param name="log">The log.</param>
        public RoutineExecutor(IActivityScheduler scheduler, string partnerId, string routineCode, IValue routineInput, Node node, ILog log)
            : this(scheduler, partnerId, routineCode, routineInput, node, log, new CancellationTokenSource())
        {
        }

        private RoutineExecutor(IActivityScheduler scheduler, string partnerId, string routineCode, IValue routineInput, Node node, ILog log, CancellationTokenSource stopObservable)
            : base(scheduler, new RoutineRequest(routineCode, routineInput, node, Guid.NewGuid(), partnerId, log, stopObservable), stopObservable)
        {
        }
    }
}
