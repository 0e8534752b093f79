/*
 * View of the parameter control results of a vehicle power state control: the power state
 * parameter's control result is the first (and normally only) one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    public class VehiclePowerStateControlResults : IVehiclePowerStateControlResults
    {
        private readonly ParameterControlResults results;

        /// <summary>
        /// Wraps the control results; null stands for "no results" (Count 0, ControlResult null).
        /// </summary>
        public VehiclePowerStateControlResults(ParameterControlResults results)
        {
            this.results = results ?? new ParameterControlResults();
        }

        public IParameterControlResult ControlResult => results.FirstOrDefault();

        public int Count => results.Count;

        public void Fill(IVehicle vehicle)
        {
            results.Fill(vehicle);
        }

        public IEnumerator<IParameterControlResult> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
