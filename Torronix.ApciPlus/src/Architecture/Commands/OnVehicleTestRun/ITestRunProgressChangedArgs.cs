/*
 * Test run progress, given both as a percentage and in parts per ten thousand, plus an async start
 * result.
 */
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun
{
    public interface ITestRunProgressChangedArgs
    {
        int ProgressPartsPerTenThousand { get; }

        AsyncStartResult AsyncStartResult { get; }

        int ProgressPercentage { get; }

        object UserState { get; }

        /// <summary>
        /// Takes another progress args and returns one; the merge rule is left to implementations.
        /// </summary>
        ITestRunProgressChangedArgs Accumulate(ITestRunProgressChangedArgs args);
    }
}
