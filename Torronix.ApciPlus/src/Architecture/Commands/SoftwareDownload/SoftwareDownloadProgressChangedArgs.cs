/*
 * Progress event data for a software download. It carries per-node progress, the current stage,
 * and a finer progress figure in parts per ten thousand. Accumulate merges a newer report into
 * this one so that per-node progress from separate image downloads builds up over a whole package;
 * it returns a new instance and leaves both inputs unchanged. Equality compares node progress
 * element by element, along with the stage and the fine progress value.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    public class SoftwareDownloadProgressChangedArgs : ProgressChangedEventArgs, ISoftwareDownloadProgressChangedArgs
    {
        private IList<ISoftwareDownloadNodeProgress> nodeProgress;
        private ISoftwareDownloadStage stage;

        /// <summary>
        /// The base percentage is the basis points divided by 100 using integer division. For
        /// example, 4567 becomes 45, and the remainder survives only in
        /// ProgressPartsPerTenThousand.
        /// </summary>
        internal SoftwareDownloadProgressChangedArgs(IList<ISoftwareDownloadNodeProgress> nodeProgress, int progressBasisPoints, ISoftwareDownloadStage stage, object userState) : base(progressBasisPoints / 100, userState)
        {
            this.ProgressPartsPerTenThousand = progressBasisPoints;
            this.nodeProgress = nodeProgress;
            this.stage = stage;
        }

        public int ProgressPartsPerTenThousand
        {
            get; 
            private set; 
        }

        public IList<ISoftwareDownloadNodeProgress> NodeProgress
        {
            get { return this.nodeProgress; }
        }

        public virtual ISoftwareDownloadStage Stage
        {
            get { return this.stage; }
        }

        /// <summary>
        /// Accumulates the nodeProgress of two instances SoftwareDownloadProgressChangedArgs.
        /// It is used to accumulate the progress of a package consisting of several images, and where the progress of each image
        /// is only reported during the image download.
        /// </summary>
        /// <param name="args">Progress to be accumulated with this progress</param>
        /// <param name="restartNodeProgress">If true, accumulation is made with empty progress NodeProgress. True should be set for the first download of an image, among all  software to be downloaded on a node.</param>
        /// <returns>Accumulated progress</returns>
        public ISoftwareDownloadProgressChangedArgs Accumulate(ISoftwareDownloadProgressChangedArgs args, bool restartNodeProgress = false)
        {
            // Stays null when neither side has node progress, so the result's NodeProgress is then
            // null rather than an empty list.
            List<ISoftwareDownloadNodeProgress> nodeProgressAccumulated = null;

            if (this.nodeProgress != null || args.NodeProgress != null)
            {
                if (this.nodeProgress != null)
                {
                    // Starting from a copy leaves this instance's list untouched. With
                    // restartNodeProgress the earlier entries are dropped and only the increment's
                    // entries follow; if args then has no node progress, the result is an empty
                    // list.
                    nodeProgressAccumulated = restartNodeProgress ? new List<ISoftwareDownloadNodeProgress>() : new List<ISoftwareDownloadNodeProgress>(this.nodeProgress);

                    if (args.NodeProgress != null)
                    {
                        foreach (ISoftwareDownloadNodeProgress nodeProgressIncrement in args.NodeProgress)
                        {
                            // Entries are matched by NodeId. For example, [A:10, B:20] merged with
                            // [B:30, C:5] gives [A:10, B:30, C:5]; with restart it gives [B:30,
                            // C:5].
                            ISoftwareDownloadNodeProgress nodeProgressAccumulatedTemp = nodeProgressAccumulated.FirstOrDefault(
                                n => n.NodeId.Equals(nodeProgressIncrement.NodeId));

                            if (nodeProgressAccumulatedTemp == null)
                            {
                                nodeProgressAccumulated.Add(nodeProgressIncrement);
                            }
                            else
                            {
                                int index = nodeProgressAccumulated.IndexOf(nodeProgressAccumulatedTemp);
                                // Replacing in place keeps each node at its original position. A
                                // node repeated within args ends up with its last entry.
                                nodeProgressAccumulated[index] = nodeProgressIncrement;
                            }
                        }
                    }
                }
                else
                {
                    if (args.NodeProgress != null)
                    {
                        // With no earlier node progress the restart flag has no effect, and the
                        // result is a copy of the increment's list.
                        nodeProgressAccumulated = new List<ISoftwareDownloadNodeProgress>(
                            args.NodeProgress);
                    }
                }
            }

            // The overall progress and stage always come from args, and the result's user state is
            // always null.
            return new SoftwareDownloadProgressChangedArgs(
                nodeProgressAccumulated,
                args.ProgressPartsPerTenThousand,
                args.Stage,
                null);
        }

        public override bool Equals(object other)
        {
            SoftwareDownloadProgressChangedArgs entry = other as SoftwareDownloadProgressChangedArgs;
            if (entry == null)
            {
                return false;
            }

            // Node lists compare with SequenceEqual, so order matters and each element uses its
            // own Equals. The stage comparison handles null on either side.
            return (this.nodeProgress == null ? entry.NodeProgress == null : entry.nodeProgress != null && this.nodeProgress.SequenceEqual(entry.nodeProgress)) &&
                (this.stage == null ? entry.stage == null : this.stage.Equals(entry.stage)) &&
                (this.ProgressPartsPerTenThousand == entry.ProgressPartsPerTenThousand);
        }

        public override int GetHashCode()
        {
            // Sums the three component hashes, using 0 for a null node list or stage.
            return (this.nodeProgress == null ? 0 : this.nodeProgress.Aggregate(0, (h, n) => unchecked(h * 31 + (n == null ? 0 : n.GetHashCode())))) +
                (this.stage == null ? 0 : this.stage.GetHashCode()) + this.ProgressPartsPerTenThousand.GetHashCode();
        }

        int ISoftwareDownloadProgressChangedArgs.ProgressPercentage
        {
            get
            {
                return this.ProgressPercentage;
            }
        }

        object ISoftwareDownloadProgressChangedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
