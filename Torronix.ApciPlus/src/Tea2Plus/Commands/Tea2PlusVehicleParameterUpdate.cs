/*
 * The Tea2Plus vehicle parameter update: writes the given parameters into every node of the
 * vehicle that they come from (see ParameterWriter), one node after the other, and reports the
 * written parameters, the ones that could not be written, and the resets per node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Commands.ParameterUpdate;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Results;

namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    /// <summary>
    /// For each vehicle node named in some parameter's SourceNodes, a fresh ParameterWriter writes
    /// that node's parameters. Written parameters, errors and resets per node are merged into one
    /// result.
    /// </summary>
    public class Tea2PlusVehicleParameterUpdate : IVehicleParameterUpdate
    {
        private readonly CommandThread thread = new CommandThread("Tea2Plus vehicle parameter update");

        public Tea2PlusVehicleParameterUpdate()
        {
            Priority = CommandThread.LowestPriority;
            Properties = new Tea2PlusParameterUpdateProperties();
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IVehicle Vehicle { get; set; }

        /// <summary>
        /// A parameter goes to every node listed in its SourceNodes.
        /// </summary>
        public List<IParameter> Parameters { get; } = new List<IParameter>();

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IParameterUpdateProperties Properties { get; set; }

        public IFingerprint Fingerprint { get; set; }

        /// <summary>
        /// Resets the nodes with a key-off reset instead of a hard reset after writing.
        /// </summary>
        public bool UseEcuKeyOffOnReset { get; set; }

        public event VehicleUpdateAsyncCompletedEvent AsyncOpCompleted;

        public event VehicleParameterUpdateProgressChangedEvent ProgressChanged;

        public IVehicleParameterUpdateResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState = null)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new VehicleUpdateAsyncCompletedEventArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IVehicleParameterUpdateResults Run(object userState)
        {
            IConnection connection = CommandTasks.Require(Connection, this);
            if (Vehicle == null)
            {
                throw new InvalidOperationException("The vehicle parameter update has no vehicle.");
            }

            IParameterUpdateProperties properties = Properties ?? new Tea2PlusParameterUpdateProperties();
            var securitySource = DataSources.OfType<ISecuritySource>().FirstOrDefault();
            // Nodes keep the vehicle's order, and nodes without any parameter are skipped. Source
            // node ids that are not in the vehicle are never written.
            List<INode> nodes = Vehicle.Nodes.Where(n => Parameters.Any(p => p.SourceNodes.Contains(n.Id))).ToList();
            var written = new List<IParameter>();
            var errors = new List<ParameterException>();
            var ecuResets = new Dictionary<INodeId, int>();
            var nodeProgress = new Dictionary<string, int>();
            for (int i = 0; i < nodes.Count && !thread.IsCancelRequested; i++)
            {
                INode node = nodes[i];
                // A parameter with several source nodes is written once for each of them.
                List<IParameter> nodeParameters = Parameters.Where(p => p.SourceNodes.Contains(node.Id)).ToList();
                // A new writer per node keeps Written, Errors and EcuResets local to this node.
                var writer = new ParameterWriter(CommandTasks.GetAppLayer(connection), CommandTasks.GetTesterAddress(connection), securitySource, Fingerprint, UseEcuKeyOffOnReset, Priority);
                try
                {
                    writer.Write(node, nodeParameters, properties.AbortNodeOnFirstFailure);
                }
                catch (Exception e)
                {
                    // With AbortOnNodeError the exception leaves Run, and the work done on earlier
                    // nodes is not returned.
                    if (properties.AbortOnNodeError)
                    {
                        throw;
                    }

                    // Otherwise every parameter of this node that was not yet written is recorded
                    // as failed, with the exception as cause.
                    writer.Errors.AddRange(nodeParameters.Except(writer.Written).Select(p => new ParameterNodeException(p.Id, node.Id, e)));
                }

                // A parameter written to several nodes is listed only once in written.
                written.AddRange(writer.Written.Where(p => !written.Contains(p)));
                errors.AddRange(writer.Errors);
                // Keyed by node id, so a repeated id would keep only the last count.
                ecuResets[node.Id] = writer.EcuResets;
                // Marks the node finished. The event below gets a copy of nodeProgress, so later
                // entries do not change what listeners already received.
                nodeProgress[node.Id.ToString()] = 100;
                // This stops on collected errors too, and it happens before the progress event, so
                // the failing node's event is not raised.
                if (properties.AbortOnNodeError && writer.Errors.Count > 0)
                {
                    break;
                }

                // Integer percentage: with 4 nodes the events give 25, 50, 75 and 100.
                ProgressChanged?.Invoke(this, new VehicleParameterUpdateProgressChangedArgs((i + 1) * 100 / nodes.Count, userState, new Dictionary<string, int>(nodeProgress)));
            }

            return new VehicleParameterUpdateResults(written, errors, ecuResets);
        }
    }
}
