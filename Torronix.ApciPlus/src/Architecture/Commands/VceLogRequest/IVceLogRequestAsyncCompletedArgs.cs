using System;
using System.Linq;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.VceLogRequest
{
  /// <summary>
  /// Completion report for a VCE log request; check Error and Cancelled before reading the results.
  /// </summary>
  public interface IVceLogRequestAsyncCompletedArgs
  {
    /// <summary>
    /// The result from the completed request
    /// </summary>
    IVceLogResults VceLogResults { get; }

    bool Cancelled { get; }

    Exception Error { get; }

    object UserState { get; }
  }
}
