/*
 * Fetches the presentations (caption, description, presentation flags) of the parameters a filter
 * selects, keyed by parameter code.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Builds a dictionary of parameter presentations keyed by parameter code. Query calls the
    /// filter delegate anew on each run, passes the filter it gets to the source, and copies the
    /// returned list into the dictionary.
    /// </summary>
    internal class ParameterPresentationTask : DataSourceTask<IDictionary<string, IParameterPresentation>>
    {
        private readonly IParameterPresentationSource source;
        private readonly Func<IFilterExpression<IParameterFilter>> filter;

        public ParameterPresentationTask(IParameterPresentationSource source, Func<IFilterExpression<IParameterFilter>> filter, int priority)
            : base(priority)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            this.filter = filter;
        }

        protected override IDictionary<string, IParameterPresentation> Query()
        {
            var result = new Dictionary<string, IParameterPresentation>();
            // A null filter means there is nothing to ask for.
            IFilterExpression<IParameterFilter> currentFilter = filter();
            if (currentFilter == null)
            {
                return result;
            }

            // A null list from the source gives the empty dictionary, as a null filter does, so
            // Query never returns null.
            IList<IParameterPresentation> presentations = source.GetParameterPresentations(currentFilter);
            if (presentations == null)
            {
                return result;
            }

            foreach (IParameterPresentation presentation in presentations)
            {
                // Null presentations and null codes are skipped. On a duplicate code the first one
                // wins: codes A, B, A give two entries, and A holds the first A.
                if (presentation?.ParameterCode != null && !result.ContainsKey(presentation.ParameterCode))
                {
                    result.Add(presentation.ParameterCode, presentation);
                }
            }

            return result;
        }
    }
}
