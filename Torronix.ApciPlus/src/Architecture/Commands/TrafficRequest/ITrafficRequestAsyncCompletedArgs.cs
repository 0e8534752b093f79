using System;
using System.Linq;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.TrafficRequest
{
  /// <summary>
  /// Completion report for a traffic request, shaped like the standard async-completed event
  /// arguments.
  /// </summary>
  public interface ITrafficRequestAsyncCompletedArgs
  {
    /// <summary>
    /// The result from the completed request
    /// </summary>
    ITrafficRequestResults TrafficRequestResults { get; }

    /// <summary>
    /// True when the request was cancelled before it finished; the results should then not be
    /// relied on.
    /// </summary>
    bool Cancelled { get; }

    Exception Error { get; }

    object UserState { get; }
  }
}
