using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Contains the current value for an Input/Output.
  /// </summary>
  public interface IParameterControlResult
  {
    /// <summary>
    /// Current value of an input/output after it has been controlled.
    /// </summary>
    IParameterId InputOutputId { get; }

    IValueRecord CurrentValue { get; }
  }

  /// <summary>
  /// A type that extracts results from external protocol and fills it in.
  /// </summary>
  public interface IParameterControlResults : IResults, IEnumerable<IParameterControlResult>
  {
    void Fill(INode node);

    IParameterControlResult this[int index] { get; }

    IParameterControlResult this[IParameterId inputOutputId] { get; }

    bool Contains(IParameterId inputOutputId);
  }
}
