/*
 * Stops or resumes the broadcast messages of Tea2 (J1587) nodes. The nodes whose broadcast was
 * changed are the result; a node that refused is kept in its errors and the others are still
 * changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.BroadcastControl;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Tea2
{
    /// <summary>
    /// Execute runs Run on the caller's thread. ExecuteAsync runs the same Run on the command
    /// thread and passes its results, error and cancelled flag to AsyncOpCompleted. Both paths
    /// raise ProgressChanged once per Tea2 node.
    /// </summary>
    public class BroadcastControl : IBroadcastControl
    {
        private readonly CommandThread thread = new CommandThread("Tea2 broadcast control");

        public BroadcastControl(IConnection connection, IEnumerable<Tea2Node> nodes)
        {
            Connection = connection;
            // The nodes are copied into a new list, so later changes to the sequence the caller
            // passed in do not reach the command. Callers can still edit Nodes before running.
            Nodes = new List<INode>(nodes);
            Priority = CommandThread.LowestPriority;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<INode> Nodes { get; }

        /// <summary>
        /// This defaults to false, so a command on which it is never set disables broadcast.
        /// </summary>
        public bool EnableBroadcast { get; set; }

        public event BroadcastControlAsyncCompletedEvent AsyncOpCompleted;

        public event BroadcastControlProgressChangedEvent ProgressChanged;

        public IBroadcastControlResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new BroadcastControlAsyncCompletedEventArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IBroadcastControlResults Run(object userState)
        {
            // Throws InvalidOperationException when Connection is null, before any node is
            // touched.
            IApciService service = CommandService.Get(Connection, this);
            ApciDef.ComProps comProps = CommandService.GetComProps(Connection);
            var changed = new List<INode>();
            var errors = new List<Exception>();
            // Nodes that are not ITea2Node are dropped here and do not count toward the progress
            // percentage.
            List<ITea2Node> nodes = Nodes.OfType<ITea2Node>().ToList();
            // Cancellation is checked only between nodes, so a node already being changed
            // finishes. A cancelled run still returns the nodes changed up to that point.
            for (int i = 0; i < nodes.Count && !thread.IsCancelRequested; i++)
            {
                try
                {
                    if (EnableBroadcast)
                    {
                        service.EnableBroadcast(nodes[i].Mid, comProps);
                    }
                    else
                    {
                        service.DisableBroadcast(nodes[i].Mid, comProps);
                    }

                    // A node is listed as changed only when the enable or disable call returned
                    // without throwing.
                    changed.Add(nodes[i]);
                }
                catch (Exception e)
                {
                    // A failing node is recorded and the loop goes on with the next one, so one
                    // refusal does not stop the others.
                    errors.Add(e);
                }

                // Integer percentage, reported after each node whether it succeeded or failed:
                // with 3 nodes the reports are 33, 66 and 100. With no nodes the loop never runs,
                // so there is no division by zero.
                ProgressChanged?.Invoke(this, new BroadcastControlProgressChangedEventArgs((i + 1) * 100 / nodes.Count, userState));
            }

            return new BroadcastControlResults(EnableBroadcast, changed, errors);
        }
    }

    public class BroadcastControlResults : IBroadcastControlResults
    {
        private readonly List<INode> nodes;
        private readonly List<Exception> errors;

        public BroadcastControlResults(bool enableBroadcast, IEnumerable<INode> nodes, IEnumerable<Exception> errors)
        {
            EnableBroadcast = enableBroadcast;
            // Both sequences are copied, so the results do not change with the lists that Run
            // built.
            this.nodes = new List<INode>(nodes);
            this.errors = new List<Exception>(errors);
        }

        public bool EnableBroadcast { get; }

        public int Count => nodes.Count;

        public INode this[int index] => nodes[index];

        public ReadOnlyCollection<Exception> Errors => errors.AsReadOnly();

        /// <summary>
        /// Only the errors are cleared; the list of changed nodes stays as it is.
        /// </summary>
        public void ClearErrors()
        {
            errors.Clear();
        }

        /// <summary>
        /// Broadcast is a state of the nodes, not data of the vehicle: nothing to fill.
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
        }

        public IEnumerator<INode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
