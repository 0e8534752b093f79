/*
 * Looks up global diagnostic data by global-identifier string: units, physical dimensions,
 * enumerations, formulas, diagnostic object groups and caption texts. Several lookups return a
 * numeric caption id instead of text, and GetCaption turns such an id into a string.
 */
using System.Collections.Generic;

using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    public interface IDiagnosticObjectGlobalDataSource
    {
        /// <summary>
        /// These unit values match the IUnit properties: caption, physical dimension, SI factor and
        /// offset, delta decimals and the invert flag.
        /// </summary>
        uint GetUnitCaptionId(string unitGlobalId);
        string GetUnitDefaultCaption(string unitGlobalId);
        string GetUnitPhysicalDimension(string unitGlobalId);
        double GetUnitFactorSiToUnit(string unitGlobalId);
        double GetUnitOffsetSiToUnit(string unitGlobalId);
        int GetUnitDeltaNumberOfDecimals(string unitGlobalId);
        bool GetUnitInvertCalculationSIToUnit(string unitGlobalId);

        uint GetPhysicalDimensionCaptionId(string pdGlobalId);
        string GetPhysicalDimensionDefaultCaption(string pdGlobalId);

        /// <summary>
        /// Enumeration data can be read as a whole through GetEnumValues, or as its size in bytes
        /// and its value count.
        /// </summary>
        byte GetEnumDataSize(string enumGlobalId);
        int GetEnumValuesCount(string enumGlobalId); 
        IEnumerable<IEnumValueData> GetEnumValues(string enumGlobalId);
        IEnumName GetEnumName(string enumGlobalId);

        /// <summary>
        /// Category and expression are returned as strings, matching the string-typed Category and
        /// Expression members of ICompuMethodFormula.
        /// </summary>
        string GetFormulaCategory(string formulaGlobalId); 
        string GetFormulaExpression(string formulaGlobalId); 
        string GetCaption(uint captionId);

        uint GetDiagnosticObjectGroupCaptionId(string diagObjectGroupGlobalId);
        string GetDiagnosticObjectGroupDefaultCaption(string diagObjectGroupGlobalId);
        string GetDiagnosticObjectGroupType(string diagObjectGroupGlobalId);
    }
}
