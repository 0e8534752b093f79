/*
 * Result of a vehicle mode request: the mode value each answering node reported. The vehicle mode
 * is known when all answers agree; differing answers are conflicts, Error/NotAvailable answers
 * and failed nodes are errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    public class VehicleModeResults : IResults, IVehicleMode
    {
        /// <summary>
        /// Keyed by node, so each node counts once however often it answers.
        /// </summary>
        private readonly Dictionary<INodeId, VehicleModeValue> values = new Dictionary<INodeId, VehicleModeValue>();
        private readonly List<Exception> errors = new List<Exception>();

        public void Add(INodeId nodeId, VehicleModeValue value)
        {
            // A later answer from the same node replaces its earlier one.
            values[nodeId] = value;
        }

        public void AddError(Exception error)
        {
            errors.Add(error);
        }

        public ReadOnlyCollection<Exception> Errors => errors.AsReadOnly();

        public IDictionary<INodeId, VehicleModeValue> Values => values;

        public int Count => values.Count;

        public bool HasConflicts => values.Values.Distinct().Count() > 1;

        /// <summary>
        /// Errors cover both exceptions added through AddError and nodes that answered Error or
        /// NotAvailable.
        /// </summary>
        public bool HasErrors =>
            errors.Count > 0 ||
            values.Values.Any(v => v == VehicleModeValue.Error || v == VehicleModeValue.NotAvailable);

        /// <summary>
        /// Example: two nodes both answering the same mode give a value. If one of them answers
        /// Error, or the two answers differ, there is none. With no answers there is none either.
        /// </summary>
        public bool HasValue => values.Count > 0 && !HasConflicts && !HasErrors;

        /// <summary>
        /// Because HasValue demands that all answers agree, the first value stands for all of them.
        /// </summary>
        public object Value => HasValue ? (object)values.Values.First() : null;

        public void Fill(IVehicle vehicle)
        {
            if (vehicle == null)
            {
                throw new ArgumentNullException(nameof(vehicle));
            }

            // The vehicle keeps this object itself, so answers added later show through the
            // vehicle.
            vehicle.VehicleMode = this;
        }

        public IEnumerator GetEnumerator()
        {
            // The non-generic enumerator yields KeyValuePair entries of node id and mode value.
            return values.GetEnumerator();
        }
    }
}
