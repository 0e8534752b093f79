/*
 * Declares fault count results as IFaultCount items found by position or node id, with Contains to
 * test for a node. Fill pushes them into one node, and INode has a matching Fill that takes these
 * results.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Contains result returned from fault count command.
  /// </summary>
  public interface IFaultCountResults : IResults, IEnumerable<IFaultCount>
  {
    void Fill(INode node);

    IFaultCount this[INodeId nodeId] { get; }

    IFaultCount this[int index] { get; }

    bool Contains(INodeId nodeId);
  }
}
