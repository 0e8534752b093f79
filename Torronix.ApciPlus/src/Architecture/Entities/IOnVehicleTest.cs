using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Entities
{
  //THis interface is visible only for old tools that buiild IL to access it directly
  public interface IOnVehicleTest
  {
    /// <summary>
    /// Definition of the test; IsTestExecuted and TestRuns describe what happened when it ran.
    /// </summary>
    IOnVehicleTestDefinition Test { get; }

    Boolean IsTestExecuted { get; }

    IList<ITestRun> TestRuns { get; }
  }
}
