/*
 * Looks up the codes of the parameters a filter selects in a parameter code source (used when the
 * node-dependent part of a request's filter is asked separately).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ParameterCodesTask : DataSourceTask<List<string>>
    {
        private readonly IParameterCodesSource source;
        private readonly Func<IFilterExpression<IParameterFilter>> filter;

        public ParameterCodesTask(IParameterCodesSource source, Func<IFilterExpression<IParameterFilter>> filter, int priority)
            : base(priority)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            this.filter = filter;
        }

        protected override List<string> Query()
        {
            IFilterExpression<IParameterFilter> currentFilter = filter();
            return currentFilter == null
                       ? new List<string>()
                       : (source.GetParameterCodes(currentFilter) ?? Enumerable.Empty<string>()).Distinct().ToList();
        }
    }
}
