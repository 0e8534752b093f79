/*
 * Translates the diagnostic object group filters of a parameter filter into parameter code
 * filters: each DiagnosticObjectGroupFilter leaf becomes a ParameterCodeFilter holding the codes
 * of its inclusive groups (all groups when it names none) minus the codes of its exclusive groups.
 * The request's other data sources then only need to understand code filters. The given filter is
 * not changed; GetResult is a translated copy (the filter itself when it holds no group filter).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class TranslateGroupFilterTask : DataSourceTask<IFilterExpression<IParameterFilter>>
    {
        private readonly IDiagnosticObjectGroupDataSource source;
        private readonly IFilterExpression<IParameterFilter> filter;

        public TranslateGroupFilterTask(IDiagnosticObjectGroupDataSource source, IFilterExpression<IParameterFilter> filter, int priority)
            : base(priority)
        {
            this.source = source;
            this.filter = filter;
        }

        /// <summary>
        /// True when the filter holds a diagnostic object group filter, that is when this task has
        /// something to translate.
        /// </summary>
        public static bool IsNeeded(IFilterExpression<IParameterFilter> filter)
        {
            return filter != null && filter.Contains(typeof(DiagnosticObjectGroupFilter));
        }

        protected override IFilterExpression<IParameterFilter> Query()
        {
            if (!IsNeeded(filter))
            {
                return filter;
            }

            if (source == null)
            {
                throw new InvalidOperationException("A diagnostic object group filter needs a diagnostic object group data source.");
            }

            return Translate(filter.Clone());
        }

        private IFilterExpression<IParameterFilter> Translate(IFilterExpression<IParameterFilter> expression)
        {
            var single = expression as SingleExpression<IParameterFilter>;
            if (single != null)
            {
                var groupFilter = single.FilterObject as DiagnosticObjectGroupFilter;
                return groupFilter == null
                           ? expression
                           : new SingleExpression<IParameterFilter>(new ParameterCodeFilter(CodesOf(groupFilter)));
            }

            var binary = expression as BinaryExpression<IParameterFilter>;
            if (binary != null)
            {
                binary.ReplaceLeft(Translate(binary.Left));
                binary.ReplaceRight(Translate(binary.Right));
                return binary;
            }

            var unary = expression as UnaryExpression<IParameterFilter>;
            if (unary != null)
            {
                unary.Replace(Translate(unary.Child));
                return unary;
            }

            return expression;
        }

        private List<string> CodesOf(DiagnosticObjectGroupFilter groupFilter)
        {
            DiagnosticObjectGroupCollection inclusive = groupFilter.Inclusive != null && groupFilter.Inclusive.Count > 0
                                                            ? groupFilter.Inclusive
                                                            : source.GetDiagnosticObjectGroups();
            IEnumerable<string> codes = source.GetParameterCodes(inclusive) ?? Enumerable.Empty<string>();
            if (groupFilter.Exclusive != null && groupFilter.Exclusive.Count > 0)
            {
                var excluded = new HashSet<string>(source.GetParameterCodes(groupFilter.Exclusive) ?? Enumerable.Empty<string>());
                codes = codes.Where(c => !excluded.Contains(c));
            }

            return codes.Distinct().ToList();
        }
    }
}
