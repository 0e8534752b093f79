namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// Current mode of vehicle. 
  /// </summary>
  public interface IVehicleMode
  {
    /// <summary>
    /// Gets a value indicating whether this instance has conflicts.
    /// </summary>
    bool HasConflicts { get; }

    /// <summary>
    /// Gets a value indicating whether this instance has errors.
    /// </summary>
    bool HasErrors { get; }

    /// <summary>
    /// Gets a value indicating whether this instance has value.
    /// </summary>
    bool HasValue { get; }

    /// <summary>
    /// Gets the value.
    /// </summary>
    object Value { get; }
  }
}
