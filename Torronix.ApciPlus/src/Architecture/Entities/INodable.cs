namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// Classes like faults and parameters that are attached to node are considered nodable
  /// </summary>
  public interface INodable
  {
    /// <summary>
    /// Lets results such as faults and parameters be grouped by the node they came from.
    /// </summary>
    INodeId NodeId { get; }
  }
}
