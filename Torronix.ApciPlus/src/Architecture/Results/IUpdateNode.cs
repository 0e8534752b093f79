/*
 * Declares one node's update outcome: its node id, the updated parameters and its ECU reset count.
 */
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  public interface IUpdateNode:INodable
  {
    ReadOnlyCollection<IParameter> Parameters { get; }
    int EcuResets { get; }
  }
}
