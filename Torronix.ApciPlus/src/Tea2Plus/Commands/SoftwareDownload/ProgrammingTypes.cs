/*
 * Small types of a Tea2Plus software download: the specification of one programming phase (node to
 * package), the register of the nodes that entered the programming session (they get reset after
 * programming), the stage a download is in (phase, step and the phase's progress), and the
 * progress and result of programming one node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Statistics;

namespace Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload
{
    /// <summary>
    /// What one programming phase downloads: the package of each node.
    /// </summary>
    public class ProgrammingSpecification : IDisposable
    {
        public IDictionary<INode, IProgrammingPackage> Packages { get; set; } = new Dictionary<INode, IProgrammingPackage>();

        /// <summary>
        /// The packages belong to the download specification the phase was cut from, which
        /// disposes them; nothing is disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The nodes that entered the programming session; they are reset when programming ends.
    /// </summary>
    internal class ProgrammingManager
    {
        private readonly object sync = new object();
        private readonly List<Tea2PlusNode> programmedNodes = new List<Tea2PlusNode>();

        public void AddProgrammedNode(Tea2PlusNode node)
        {
            lock (sync)
            {
                if (node != null && !programmedNodes.Contains(node))
                {
                    programmedNodes.Add(node);
                }
            }
        }

        public IList<Tea2PlusNode> ProgrammedNodes
        {
            get
            {
                lock (sync)
                {
                    return programmedNodes.ToList();
                }
            }
        }
    }

    /// <summary>
    /// Where a download is: its phase, its step, and the phase's progress in basis points.
    /// </summary>
    public class SoftwareDownloadStage : ISoftwareDownloadStage
    {
        public SoftwareDownloadStage(SoftwareDownloadPhase phase, SoftwareDownloadStep step, int phaseBasisPoints)
        {
            Phase = phase;
            Step = step;
            PhaseBasisPoints = phaseBasisPoints;
        }

        public SoftwareDownloadPhase Phase { get; }

        public SoftwareDownloadStep Step { get; }

        public int PhaseBasisPoints { get; }

        public override bool Equals(object obj)
        {
            var other = obj as SoftwareDownloadStage;
            return other != null && other.Phase == Phase && other.Step == Step && other.PhaseBasisPoints == PhaseBasisPoints;
        }

        public override int GetHashCode()
        {
            return ((int)Phase << 24) ^ ((int)Step << 16) ^ PhaseBasisPoints;
        }

        public override string ToString()
        {
            return string.Format("{0}/{1} {2}", Phase, Step, PhaseBasisPoints);
        }
    }

    /// <summary>
    /// The progress of programming one node.
    /// </summary>
    public class SoftwareDownloadNodeProgress : ISoftwareDownloadNodeProgress
    {
        public SoftwareDownloadNodeProgress(INodeId nodeId, int progressPartsPerTenThousand, ISoftwareDownloadDetails details)
            : this(nodeId, progressPartsPerTenThousand, details, null)
        {
        }

        public SoftwareDownloadNodeProgress(INodeId nodeId, int progressPartsPerTenThousand, ISoftwareDownloadDetails details, Exception error)
        {
            NodeId = nodeId;
            ProgressPartsPerTenThousand = progressPartsPerTenThousand;
            Details = details;
            Error = error;
        }

        public INodeId NodeId { get; }

        public Exception Error { get; }

        public int ProgressPercentage => ProgressPartsPerTenThousand / 100;

        public ISoftwareDownloadDetails Details { get; }

        public int ProgressPartsPerTenThousand { get; }
    }

    /// <summary>
    /// The result of programming one node: the error that ended it (null when it succeeded) and
    /// the time its steps took.
    /// </summary>
    public class SoftwareDownloadNodeResult : ISoftwareDownloadNodeResult
    {
        public SoftwareDownloadNodeResult(INodeId nodeId, Exception error)
            : this(nodeId, error, false)
        {
        }

        public SoftwareDownloadNodeResult(INodeId nodeId, Exception error, bool aborted)
        {
            NodeId = nodeId;
            Error = error;
            Aborted = aborted;
        }

        public INodeId NodeId { get; }

        public Exception Error { get; }

        public bool Aborted { get; }

        public ProgrammingStepNodeStatistics Statistics { get; internal set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", NodeId, Error == null ? (Aborted ? "aborted" : "OK") : Error.Message);
        }
    }
}
