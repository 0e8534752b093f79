/*
 * The Tea2Plus parameter update: writes the parameters added per node into their nodes, one node
 * after the other (see ParameterWriter), and reports per node what was written and how often the
 * node was reset. With AbortOnNodeError in the properties a node that fails ends the update.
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
using Torronix.ApciPlus.Tea2Plus.Results;

namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    /// <summary>
    /// Collects node and parameter pairs, then Run groups them by node and writes each group
    /// through its own ParameterWriter, one node after another. Execute runs Run on the caller's
    /// thread, while ExecuteAsync runs it on the command thread and reports through
    /// AsyncOpCompleted. The result holds one UpdateNode per node that was reached, together with
    /// every parameter error.
    /// </summary>
    public class Tea2PlusParameterUpdate : IParameterUpdate
    {
        /// <summary>
        /// Only ExecuteAsync and CancelAsync use this thread. Run checks its cancel flag, so a
        /// cancelled update stops before the next node.
        /// </summary>
        private readonly CommandThread thread = new CommandThread("Tea2Plus parameter update");

        public Tea2PlusParameterUpdate()
        {
            Priority = CommandThread.LowestPriority;
            Properties = new Tea2PlusParameterUpdateProperties();
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        /// <summary>
        /// The same node may appear in many pairs. Run gathers them with GroupBy, so the node
        /// objects' equality decides which pairs share a node.
        /// </summary>
        public IList<KeyValuePair<INode, IParameter>> Parameters { get; } = new List<KeyValuePair<INode, IParameter>>();

        public IParameterUpdateProperties Properties { get; set; }

        public IFingerprint Fingerprint { get; set; }

        /// <summary>
        /// Resets the nodes with a key-off reset instead of a hard reset after writing.
        /// </summary>
        public bool UseEcuKeyOffOnReset { get; set; }

        public event ParameterUpdateAsyncCompletedEvent AsyncOpCompleted;

        public event ParameterUpdateProgressChangedEvent ProgressChanged;

        public void AddParameter(INode node, IParameter parameter)
        {
            Parameters.Add(new KeyValuePair<INode, IParameter>(node, parameter));
        }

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
            // Run's results, or the exception it threw, reach the callback, which raises
            // AsyncOpCompleted with the same userState that Run passed to each progress event.
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new ParameterUpdateAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IParameterUpdateResults Run(object userState)
        {
            IConnection connection = CommandTasks.Require(Connection, this);
            // A null Properties falls back to the defaults instead of failing on the flag reads
            // below.
            IParameterUpdateProperties properties = Properties ?? new Tea2PlusParameterUpdateProperties();
            var securitySource = DataSources.OfType<ISecuritySource>().FirstOrDefault();
            // GroupBy keeps the order in which each node first appears. For example, the pairs
            // (A,p1), (B,p2), (A,p3) give A with [p1,p3], then B with [p2].
            var nodes = Parameters.GroupBy(p => p.Key).ToList();
            var updatedNodes = new List<UpdateNode>();
            var errors = new List<ParameterNodeException>();
            int ecuResets = 0;
            // Cancellation is checked only before each node, so a node that is already being
            // written is finished.
            for (int i = 0; i < nodes.Count && !thread.IsCancelRequested; i++)
            {
                // A fresh writer per node makes Written, Errors and EcuResets count only this
                // node's work.
                var writer = new ParameterWriter(CommandTasks.GetAppLayer(connection), CommandTasks.GetTesterAddress(connection), securitySource, Fingerprint, UseEcuKeyOffOnReset, Priority);
                try
                {
                    writer.Write(nodes[i].Key, nodes[i].Select(p => p.Value), properties.AbortNodeOnFirstFailure);
                }
                catch (Exception e)
                {
                    // With AbortOnNodeError the exception leaves Run, and the results of the nodes
                    // already written are not returned.
                    if (properties.AbortOnNodeError)
                    {
                        throw;
                    }

                    // Otherwise each of the node's parameters that the writer had not yet written
                    // is recorded as failed, with the exception as its cause.
                    writer.Errors.AddRange(nodes[i].Select(p => p.Value).Except(writer.Written).Select(p => new ParameterNodeException(p.Id, nodes[i].Key.Id, e)));
                }

                updatedNodes.Add(new UpdateNode(nodes[i].Key.Id, writer.Written, writer.EcuResets));
                errors.AddRange(writer.Errors);
                ecuResets += writer.EcuResets;
                // This also stops on errors that the writer collected without throwing. The
                // failing node's results are kept, but no progress event is raised for it.
                if (properties.AbortOnNodeError && writer.Errors.Count > 0)
                {
                    break;
                }

                // Integer percentage: with 3 nodes the events give 33, 66 and 100. ecuResets is
                // the running total over all nodes so far.
                ProgressChanged?.Invoke(this, new ParameterUpdateProgressChangedArgs((i + 1) * 100 / nodes.Count, userState, ecuResets));
            }

            return new ParameterUpdateResults(updatedNodes, errors);
        }
    }
}
