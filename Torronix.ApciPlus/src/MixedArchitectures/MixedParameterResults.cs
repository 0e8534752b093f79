/*
 * The result of merging a Tea2Plus and a Tea2 parameter result: the merged parameters, the errors
 * of both sides (value conflicts and merge errors among them) and the merged parameter context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Error;

namespace Torronix.ApciPlus.MixedArchitectures
{
    public class MixedParameterResults : IParameterResults
    {
        private readonly List<IParameter> parameters;
        private readonly List<ParameterException> errors;

        public MixedParameterResults(List<IParameter> parameters, List<ParameterException> errors)
        {
            this.parameters = parameters;
            this.errors = errors;
        }

        public int Count => parameters.Count;

        public IParameter this[int index] => parameters[index];

        public IParameter this[IParameterId parameterId] => parameters.SingleOrDefault(p => p.Id.Equals(parameterId));

        public bool Contains(IParameterId parameterId)
        {
            return parameters.Any(p => p.Id.Equals(parameterId));
        }

        public ReadOnlyCollection<ParameterException> Errors => errors.AsReadOnly();

        ReadOnlyCollection<Exception> ICanHaveErrors.Errors => errors.Cast<Exception>().ToList().AsReadOnly();

        public void ClearErrors()
        {
            errors.Clear();
        }

        public IParameterContext ParameterContext { get; set; }

        /// <summary>
        /// Puts every parameter into the vehicle, replacing one with the same id, and hands over the
        /// merged context when there is one.
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
            foreach (IParameter parameter in parameters)
            {
                IParameter existing = vehicle.Parameters.FirstOrDefault(p => p.Id.Equals(parameter.Id));
                if (existing != null)
                {
                    vehicle.Remove(existing);
                }

                vehicle.Add(parameter);
            }

            if (ParameterContext != null)
            {
                vehicle.ParameterContext = ParameterContext;
            }
        }

        /// <summary>
        /// Puts the parameters read from the node into it, replacing one with the same id.
        /// </summary>
        public void Fill(INode node)
        {
            foreach (IParameter parameter in parameters.Where(p => p.SourceNodes.Contains(node.Id)))
            {
                IParameter existing = node.Parameters.FirstOrDefault(p => p.Id.Equals(parameter.Id));
                if (existing != null)
                {
                    node.Parameters.Remove(existing);
                }

                node.Parameters.Add(parameter);
            }
        }

        public IEnumerator<IParameter> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
