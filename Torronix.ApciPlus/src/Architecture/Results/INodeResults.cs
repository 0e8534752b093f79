using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  ///   Contains response from read ECU information command.
  /// </summary>
  public interface INodeResults : IResults, IEnumerable<INode>
  {
    /// <summary>
    /// Nodes found by the node read, which IVehicle.Load takes.
    /// </summary>
    INode this[int index] { get; }
  }
}
