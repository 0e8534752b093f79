/*
 * Results of running on-vehicle tests: per test its execution status, its output record and, for
 * an asynchronous test, what the start answered. Fill adds each result as a test run (time-stamped
 * now) to the node's test of the same code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    public class OnVehicleTestResult : IOnVehicleTestRunResult
    {
        public OnVehicleTestResult(IOnVehicleTestId id, TestExecutionStatus testExecutionStatus, IValueRecord output, AsyncStartResult asyncStartResult)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            Id = id;
            TestExecutionStatus = testExecutionStatus;
            Output = output;
            AsyncStartResult = asyncStartResult;
        }

        public IOnVehicleTestId Id { get; }

        public TestExecutionStatus TestExecutionStatus { get; }

        public IValueRecord Output { get; }

        public AsyncStartResult AsyncStartResult { get; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Id, TestExecutionStatus);
        }
    }

    /// <summary>
    /// One run of a test as a node keeps it.
    /// </summary>
    public class TestRun : ITestRun
    {
        public TestRun(IOnVehicleTestRunResult result, DateTime timestamp)
        {
            Status = result.TestExecutionStatus;
            Output = result.Output;
            AsyncStartResult = result.AsyncStartResult;
            Timestamp = timestamp;
        }

        public DateTime Timestamp { get; }

        public AsyncStartResult AsyncStartResult { get; }

        public TestExecutionStatus Status { get; }

        public IValueRecord Output { get; }
    }

    public class OnVehicleTestRunResults : IOnVehicleTestRunResults
    {
        private readonly List<IOnVehicleTestRunResult> results;

        public OnVehicleTestRunResults(IEnumerable<OnVehicleTestResult> results)
        {
            this.results = new List<IOnVehicleTestRunResult>(results ?? Enumerable.Empty<OnVehicleTestResult>());
        }

        public int Count => results.Count;

        public IOnVehicleTestRunResult this[int index] => results[index];

        public IOnVehicleTestRunResult this[IOnVehicleTestId testId] => results.FirstOrDefault(r => SameTest(r.Id, testId));

        public bool Contains(IOnVehicleTestId testId)
        {
            return results.Any(r => SameTest(r.Id, testId));
        }

        /// <summary>
        /// Adds a run to the node's test of the same code; results for tests the node does not
        /// list are skipped.
        /// </summary>
        public void Fill(INode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            DateTime now = DateTime.Now;
            foreach (IOnVehicleTestRunResult result in results)
            {
                IOnVehicleTest test = node.Tests?.FirstOrDefault(t => t.Test != null && SameTest(t.Test.Id, result.Id));
                if (test?.TestRuns != null && !test.TestRuns.IsReadOnly)
                {
                    test.TestRuns.Add(new TestRun(result, now));
                }
            }
        }

        /// <summary>
        /// Fills every node of the vehicle that lists one of the tests.
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
            if (vehicle == null)
            {
                throw new ArgumentNullException(nameof(vehicle));
            }

            foreach (INode node in vehicle.Nodes)
            {
                Fill(node);
            }
        }

        public IEnumerator<IOnVehicleTestRunResult> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static bool SameTest(IOnVehicleTestId a, IOnVehicleTestId b)
        {
            return a != null && b != null && string.Equals(a.Code, b.Code, StringComparison.Ordinal);
        }
    }
}
