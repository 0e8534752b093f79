/*
 * The programming step of a phase: programs the nodes of the phase's specification one after the
 * other (NodeProgrammingTask). With abortOnNodeError the first failing node ends the step;
 * otherwise each node is shielded and the others are still programmed. Every node needs the
 * security data (ISecurityData) of its package. The programming bus speed is the sequence
 * control's (500 kbit/s when it does not care). A node is programmed over DoIP when the sequence
 * control asks for it, the package does not forbid it and the connection's adapter speaks DoIP.
 * Results list every node, those never started as aborted; progress is weighed by each node's
 * estimated time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.DoIP;
using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ProgrammingStepTask : SequentialTaskSet
    {
        private readonly List<NodeProgrammingTask> nodeTasks = new List<NodeProgrammingTask>();
        private readonly List<Tea2PlusNode> nodes = new List<Tea2PlusNode>();
        private readonly List<Tea2PlusSoftwareDownload.Programming> programmings = new List<Tea2PlusSoftwareDownload.Programming>();

        public ProgrammingStepTask(IDiagnosticServices appLayer, ushort sa, ProgrammingSpecification specification, ISequenceControl sequenceControl,
                                   bool abortOnNodeError, Fingerprint writeFingerprint, bool eraseMemoryOnly,
                                   GetKeyForPrimaryBootloaderApproval getKeyForPrimaryBootloaderApproval, ProgrammingManager programmingManager, int priority)
            : base(priority)
        {
            IConnection connection = CommunicationBroker.Instance.GetConnection(appLayer);
            BaudrateIdentifier busSpeed = sequenceControl.ProgrammingBusSpeed == ProgrammingBusSpeed.DontCare
                                              ? BaudrateIdentifier.CAN500000
                                              : ServiceTask.Translate((uint)sequenceControl.ProgrammingBusSpeed);
            foreach (KeyValuePair<INode, IProgrammingPackage> entry in specification.Packages)
            {
                var node = entry.Key as Tea2PlusNode;
                if (node == null)
                {
                    throw new ArgumentException(string.Format("Node {0} is no Tea2Plus node.", entry.Key), nameof(specification));
                }

                var security = entry.Value.SecurityData as ISecurityData;
                if (security == null)
                {
                    throw new ArgumentException(string.Format("The package of node {0} has no security data.", node), nameof(specification));
                }

                bool useDoip = sequenceControl.UseDoipForProgrammingStep && entry.Value.DoipEnabled != false;
                var programming = new Tea2PlusSoftwareDownload.Programming(useDoip ? connection?.Adapter as IDoipAdapter : null, null);
                var task = new NodeProgrammingTask(appLayer, sa, security, node, entry.Value, busSpeed, sequenceControl, writeFingerprint, priority,
                                                   eraseMemoryOnly, new Tea2PlusSoftwareDownload.PreProgramming(), programming,
                                                   getKeyForPrimaryBootloaderApproval, programmingManager);
                nodes.Add(node);
                nodeTasks.Add(task);
                programmings.Add(programming);
                Add(abortOnNodeError ? (ITask)task : new Shield<NodeProgrammingTask>(task));
            }

            Add(new Cliff(this, DisconnectTemporaries));
        }

        /// <summary>
        /// The result of every node; a node whose programming never started is reported aborted.
        /// </summary>
        public IList<SoftwareDownloadNodeResult> GetResult()
        {
            var results = new List<SoftwareDownloadNodeResult>();
            for (int i = 0; i < nodeTasks.Count; i++)
            {
                NodeProgrammingTask task = nodeTasks[i];
                results.Add(task.State == TaskState.Idle && task.Exception == null
                                ? new SoftwareDownloadNodeResult(nodes[i].Id, null, true)
                                : task.GetResult());
            }

            return results;
        }

        public long EstimateTimeMs()
        {
            return nodeTasks.Sum(t => (long)t.EstimateTimeMs());
        }

        public override Progress GetProgress()
        {
            if (State == TaskState.Completed || nodeTasks.Count == 0)
            {
                return new Progress(IsDone() ? 10000 : 0, true);
            }

            double total = 0;
            double done = 0;
            foreach (NodeProgrammingTask task in nodeTasks)
            {
                double weight = Math.Max(1, task.EstimateTimeMs());
                total += weight;
                done += weight * (task.IsDone() ? 100 : task.GetProgress().Percentage) / 100.0;
            }

            return new Progress((int)(10000 * done / total), true);
        }

        /// <summary>
        /// The progress of the nodes that changed since the previous call; null when none did.
        /// </summary>
        public override object PopProgressItems()
        {
            List<ISoftwareDownloadNodeProgress> items = nodeTasks.Select(t => t.PopProgressItems())
                                                                 .OfType<ISoftwareDownloadNodeProgress>()
                                                                 .ToList();
            return items.Count > 0 ? items : null;
        }

        public void DisconnectTemporaries()
        {
            foreach (Tea2PlusSoftwareDownload.Programming programming in programmings)
            {
                programming.DisconnectTemporary();
            }
        }

        public override void Dispose()
        {
            DisconnectTemporaries();
            base.Dispose();
        }
    }
}
