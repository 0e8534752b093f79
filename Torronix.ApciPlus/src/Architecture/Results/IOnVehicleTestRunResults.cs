using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Contains the value for a test run.
  /// </summary>
  public interface IOnVehicleTestRunResult
  {
    /// <summary>
    /// AsyncStartResult is filled only when the test ran asynchronously.
    /// </summary>
    IOnVehicleTestId Id { get; }

    TestExecutionStatus TestExecutionStatus { get; }

    IValueRecord Output { get; }

    AsyncStartResult AsyncStartResult { get; }
  }

  /// <summary>
  /// Contains results from run test request command.
  /// </summary>
  public interface IOnVehicleTestRunResults : IResults, IEnumerable<IOnVehicleTestRunResult>
  {
    /// <summary>
    /// Copies the run results into the matching tests on the node.
    /// </summary>
    void Fill(INode node);

    IOnVehicleTestRunResult this[int index] { get; }

    IOnVehicleTestRunResult this[IOnVehicleTestId testId] { get; }

    Boolean Contains(IOnVehicleTestId testId);
  }
}
