using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    /// <summary>
    /// Represents the results of the execution of a command using the power state control functionality.
    /// </summary>
    public interface IVehiclePowerStateControlResults : IResults, IEnumerable<Torronix.ApciPlus.Architecture.Results.IParameterControlResult>
    {
        /// <summary>
        /// Gets the control result.
        /// </summary>
        Torronix.ApciPlus.Architecture.Results.IParameterControlResult ControlResult { get; }
    }
}
