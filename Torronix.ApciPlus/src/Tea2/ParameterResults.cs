/*
 * The result of a Tea2 parameter request: the parameters read, the errors met per parameter and,
 * when the request had a parameter context, the context filled with the requested parameters.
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

namespace Torronix.ApciPlus.Tea2
{
    public class ParameterResults : IParameterResults
    {
        private readonly List<IParameter> parameters;
        private readonly List<ParameterException> errors;

        public ParameterResults(IEnumerable<Tea2Parameter> parameters, IEnumerable<ParameterException> errors)
        {
            this.parameters = parameters.Cast<IParameter>().ToList();
            this.errors = errors.ToList();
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

        public ParameterContext ParameterContext { get; set; }

        IParameterContext IParameterResults.ParameterContext => ParameterContext;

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
