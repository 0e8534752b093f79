using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Error;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// A type that contains the results from the parameter read command.
  /// </summary>
  public interface IParameterResults : IResults, ICanHaveErrors, IEnumerable<IParameter>
  {
    /// <summary>
    /// Errors holds per-parameter failures, so a partial read can still fill the node.
    /// </summary>
    void Fill(INode node);

    IParameter this[int index] { get; }

    IParameter this[IParameterId parameterId] { get; }

    bool Contains(IParameterId parameterId);

    ReadOnlyCollection<ParameterException> Errors { get; }

    IParameterContext ParameterContext { get; }
  }
}
