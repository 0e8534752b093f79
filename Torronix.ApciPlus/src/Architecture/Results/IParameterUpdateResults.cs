/*
 * Declares per-node outcomes of a parameter update: IUpdateNode items found by position or node
 * id, with update errors exposed as a read-only ParameterNodeException list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Error;

namespace Torronix.ApciPlus.Architecture.Results
{
  public interface IParameterUpdateResults:IResults, ICanHaveErrors, IEnumerable<IUpdateNode>
  {
    IUpdateNode this[int index] { get; }

    IUpdateNode this[INodeId nodeId] { get; }

    bool Contains(INodeId nodeId);

    ReadOnlyCollection<ParameterNodeException> Errors { get; }
  }
}
