using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represent a collection of parameter relations.
    /// </summary>
    public interface IRelationsResult
    {
        /// <summary>
        /// Gets all the parameter codes for the requested parameters.
        /// </summary>
        IList<string> RequestedParameterCodes { get; }
        /// <summary>
        /// Gets the parameter codes of the related parameters.
        /// </summary>
        IList<string> RelatedParameterCodes { get; }
        /// <summary>
        /// Gets the relations between requested and related parameters.
        /// </summary>
        /// <example>
        /// In the example a relation with RelationCoding equal to 2 yields that the reading of parameter 111 (RelatedParameterCodes[1]) will also be repeated 66ms after
        /// reading requested parameter AAA (RequestedParameterCodes[0]).
        /// </example>
        IList<Relation> Relations { get; }
    }
}
