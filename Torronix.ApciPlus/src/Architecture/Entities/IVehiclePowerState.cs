using System;

namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// Vehicle power state info
  /// </summary>
  public interface IVehiclePowerState
  {
    /// <summary>
    /// Gets a value indicating whether this instance has an error. 
    /// If true, it is not possible to read the state or if the state is reliable.
    /// </summary>
    Boolean HasError { get; }

    /// <summary>
    /// Gets a value indicating whether this instance has value.
    /// </summary>
    Boolean HasValue { get; }

    /// <summary>
    /// Gets the value.
    /// </summary>
    Object Value { get; }

    /// <summary>
    /// Gets a value indicating whether to proceed with the communication or not.
    /// </summary>
    Boolean ReadyToCommunicate { get; }

    /// <summary>
    /// The Rp1210 specification is not suppose to have any information about specific
    /// vehicles or nodes. But because this one is torronix specific, and also need to be
    /// compatible with implementations made by the engineering groups, many of the
    /// implementations are broken in this respect. What happens is that power state
    /// reading will most certainly require communication afterwards and the protocol
    /// layer will respond with ApciFailures if it doesn't get a responding node set.
    /// The logic here will help get this data into protocol.
    /// The ArchitectureAdapter should hold this function until it gets the node from
    /// the protocol.
    /// </summary>
    INodeId RespondingNode { get; }
  }
}
