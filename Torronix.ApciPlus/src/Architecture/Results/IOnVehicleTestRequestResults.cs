/*
 * Declares the test definitions returned by a test request, found by IOnVehicleTestId or by
 * position. Fill hands them to a node, and INode also has a Fill that takes these results.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Contains result from read test request command.
  /// </summary>
  public interface IOnVehicleTestRequestResults : IResults, IEnumerable<IOnVehicleTestDefinition>
  {
    void Fill(INode node);

    IOnVehicleTestDefinition this[int index] { get; }

    IOnVehicleTestDefinition this[IOnVehicleTestId testId] { get; }

    Boolean Contains(IOnVehicleTestId testId);
  }
}
