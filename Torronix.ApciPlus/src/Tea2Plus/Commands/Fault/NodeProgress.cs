/*
 * Adds a percentage to a node status. NodeProgress is abstract, and derived classes supply the
 * node id, the percentage and optionally an error through its internal constructors.
 */
using System;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    public abstract class NodeProgress : NodeStatus
    {
        private readonly int progressPercentage;

        internal NodeProgress(Tea2PlusNodeId nodeId, int progressPercentage)
            : base(nodeId, null)
        {
            // Stored as given with no range check, so values outside 0 to 100 pass through
            // unchanged.
            this.progressPercentage = progressPercentage;
        }

        internal NodeProgress(Tea2PlusNodeId nodeId, int progressPercentage, Exception error)
            : base(nodeId, error)
        {
            this.progressPercentage = progressPercentage;
        }

        /// <summary>
        /// The percentage that hte fault clearing has executed on the node
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                return progressPercentage;
            }
        }
    }
}
