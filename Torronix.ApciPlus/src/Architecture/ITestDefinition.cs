using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// Full description of one test: its texts, execution type, and the value records for input,
    /// output and async output. DataDefinitionTexts exposes text ids so that translations can be
    /// filled in place afterwards.
    /// </summary>
    public interface ITestDefinition
    {
        string TestCode { get; }
        ITextPropertyValue Caption { get; }
        ITextPropertyValue Definition { get; }
        ExecutionType ExecutionType { get; }
        IValueRecord InputDataDefinition { get; }
        IValueRecord OutputDataDefinition { get; }
        IValueRecord AsyncOutputDataDefinition { get; }
        bool IsAutomaticStop { get; }

        // Key is the status code from the node, value is the caption text
        Dictionary<byte, ITextPropertyValue> EcuSpecificExecutionStatusValues { get; }

        // This is the list of DataDefinitionTexts, inside of them there are their respective ids.
        // This allows for direct access into the tests for populating them with translated captions.
        List<ITextPropertyValue> DataDefinitionTexts { get; }

        /// <summary>
        /// Returns true if this test definition has its texts translated.
        /// </summary>
        bool AreTextsTranslated { get; }
    }
}
