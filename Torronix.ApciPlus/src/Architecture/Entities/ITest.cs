using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// One recorded run of a test, its status and output, and the time it was taken.
  /// </summary>
  public interface ITestRun : ITestStatusAndOutput
  {
    /// <summary>
    /// Gets the OBD II timestamp.
    /// </summary>
    System.DateTime Timestamp { get; }

    /// <summary>
    /// This value is only set if the Test Run is asynchronous, otherwise it is null.
    /// </summary>
    AsyncStartResult AsyncStartResult { get; }
  }

  /// <summary>
  /// Result of OBD Test Run.
  /// </summary>
  public interface ITestStatusAndOutput
  {
    /// <summary>
    /// Status of the run; values from FirstECUSpecific to LastEcuSpecific are defined by the ECU.
    /// </summary>
    TestExecutionStatus Status { get; }

    Architecture.ValueRecord.IValueRecord Output { get; }
  }
}
