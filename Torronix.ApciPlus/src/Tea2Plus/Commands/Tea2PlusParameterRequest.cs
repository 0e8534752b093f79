/*
 * The Tea2Plus parameter request of one node: reads the parameters the filter selects with what
 * the properties ask for (definition, binding, value, texts ...), through the parameter request
 * task and the data sources of the command. ExecuteAsync reports the parameters as they are ready
 * and ends with all of them and the errors of the ones that could not be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Tasks;

namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    /// <summary>
    /// Reads one node's parameters, either on the caller's thread or on a command thread. Both
    /// paths go through the static Read, which takes a whole vehicle.
    /// </summary>
    public class Tea2PlusParameterRequest : IParameterRequest, IFingerprintable
    {
        private readonly CommandThread thread = new CommandThread("Tea2Plus parameter request");
        /// <summary>
        /// Set only through SetNode; Run refuses to start without it.
        /// </summary>
        private INode node;

        public Tea2PlusParameterRequest()
        {
            Priority = CommandThread.LowestPriority;
            // Read adds these three flags again whatever Properties holds, so clearing them here
            // does not change what is requested.
            Properties = new ParameterProperties(ParameterProperty.Definition | ParameterProperty.Binding | ParameterProperty.Value);
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        /// <summary>
        /// Read takes the first source of each interface type from this list. One object
        /// implementing several of them fills several roles, and a later source of the same type is
        /// ignored.
        /// </summary>
        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IFilterExpression<IParameterFilter> Filter { get; set; }

        public IParameterProperties Properties { get; set; }

        public IParameterContext ParameterContext { get; set; }

        public bool AbortOnError { get; set; }

        public IFingerprint Fingerprint { get; set; }

        public event ParameterRequestAsyncCompletedEvent AsyncOpCompleted;

        public event ParameterRequestProgressChangedEvent ProgressChanged;

        public void SetNode(INode node)
        {
            this.node = node;
        }

        public IParameterResults Execute()
        {
            // Runs synchronously; ProgressChanged is still raised, on the calling thread, with a
            // null user state.
            return Run(null);
        }

        public void ExecuteAsync(object userState = null)
        {
            // The completion report carries the results, the error and the cancelled flag from the
            // command thread, together with the caller's state.
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new ParameterRequestAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IParameterResults Run(object userState)
        {
            if (node == null)
            {
                throw new InvalidOperationException("The parameter request has no node.");
            }

            // The task works on vehicles, so the single node is wrapped in an unnamed one.
            var vehicle = new Vehicle { Name = string.Empty, Nodes = { node } };
            // Progress from Read is forwarded as ProgressChanged with this run's user state.
            return Read(CommandTasks.Require(Connection, this), vehicle, Filter, Properties, ParameterContext, AbortOnError, Fingerprint, DataSources, Priority,
                        (percentage, parameters) => ProgressChanged?.Invoke(this, new ParameterRequestProgressChangedArgs(parameters, percentage, userState)));
        }

        /// <summary>
        /// Reads the parameters of the vehicle's nodes with their definitions, bindings and values,
        /// the other flags of the properties saying how; report gets the progress and the parameters
        /// ready so far (null when none are new).
        /// </summary>
        internal static IParameterResults Read(IConnection connection, IVehicle vehicle, IFilterExpression<IParameterFilter> filter, IParameterProperties properties,
                                               IParameterContext context, bool abortOnError, IFingerprint fingerprint, IList<IDataSource> dataSources,
                                               int priority, Action<int, IList<IParameter>> report)
        {
            // A filter that is not the concrete FilterExpression, including null, becomes the
            // always-true filter and selects every parameter. The context and fingerprint become
            // null when they are of another type. Null properties add no flags beyond the three
            // forced ones, and access is always by data identifier.
            var task = new ParameterRequestTask(CommandTasks.GetAppLayer(connection),
                                                CommandTasks.GetTesterAddress(connection),
                                                vehicle,
                                                filter as FilterExpression<IParameterFilter> ?? FilterExpression<IParameterFilter>.True(),
                                                dataSources.OfType<IParameterDataSource>().FirstOrDefault(),
                                                dataSources.OfType<ISecuritySource>().FirstOrDefault(),
                                                dataSources.OfType<ITextDataSource>().FirstOrDefault(),
                                                dataSources.OfType<IDiagnosticObjectGroupDataSource>().FirstOrDefault(),
                                                dataSources.OfType<IParameterCodesSource>().FirstOrDefault(),
                                                new ParameterProperties((properties?.Flags ?? 0) | ParameterProperty.Definition | ParameterProperty.Binding | ParameterProperty.Value),
                                                ParameterAccessType.Did,
                                                priority,
                                                abortOnError,
                                                context as ParameterContext,
                                                fingerprint as Fingerprint,
                                                false,
                                                null);
            try
            {
                // Starts at -1 so the first callback is always forwarded.
                int lastPercentage = -1;
                CommandTasks.Run(task, (percentage, items) =>
                {
                    // Items of another type yield null and count as no new parameters.
                    IList<IParameter> parameters = (items as IEnumerable<Tea2PlusParameter>)?.Cast<IParameter>().ToList();
                    // Forwarded only when new parameters arrived or the percentage moved:
                    // callbacks (10, none), (10, none), (20, [p]) give reports at 10 and 20, and
                    // the second is dropped.
                    if (parameters != null && parameters.Count > 0 || percentage != lastPercentage)
                    {
                        lastPercentage = percentage;
                        // An empty list is passed on as null, so handlers see null whenever
                        // nothing new is ready.
                        report(percentage, parameters != null && parameters.Count > 0 ? parameters : null);
                    }
                });
                // The result is read only after the run has completed.
                return task.GetResult();
            }
            finally
            {
                // The task is disposed even when the run throws.
                task.Dispose();
            }
        }
    }
}
