/*
 * Clears the faults of Tea2 (J1587) nodes: those set on the fault clearing, or every node on the
 * bus for the vehicle fault clearing. Each node gets a result, with the error of a node that could
 * not be cleared; the other nodes are still cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Tea2
{
    public class Tea2FaultClearing : IFaultClearing
    {
        private readonly CommandThread thread = new CommandThread("Tea2 fault clearing");
        /// <summary>
        /// Holds the nodes last given to SetNode or SetNodes, in their order; Run addresses only
        /// those that are ITea2Node.
        /// </summary>
        private readonly List<INode> nodes = new List<INode>();

        public Tea2FaultClearing(IConnection connection)
        {
            Connection = connection;
            Priority = CommandThread.LowestPriority;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IFaultFilter Filter { get; set; }

        public event FaultClearingAsyncCompletedEvent AsyncOpCompleted;

        public event FaultClearingProgressChangedEvent ProgressChanged;

        public void SetNode(INode node)
        {
            // A single node replaces the whole list; a null node leaves the list empty, because
            // SetNodes drops nulls.
            SetNodes(new List<INode> { node });
        }

        public void SetNodes(IList<INode> nodes)
        {
            // Clearing first makes every call a replacement rather than an append, and the list
            // never holds null.
            this.nodes.Clear();
            this.nodes.AddRange(nodes.Where(n => n != null));
        }

        public IFaultClearingResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new FaultClearingAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IFaultClearingResults Run(object userState)
        {
            IApciService service = CommandService.Get(Connection, this);
            // Nodes that are not Tea2 nodes are dropped here without a result; a node given twice
            // is cleared twice and gets two results.
            byte[] mids = nodes.OfType<ITea2Node>().Select(n => n.Mid).ToArray();
            return Clear(service, CommandService.GetComProps(Connection), mids, thread,
                         percentage => ProgressChanged?.Invoke(this, new FaultClearingProgressChangedArgs(null, percentage, userState)));
        }

        /// <summary>
        /// Clear is shared by the node and vehicle fault clearing. It clears the MIDs in order and
        /// checks for cancellation before each one, so a cancelled run returns the results of the
        /// nodes done so far. A failing node does not stop the loop; its exception is kept in that
        /// node's result.
        /// </summary>
        internal static Tea2FaultClearingResults Clear(IApciService service, ApciDef.ComProps comProps, byte[] mids, CommandThread thread, Action<int> report)
        {
            var results = new List<Tea2FaultClearingResult>();
            // With no MIDs the body never runs, so nothing is reported, the division by
            // mids.Length is never reached, and the results are empty.
            for (int i = 0; i < mids.Length && !thread.IsCancelRequested; i++)
            {
                Exception error = null;
                try
                {
                    service.ClearFaultCodes(mids[i], comProps);
                }
                catch (Exception e)
                {
                    error = e;
                }

                results.Add(new Tea2FaultClearingResult(new Tea2NodeId(mids[i]), error));
                // Integer percentage after each node: with 3 MIDs the reports are 33, 66 and 100,
                // and the last node always gives 100.
                report((i + 1) * 100 / mids.Length);
            }

            return new Tea2FaultClearingResults(results);
        }
    }

    public class Tea2VehicleFaultClearing : IVehicleFaultClearing
    {
        private readonly CommandThread thread = new CommandThread("Tea2 vehicle fault clearing");

        public Tea2VehicleFaultClearing(IConnection connection)
        {
            Connection = connection;
            Priority = CommandThread.LowestPriority;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IFaultFilter Filter { get; set; }

        public event VehicleFaultClearingAsyncCompletedEvent AsyncOpCompleted;

        public event VehicleFaultClearingProgressChangedEvent ProgressChanged;

        public IFaultClearingResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState = null)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new VehicleFaultClearingAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IFaultClearingResults Run(object userState)
        {
            IApciService service = CommandService.Get(Connection, this);
            ApciDef.ComProps comProps = CommandService.GetComProps(Connection);
            // Every MID the driver reports is cleared; a null answer from GetAllMids is treated as
            // an empty bus and gives empty results.
            byte[] mids = (service.GetAllMids(comProps, null, null) ?? new ApciDef.MidInfo[0]).Select(m => m.mid).ToArray();
            return Tea2FaultClearing.Clear(service, comProps, mids, thread,
                                           percentage => ProgressChanged?.Invoke(this, new VehicleFaultClearingProgressChangedArgs(percentage, userState)));
        }
    }

    /// <summary>
    /// The clearing of one node: without error when its faults were cleared.
    /// </summary>
    public class Tea2FaultClearingResult : IFaultClearingResult
    {
        public Tea2FaultClearingResult(ITea2NodeId nodeId, Exception error)
        {
            NodeId = nodeId;
            Error = error;
        }

        public ITea2NodeId NodeId { get; }

        public Exception Error { get; }
    }

    public class Tea2FaultClearingResults : IFaultClearingResults
    {
        /// <summary>
        /// The constructor copies the sequence, so later changes to the caller's collection do not
        /// alter these results.
        /// </summary>
        private readonly List<Tea2FaultClearingResult> results;

        public Tea2FaultClearingResults(IEnumerable<Tea2FaultClearingResult> results)
        {
            this.results = new List<Tea2FaultClearingResult>(results);
        }

        public int Count => results.Count;

        public IFaultClearingResult this[int index] => results[index];

        /// <summary>
        /// Returns the first result whose node id equals the given one, or null when none does;
        /// static Equals also copes with a null id.
        /// </summary>
        public IFaultClearingResult this[INodeId nodeId] => results.FirstOrDefault(r => Equals(r.NodeId, nodeId));

        public bool Contains(INodeId nodeId)
        {
            return results.Any(r => Equals(r.NodeId, nodeId));
        }

        /// <summary>
        /// Removes the faults of the cleared nodes from the vehicle.
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
            // Only nodes cleared without error lose their faults; a failed node keeps its faults
            // in the vehicle.
            foreach (Tea2FaultClearingResult result in results.Where(r => r.Error == null))
            {
                // ToList takes a snapshot, so removing from vehicle.Faults does not change the
                // collection being enumerated; only faults of the concrete Fault type are matched.
                foreach (Fault fault in vehicle.Faults.OfType<Fault>().Where(f => Equals(f.NodeId, result.NodeId)).ToList())
                {
                    vehicle.Faults.Remove(fault);
                }

                // The node's own fault list is emptied too; a cleared node that is not in the
                // vehicle is skipped by the null-conditional.
                vehicle.Nodes.FirstOrDefault(n => Equals(n.Id, result.NodeId))?.Faults.Clear();
            }
        }

        public IEnumerator<IFaultClearingResult> GetEnumerator()
        {
            return results.Cast<IFaultClearingResult>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
