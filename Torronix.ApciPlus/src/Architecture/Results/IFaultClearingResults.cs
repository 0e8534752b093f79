using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Contains result returned from fault clearing command.
  /// </summary>
  public interface IFaultClearingResults : IResults, IEnumerable<IFaultClearingResult>
  {
    /// <summary>
    /// Lookup by position or by node; check Contains first for a node that may be missing.
    /// </summary>
    IFaultClearingResult this[int index] { get; }

    IFaultClearingResult this[INodeId nodeId] { get; }

    bool Contains(INodeId nodeId);
  }
}
