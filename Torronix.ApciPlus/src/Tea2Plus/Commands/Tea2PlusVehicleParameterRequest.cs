/*
 * The Tea2Plus parameter request of a whole vehicle: like the parameter request of one node, for
 * every node of the vehicle set on it; a parameter found in several nodes comes once, with a value
 * conflict reported when the nodes disagree.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    /// <summary>
    /// Holds the request settings. Run hands all of them, with the vehicle, to
    /// Tea2PlusParameterRequest.Read, which does the reading and merging.
    /// </summary>
    public class Tea2PlusVehicleParameterRequest : IVehicleParameterRequest, IFingerprintable
    {
        private readonly CommandThread thread = new CommandThread("Tea2Plus vehicle parameter request");
        /// <summary>
        /// Set by SetVehicle and required by Run.
        /// </summary>
        private IVehicle vehicle;

        public Tea2PlusVehicleParameterRequest()
        {
            Priority = CommandThread.LowestPriority;
            // The default properties ask for definition, binding and value.
            Properties = new ParameterProperties(ParameterProperty.Definition | ParameterProperty.Binding | ParameterProperty.Value);
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IFilterExpression<IParameterFilter> Filter { get; set; }

        public IParameterProperties Properties { get; set; }

        public IParameterContext ParameterContext { get; set; }

        /// <summary>
        /// Passed unchanged to Tea2PlusParameterRequest.Read, which decides how an error ends the
        /// request.
        /// </summary>
        public bool AbortOnError { get; set; }

        public IFingerprint Fingerprint { get; set; }

        public event ParameterRequestAsyncCompletedEvent AsyncOpCompleted;

        public event ParameterRequestProgressChangedEvent ProgressChanged;

        public void SetVehicle(IVehicle vehicle)
        {
            this.vehicle = vehicle;
        }

        public IParameterResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState = null)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new ParameterRequestAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IParameterResults Run(object userState)
        {
            // The vehicle is checked before the connection.
            if (vehicle == null)
            {
                throw new InvalidOperationException("The vehicle parameter request has no vehicle.");
            }

            // Read calls this callback with a percentage and parameters, and it raises
            // ProgressChanged with this run's userState.
            return Tea2PlusParameterRequest.Read(CommandTasks.Require(Connection, this), vehicle, Filter, Properties, ParameterContext, AbortOnError, Fingerprint, DataSources, Priority,
                                                 (percentage, parameters) => ProgressChanged?.Invoke(this, new ParameterRequestProgressChangedArgs(parameters, percentage, userState)));
        }
    }
}
