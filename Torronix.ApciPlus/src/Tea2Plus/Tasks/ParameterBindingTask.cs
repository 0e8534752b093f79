/*
 * Fetches the bindings (where and how each node holds a parameter) of the parameters a filter
 * selects for the vehicle's nodes, grouped by parameter code; a parameter bound in several nodes
 * has one binding per node; an optional predicate selects the bindings kept. GetResult hands out
 * the task's own dictionary.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ParameterBindingTask : DataSourceTask<IDictionary<string, IList<IParameterBinding>>>
    {
        private readonly IParameterBindingSource source;
        private readonly Func<IFilterExpression<IParameterFilter>> filter;
        private readonly IVehicle vehicle;
        private readonly ParameterAccessType preferredReadAccess;
        private readonly Func<IParameterBinding, bool> keep;

        public ParameterBindingTask(IParameterBindingSource source, Func<IFilterExpression<IParameterFilter>> filter, IVehicle vehicle,
                                    ParameterAccessType preferredReadAccess, int priority)
            : this(source, filter, vehicle, preferredReadAccess, null, priority)
        {
        }

        /// <param name="keep">Selects the bindings the task keeps (all when null).</param>
        public ParameterBindingTask(IParameterBindingSource source, Func<IFilterExpression<IParameterFilter>> filter, IVehicle vehicle,
                                    ParameterAccessType preferredReadAccess, Func<IParameterBinding, bool> keep, int priority)
            : base(priority)
        {
            this.keep = keep;
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            this.filter = filter;
            this.vehicle = vehicle;
            this.preferredReadAccess = preferredReadAccess;
        }

        protected override IDictionary<string, IList<IParameterBinding>> Query()
        {
            var result = new Dictionary<string, IList<IParameterBinding>>();
            // A null filter means there is nothing to ask for.
            IFilterExpression<IParameterFilter> currentFilter = filter();
            if (currentFilter == null)
            {
                return result;
            }

            IList<IParameterBinding> bindings = source.GetParameterBindings(currentFilter, vehicle, preferredReadAccess);
            if (bindings == null)
            {
                return result;
            }

            foreach (IParameterBinding binding in bindings)
            {
                if (binding?.ParameterCode == null || (keep != null && !keep(binding)))
                {
                    continue;
                }

                IList<IParameterBinding> list;
                if (!result.TryGetValue(binding.ParameterCode, out list))
                {
                    list = new List<IParameterBinding>();
                    result.Add(binding.ParameterCode, list);
                }

                if (!list.Contains(binding))
                {
                    list.Add(binding);
                }
            }

            return result;
        }
    }
}
