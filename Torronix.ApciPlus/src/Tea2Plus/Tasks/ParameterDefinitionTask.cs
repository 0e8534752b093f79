/*
 * Fetches the metadata (definition, presentation, policy and, on request, diagnostic object
 * groups) of the parameters a filter selects, keyed by parameter code. The filter is taken when
 * the task runs, so it may come from an earlier task (a translated group filter, looked-up codes).
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ParameterDefinitionTask : DataSourceTask<IDictionary<string, IParameterMetadata>>
    {
        private readonly IParameterMetadataSource source;
        private readonly Func<IFilterExpression<IParameterFilter>> filter;
        private readonly bool includeDiagnosticObjectGroups;
        private readonly bool includeTranslatedTexts;
        private readonly IVehicle vehicle;

        public ParameterDefinitionTask(IParameterMetadataSource source, Func<IFilterExpression<IParameterFilter>> filter,
                                       bool includeDiagnosticObjectGroups, bool includeTranslatedTexts, IVehicle vehicle, int priority)
            : base(priority)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            this.filter = filter;
            this.includeDiagnosticObjectGroups = includeDiagnosticObjectGroups;
            this.includeTranslatedTexts = includeTranslatedTexts;
            this.vehicle = vehicle;
        }

        protected override IDictionary<string, IParameterMetadata> Query()
        {
            var result = new Dictionary<string, IParameterMetadata>();
            // A null filter means there is nothing to ask for.
            IFilterExpression<IParameterFilter> currentFilter = filter();
            if (currentFilter == null)
            {
                return result;
            }

            IList<IParameterMetadata> metadatas = source.GetParameterMetadata(currentFilter, includeDiagnosticObjectGroups, includeTranslatedTexts, vehicle);
            if (metadatas == null)
            {
                return result;
            }

            foreach (IParameterMetadata metadata in metadatas)
            {
                string code = CodeOf(metadata);
                // The first metadata of a code wins; a definition without a code cannot be used.
                if (code != null && !result.ContainsKey(code))
                {
                    result.Add(code, metadata);
                }
            }

            return result;
        }

        internal static string CodeOf(IParameterMetadata metadata)
        {
            return metadata?.Definition?.ParameterCode ?? metadata?.Presentation?.ParameterCode;
        }
    }
}
