/*
 * Pairs the execution status reported when an asynchronous test starts with an optional output
 * record, and gives the pair value equality. Two results are equal when their statuses match and
 * their outputs are both null or equal by the output's own Equals. The hash combines the same two
 * parts.
 */
using System;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Architecture.Entities
{
    public class AsyncStartResult : ITestStatusAndOutput
    {
        internal AsyncStartResult(TestExecutionStatus status)
            : this(status, null)
        { }

        internal AsyncStartResult(TestExecutionStatus status, IValueRecord output)
        {
            Status = status;
            Output = output;
        }

        public TestExecutionStatus Status { get; internal set; }
        public IValueRecord Output { get; internal set; }

        public bool Equals(AsyncStartResult other)
        {
            if (other == null)
                return false;

            return Status == other.Status && EqualsWithNull(Output, other.Output);
        }

        public override bool Equals(object other)
        {
            return Equals(other as AsyncStartResult);
        }

        private static bool EqualsWithNull(object object1, object object2)
        {
            // A null first output equals only a null second; otherwise the first output's Equals
            // decides.
            return object1 != null ? object1.Equals(object2) : object2 == null;
        }

        public override int GetHashCode()
        {
            return Status.GetHashCode() ^ (Output == null ? 0 : Output.GetHashCode());
        }

        public override string ToString()
        {
            return String.Format("Status: {0}, Output: {1}", Status, Output == null ? "null" : Output.ToString());
        }
    }
}
