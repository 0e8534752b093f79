/*
 * The on-vehicle tests (definitions, bindings and captions) a test request found for a node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    public class OnVehicleTestRequestResults : IOnVehicleTestRequestResults
    {
        private readonly List<IOnVehicleTestDefinition> tests;

        public OnVehicleTestRequestResults(IEnumerable<IOnVehicleTestDefinition> tests)
        {
            this.tests = new List<IOnVehicleTestDefinition>(tests);
        }

        public int Count => tests.Count;

        public IOnVehicleTestDefinition this[int index] => tests[index];

        public IOnVehicleTestDefinition this[IOnVehicleTestId testId] => tests.FirstOrDefault(t => Equals(t.Id, testId));

        public bool Contains(IOnVehicleTestId testId)
        {
            return tests.Any(t => Equals(t.Id, testId));
        }

        /// <summary>
        /// A node holds the tests that were run (IOnVehicleTest), not definitions: the test run's
        /// results fill it.
        /// </summary>
        public void Fill(INode node)
        {
        }

        /// <summary>
        /// See Fill(INode).
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
        }

        public IEnumerator<IOnVehicleTestDefinition> GetEnumerator()
        {
            return tests.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
