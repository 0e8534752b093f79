/*
 * Clears all faults (DTC group FFFFFF) of the nodes set on the command, one node after the other
 * with physical ClearDiagnosticInformation requests. A node that refuses is reported with its
 * negative response and the other nodes are still cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    /// <summary>
    /// Run sends one physical ClearDiagnosticInformation per stored node. Execute runs it on the
    /// caller's thread. ExecuteAsync runs it on the command thread and passes Run's results, error
    /// and cancel state to AsyncOpCompleted along with the caller's userState.
    /// </summary>
    public class Tea2PlusFaultClearing : IFaultClearing
    {
        /// <summary>
        /// The DTC group that stands for all DTCs.
        /// </summary>
        internal static readonly Dtc AllGroups = new Dtc(0xFF, 0xFF, 0xFF);

        private static readonly DoubleLog log = new DoubleLog(typeof(Tea2PlusFaultClearing));
        private readonly CommandThread thread = new CommandThread("Tea2Plus fault clearing");
        /// <summary>
        /// Nodes to clear, in the order given. SetNode and SetNodes replace the whole list and drop
        /// null entries but keep duplicates, so a node listed twice is cleared twice.
        /// </summary>
        private readonly List<INode> nodes = new List<INode>();

        public Tea2PlusFaultClearing()
        {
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
            nodes.Clear();
            if (node != null)
            {
                nodes.Add(node);
            }
        }

        public void SetNodes(IList<INode> nodes)
        {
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
            IConnection connection = CommandTasks.Require(Connection, this);
            // Connection is checked first, so a missing connection is reported before an empty
            // node list. An empty list throws here instead of returning empty results.
            if (nodes.Count == 0)
            {
                throw new InvalidOperationException("The fault clearing has no node.");
            }

            IDiagnosticServices appLayer = CommandTasks.GetAppLayer(connection);
            ushort sa = CommandTasks.GetTesterAddress(connection);
            var results = new List<FaultClearingResult>();
            // The cancel flag is read only between nodes, so a clear already sent is never
            // interrupted. Nodes not reached after a cancel get no result at all.
            for (int i = 0; i < nodes.Count && !thread.IsCancelRequested; i++)
            {
                // The id is cast to ITea2PlusNodeId outside the try, so a node with another id
                // type throws InvalidCastException and ends the whole run. Otherwise a new
                // Tea2PlusNodeId is built from the physical address for the result and progress.
                var nodeId = new Tea2PlusNodeId(((ITea2PlusNodeId)nodes[i].Id).PhysicalAddress);
                Exception error = null;
                try
                {
                    CommandTasks.Run(new ClearDiagnosticInformationTask(appLayer, sa, nodeId.PhysicalAddress, TAType.Physical, AllGroups, Priority));
                }
                catch (Exception e)
                {
                    // The exception is logged and kept as this node's error instead of being
                    // rethrown, so the loop goes on to the next node.
                    error = log.Both.Error(e);
                }

                results.Add(CreateResult(nodeId, error));
                // Integer division gives the overall share. For example, with 3 nodes it reports
                // 33, 66 and then 100, and the last node reported always gives 100.
                int percentage = (i + 1) * 100 / nodes.Count;
                // Each report carries only the node just handled, marked at 100 with its error or
                // null, while percentage above tracks the whole run.
                var progress = new List<IFaultClearingProgress> { new FaultClearingProgress(nodeId, 100, error) };
                ProgressChanged?.Invoke(this, new FaultClearingProgressChangedArgs(progress, percentage, userState));
            }

            return new FaultClearingResults(results);
        }

        /// <summary>
        /// The result of one node; a negative response is kept with it.
        /// </summary>
        internal static FaultClearingResult CreateResult(Tea2PlusNodeId nodeId, Exception error)
        {
            // Tea2PlusVehicleFaultClearing also uses this method. A negative response is copied
            // into NegativeResponses so callers can read it there, while any other exception stays
            // only as the result's error.
            var result = new FaultClearingResult(nodeId, error);
            if (error is Iso14229NegativeResponseException negativeResponse)
            {
                result.NegativeResponses = new Iso14229NegativeResponseExceptions { negativeResponse };
            }

            return result;
        }
    }
}
