/*
 * Abstracts building an IValueRecord from a data definition, either the builder's own or a
 * supplied XML string, and exposes the definition's text property values. Because Texts is typed
 * as List rather than a read-only view, callers can add or remove entries in whatever list it
 * returns.
 */
using Torronix.ApciPlus.Architecture.ValueRecord;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
    public interface IDataDefinitionBuilder
    {
        /// <summary>
        /// Create and return the corresponding value record.
        /// </summary>
        /// <returns>Value record.</returns>
        IValueRecord GetValueRecord();

        /// <summary>
        /// Create and return the value record for the given XML definition.
        /// </summary>
        /// <returns>Value record.</returns>
        IValueRecord GetValueRecord(string xmlDefinition);

        /// <summary>
        /// Texts of the definition.
        /// </summary>
        List<TextPropertyValue> Texts { get; }
    }
}
