namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Indicates if an (synchronous or asynchronous) OnVehicleTest has been completed
  /// (following the protocol's success criteria) or if it has been stopped externally,
  /// e.g. In response to reception of a Stop OnVehicleTest Message.
  /// </summary>
  public enum TestExecutionStatus
  {
    /// <summary>
    /// The routine ended completely up to the number provided in the routineExitOption.
    /// The success criteria defined for the failsafe routine are fulfilled.
    /// </summary>
    CompletedNormally = 0x00,
    /// <summary>
    /// The failsafe routine was stopped before the described main action has been
    /// completed and provided results.
    /// </summary>
    StoppedBeforeCompleted = 0x01,
    /// <summary>
    /// Only returned from ECU:s
    /// </summary>
    FirstECUSpecific = 0x8,
    /// <summary>
    /// Only returned from ECU:s
    /// </summary>
    LastEcuSpecific = 0x7F,

    /// <summary>
    /// Other name of CompletedNormally.
    /// </summary>
    Ok = CompletedNormally,
  }
}
