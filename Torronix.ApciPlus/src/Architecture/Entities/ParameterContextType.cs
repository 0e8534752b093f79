namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// Scope of a parameter context.
  /// This enum is depricated, as it makes it hard to do validation when a parameter is
  /// part of both a vehicle and node context (from one or more nodes). We should only
  /// create and store "node context", and make function for recreating a "vehicle
  /// context" if we need it from a node context.
  /// </summary>
  public enum ParameterContextType
  {
    /// <summary>
    /// Default value, for a context whose type was never set.
    /// </summary>
    NotSet,

    /// <summary>
    /// The context contains all vehicle parameters
    /// </summary>
    Vehicle,

    /// <summary>
    /// The context contains a specific node's parameters
    /// </summary>
    Node,

    /// <summary>
    /// Other name of NotSet.
    /// </summary>
    Unspecified = NotSet,
  }
}
