/*
 * Holds a parameter's policy, presentation, definition and diagnostic object groups; the policy
 * starts from PolicyFlags.Default.
 */
using System;
using Newtonsoft.Json;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Architecture.Entities
{
    [Serializable()]
    internal class ParameterMetadata : IParameterMetadata
    {
        public ParameterMetadata()
        {
            // Policy has a private setter, so only this class can replace this default.
            Policy = new ParameterPolicy(PolicyFlags.Default);
        }

        public ParameterPolicy Policy { get; private set; }
        [JsonProperty]
        public IParameterPresentation Presentation { get; internal set; }
        [JsonProperty]
        public IParameterDefinition Definition { get; internal set; }

        public DiagnosticObjectGroupCollection DiagnosticObjectGroups { get; internal set; }
    }
}
