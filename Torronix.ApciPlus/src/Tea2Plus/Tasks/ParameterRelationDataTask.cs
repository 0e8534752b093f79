/*
 * Fetches the min/max relations between the parameters a filter selects and the parameters
 * related to them. Until the task has completed GetResult is an empty result (no relations, no
 * related codes), so callers can always read it.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ParameterRelationDataTask : DataSourceTask<IRelationsResult>
    {
        private readonly IMinMaxParameterSource source;
        private readonly Func<IFilterExpression<IParameterFilter>> filter;
        private readonly IVehicle vehicle;

        public ParameterRelationDataTask(IMinMaxParameterSource source, Func<IFilterExpression<IParameterFilter>> filter, IVehicle vehicle, int priority)
            : base(priority)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            this.filter = filter;
            this.vehicle = vehicle;
        }

        protected override IRelationsResult Query()
        {
            IFilterExpression<IParameterFilter> currentFilter = filter();
            return currentFilter == null
                       ? new RelationsResult(null, null, null)
                       : source.GetRelations(currentFilter, vehicle) ?? new RelationsResult(null, null, null);
        }

        public override IRelationsResult GetResult()
        {
            return base.GetResult() ?? new RelationsResult(null, null, null);
        }
    }
}
