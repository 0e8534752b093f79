/*
 * The Tea2 (J1587) parameter updates: write parameter values into their nodes through the driver
 * (see Tea2Parameters.Write), with the fingerprint of the change; the node update takes the
 * parameters per node, the vehicle update writes each parameter into every node it comes from.
 * A parameter that cannot be written is kept with the reason; with AbortOnNodeError in the
 * properties the first failing node ends the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Commands.ParameterUpdate;
using Torronix.ApciPlus.Tea2Plus.Results;

namespace Torronix.ApciPlus.Tea2
{
    public class Tea2ParameterUpdate : IParameterUpdate
    {
        private readonly CommandThread thread = new CommandThread("Tea2 parameter update");

        public Tea2ParameterUpdate(IConnection connection)
        {
            Connection = connection;
            Priority = CommandThread.LowestPriority;
            // Every new update starts with default properties; Run also falls back to them when
            // Properties is set to null.
            Properties = new Tea2PlusParameterUpdateProperties();
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        /// <summary>
        /// Pairs are kept in the order added, and a node may appear many times; Run groups them per
        /// node.
        /// </summary>
        public IList<KeyValuePair<INode, IParameter>> Parameters { get; } = new List<KeyValuePair<INode, IParameter>>();

        public IParameterUpdateProperties Properties { get; set; }

        public IFingerprint Fingerprint { get; set; }

        public event ParameterUpdateAsyncCompletedEvent AsyncOpCompleted;

        public event ParameterUpdateProgressChangedEvent ProgressChanged;

        public void AddParameter(INode node, IParameter parameter)
        {
            Parameters.Add(new KeyValuePair<INode, IParameter>(node, parameter));
        }

        /// <summary>
        /// Each parameter gets its own pair with the same node.
        /// </summary>
        public void AddParameterRange(INode node, IEnumerable<IParameter> parameters)
        {
            foreach (IParameter parameter in parameters)
            {
                AddParameter(node, parameter);
            }
        }

        public void ClearParameters()
        {
            Parameters.Clear();
        }

        public IParameterUpdateResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new ParameterUpdateAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IParameterUpdateResults Run(object userState)
        {
            IApciService service = CommandService.Get(Connection, this);
            ApciDef.ComProps comProps = CommandService.GetComProps(Connection);
            IParameterUpdateProperties properties = Properties ?? new Tea2PlusParameterUpdateProperties();
            // GroupBy uses the nodes' equality and keeps the order of first appearance, so a
            // node's parameters are written together in the order they were added.
            var nodes = Parameters.GroupBy(p => p.Key).ToList();
            var updatedNodes = new List<UpdateNode>();
            var errors = new List<ParameterNodeException>();
            for (int i = 0; i < nodes.Count && !thread.IsCancelRequested; i++)
            {
                // A node that is not an ITea2Node makes this cast throw InvalidCastException;
                // nothing catches it here, so the update ends with that error.
                var node = (ITea2Node)nodes[i].Key;
                var written = new List<IParameter>();
                var nodeErrors = new List<ParameterNodeException>();
                // Only Tea2Parameter values are written; any other parameter is skipped and
                // appears neither in the written list nor in the errors.
                foreach (Tea2Parameter parameter in nodes[i].Select(p => p.Value).OfType<Tea2Parameter>())
                {
                    try
                    {
                        Tea2Parameters.Write(service, comProps, node.Mid, parameter, Fingerprint);
                        written.Add(parameter);
                    }
                    catch (Exception e)
                    {
                        nodeErrors.Add(new ParameterNodeException(parameter.Id, node.Id, e));
                        // AbortNodeOnFirstFailure skips only this node's remaining parameters; the
                        // next node is still updated unless AbortOnNodeError is also set.
                        if (properties.AbortNodeOnFirstFailure)
                        {
                            break;
                        }
                    }
                }

                // The node is added with whatever was written, even when some or all of its
                // parameters failed.
                updatedNodes.Add(new UpdateNode(node.Id, written, 0));
                errors.AddRange(nodeErrors);
                // The break comes before the progress report, so an aborted run's last report is
                // the one from the previous node.
                if (properties.AbortOnNodeError && nodeErrors.Count > 0)
                {
                    break;
                }

                // Integer percentage per node: with 2 nodes the reports are 50 and 100.
                ProgressChanged?.Invoke(this, new ParameterUpdateProgressChangedArgs((i + 1) * 100 / nodes.Count, userState, 0));
            }

            return new ParameterUpdateResults(updatedNodes, errors);
        }
    }

    public class Tea2VehicleParameterUpdate : IVehicleParameterUpdate
    {
        private readonly CommandThread thread = new CommandThread("Tea2 vehicle parameter update");

        public Tea2VehicleParameterUpdate(IConnection connection)
        {
            Connection = connection;
            Priority = CommandThread.LowestPriority;
            Properties = new Tea2PlusParameterUpdateProperties();
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IVehicle Vehicle { get; set; }

        public List<IParameter> Parameters { get; } = new List<IParameter>();

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IParameterUpdateProperties Properties { get; set; }

        public IFingerprint Fingerprint { get; set; }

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
            IApciService service = CommandService.Get(Connection, this);
            ApciDef.ComProps comProps = CommandService.GetComProps(Connection);
            IParameterUpdateProperties properties = Properties ?? new Tea2PlusParameterUpdateProperties();
            // Distinct node ids in order of first appearance across all parameters' SourceNodes;
            // ids that are not ITea2NodeId are skipped, and Distinct uses the ids' own equality.
            List<ITea2NodeId> nodeIds = Parameters.SelectMany(p => p.SourceNodes).OfType<ITea2NodeId>().Distinct().ToList();
            var written = new List<IParameter>();
            var errors = new List<ParameterException>();
            var nodeProgress = new Dictionary<string, int>();
            for (int i = 0; i < nodeIds.Count && !thread.IsCancelRequested; i++)
            {
                ITea2NodeId nodeId = nodeIds[i];
                int nodeErrors = 0;
                // Every Tea2 parameter that names this node as a source is written to it, so a
                // parameter from three nodes is written three times.
                foreach (Tea2Parameter parameter in Parameters.OfType<Tea2Parameter>().Where(p => p.SourceNodes.Contains(nodeId)))
                {
                    try
                    {
                        Tea2Parameters.Write(service, comProps, nodeId.Mid, parameter, Fingerprint);
                        // A parameter is listed once, as soon as any node accepts it, even when
                        // another node rejects it.
                        if (!written.Contains(parameter))
                        {
                            written.Add(parameter);
                        }
                    }
                    catch (Exception e)
                    {
                        errors.Add(new ParameterNodeException(parameter.Id, nodeId, e));
                        nodeErrors++;
                        if (properties.AbortNodeOnFirstFailure)
                        {
                            break;
                        }
                    }
                }

                // A node is marked 100 once its parameters were tried, whether or not any failed;
                // the key is the id's string form.
                nodeProgress[nodeId.ToString()] = 100;
                if (properties.AbortOnNodeError && nodeErrors > 0)
                {
                    break;
                }

                // Each report gets a copy of the dictionary, so handlers do not see later changes;
                // it grows by one node per report.
                ProgressChanged?.Invoke(this, new VehicleParameterUpdateProgressChangedArgs((i + 1) * 100 / nodeIds.Count, userState, new Dictionary<string, int>(nodeProgress)));
            }

            // Every node id found is mapped to 0, including nodes never reached because of
            // cancellation or an abort.
            return new VehicleParameterUpdateResults(written, errors, nodeIds.ToDictionary(id => (INodeId)id, id => 0));
        }
    }
}
