using System.Collections;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// A base type for the result types returned from target methods.
  /// </summary>
  public interface IResults : IEnumerable
  {
    /// <summary>
    /// Base of all command results; Fill copies the result into the vehicle model.
    /// </summary>
    int Count { get; }

    void Fill(IVehicle vehicle);
  }
}
