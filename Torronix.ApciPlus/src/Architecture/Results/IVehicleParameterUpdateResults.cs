/*
 * Declares vehicle-level parameter update results: updated parameters found by position or id,
 * parameter errors, and NodeEcuResets, which maps node ids to reset counts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Error;

namespace Torronix.ApciPlus.Architecture.Results
{
  public interface IVehicleParameterUpdateResults:IResults, ICanHaveErrors, IEnumerable<IParameter>
  {
    IParameter this[int index] { get; }

    IParameter this[IParameterId parameterId] { get; }

    bool Contains(IParameterId parameterId);

    ReadOnlyCollection<ParameterException> Errors { get; }

    Dictionary<INodeId, int> NodeEcuResets { get; }
  }
}
