using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Describes the presentation context for a parameter
    /// </summary>    
    public interface IParameterPresentation
    {
        /// <summary>
        /// Gets the caption text property of the parameter including language and property id information.
        /// </summary>
        ITextPropertyValue Caption { get; }

        /// <summary>
        /// Gets the description text property of the parameter including language and property id's.
        /// </summary>
        ITextPropertyValue Description { get; }
       
        /// <summary>
        /// Gets the global Identifier of this parameter, unique within APCIdb.
        /// </summary>
        string ParameterCode { get; }

        /// <summary>
        /// Gets the flags indication how the parameter is supposed to be handled in the user interface.
        /// <remarks>Intended for the user interface, but should be ignored by the diagnostic server. The diagnostic server must not warn the user about challenging measurement systems (failing on metric quantities for instance)</remarks>
        /// </summary>
        PresentationFlags Flags { get; }

        /// <summary>
        /// Creates a clone of the IParameterPresentation
        /// </summary>
        IParameterPresentation Clone();
    }
}
