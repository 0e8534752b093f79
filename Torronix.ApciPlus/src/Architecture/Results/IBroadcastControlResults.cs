using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
    /// <summary>
    /// Contains a result returned from the BroadcastControl command.
    /// </summary>
    public interface IBroadcastControlResults : IResults, IEnumerable<INode>, ICanHaveErrors
    {
        /// <summary>
        /// Enable or disable broadcast on all nodes.
        /// </summary>
        bool EnableBroadcast { get; }

        /// <summary>
        /// Indexer
        /// </summary>
        INode this[int index] { get; }
    }
}
