/*
 * Declares fault results that can carry errors, as IFault items found by a string doid or by
 * position. The string indexer and Contains take different keys, a doid and a node id.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Contains result from fault request command.
  /// </summary>
  public interface IFaultResults : IResults, ICanHaveErrors, IEnumerable<IFault>
  {
    void Fill(INode node);

    IFault this[String doid] { get; }

    IFault this[int index] { get; }

    Boolean Contains(INodeId nodeId);
  }
}
