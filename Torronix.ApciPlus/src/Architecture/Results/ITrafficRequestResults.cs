using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Results
{
  public interface ITrafficRequestResults
  {
    /// <summary>
    /// True when no traffic was seen on the bus.
    /// </summary>
    bool BusQuiet { get; }
    /// <summary>
    /// The result is a dictionary where the index is the MID (key) and the number of CAN- frames that occurred as is the occurrences (value).
    /// This can be used e.g. to generate a chart
    /// </summary>
    Dictionary<Int32, UInt32> MidsWithMessageCount { get; }
  }
}
