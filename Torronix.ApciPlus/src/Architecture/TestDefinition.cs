/*
 * Describes one test: its code, caption and definition texts, how it executes, the value records
 * for its input, output and async output data, whether it stops on its own, and a byte-keyed table
 * of ECU-specific execution status texts. Both constructors end up in the parameterless one, so
 * that table always exists.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture
{
    [Serializable()]
    internal class TestDefinition : ITestDefinition
    {
        /// <summary>
        /// The full constructor chains here through this(), so both paths start with an empty,
        /// non-null status table.
        /// </summary>
        public TestDefinition()
        {
            EcuSpecificExecutionStatusValues = new Dictionary<byte, ITextPropertyValue>();
        }

        public TestDefinition(string testCode, TextPropertyValue caption, TextPropertyValue definition, bool isAutomaticStop,
            IValueRecord inputDataDefinition, IValueRecord outputDataDefinition, ExecutionType executionType, bool translated)
            : this()
        {
            TestCode = testCode;
            Caption = caption;
            Definition = definition;
            ExecutionType = executionType;
            InputDataDefinition = inputDataDefinition;
            OutputDataDefinition = outputDataDefinition;
            IsAutomaticStop = isAutomaticStop;
            AreTextsTranslated = translated;
        }

        [JsonProperty]

        public string TestCode { get; internal set; }

        /// <summary>
        /// Created with the object and never replaced; DataDefinitionTexts returns this same list,
        /// so callers add texts to it in place.
        /// </summary>
        private List<ITextPropertyValue> dataDefinitionTexts = new List<ITextPropertyValue>();

        public ITextPropertyValue Caption { get; internal set; }

        public ITextPropertyValue Definition { get; internal set; }

        [JsonProperty]

        public ExecutionType ExecutionType { get; internal set; }

        [JsonProperty]

        public IValueRecord InputDataDefinition { get; internal set; }

        [JsonProperty]

        public IValueRecord OutputDataDefinition { get; internal set; }

        /// <summary>
        /// Neither constructor sets this, so it is null until assigned.
        /// </summary>
        public IValueRecord AsyncOutputDataDefinition { get; internal set; }

        [JsonProperty]

        public bool IsAutomaticStop { get; internal set; }

        public Dictionary<byte, ITextPropertyValue> EcuSpecificExecutionStatusValues { get; internal set; }

        public List<ITextPropertyValue> DataDefinitionTexts { get { return dataDefinitionTexts; } }

        public bool AreTextsTranslated { get; internal set; }
    }
}
