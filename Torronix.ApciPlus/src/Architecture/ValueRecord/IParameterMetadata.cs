using Torronix.ApciPlus.Tea2Plus;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Provides Global Identifiers for a parameter in addition to the data found in IParameterDefinition
    /// </summary>
    public interface IParameterMetadata
    {
        /// <summary>
        /// Gets the policy on which operations this parameter has access to.
        /// </summary>        
        ParameterPolicy Policy { get; }

        /// <summary>
        /// Gets the presentation context of the parameter.
        /// </summary>
        IParameterPresentation Presentation { get; }

        /// <summary>
        /// Gets the value structure of the parameter.
        /// </summary>
        IParameterDefinition Definition { get; }

        /// <summary>
        /// Gets the diagnostic object groups for this parameter.
        /// </summary>
        DiagnosticObjectGroupCollection DiagnosticObjectGroups { get; }
    }
}
