using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// NotUsed is -1, outside the normal range, so code that relies on the order must leave it out.
  /// </summary>
  public enum RoutineImplementationMethod
  {
    /// <summary>
    /// Routine for this OnVehicleTest is not supported.
    /// </summary>
    NotSupported,
    /// <summary>
    /// Routine for this OnVehicleTest is implemented synchronously.
    /// </summary>
    Synchronous,
    /// <summary>
    /// Routine for this OnVehicleTest is implemented asynchronously with automatic stop.
    /// </summary>
    AsyncAutoStop,
    /// <summary>
    /// Routine for this OnVehicleTest is implemented asynchronously with manual stop.
    /// </summary>
    AsyncManualStop,
    /// <summary>
    /// Routine for this OnVehicleTest is not possible to select, only included in order to
    /// be consistent with the other existing routine implementation methods. The need for this
    /// value might disappear when ApciPlus is more tailored for higher language as it only
    /// relates to the automatic creation of some GUI details that developers of new languages
    /// can do manually.
    /// </summary>
    NotUsed= -1,

    /// <summary>
    /// Other name of Synchronous: the routine completes with its start.
    /// </summary>
    Immediate = Synchronous,
  }
}
