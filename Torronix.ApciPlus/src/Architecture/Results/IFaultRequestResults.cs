/*
 * Declares fault request results as IFaultRequestResult items found by position or by node id,
 * with Contains testing whether a node is present.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Contains result from fault request command.
  /// </summary>
  public interface IFaultRequestResults : IResults, IEnumerable<IFaultRequestResult>
  {
    IFaultRequestResult this[int index] { get; }

    IFaultRequestResult this[INodeId nodeId] { get; }

    bool Contains(INodeId nodeId);
  }
}
