/*
 * Pairs the latest progress report of a test run with its completion data. The constructor stores
 * both as given, and either can be replaced later through the setters.
 */
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun
{
    public class TestRunProgress : ITestRunProgress
    {
        public TestRunProgress(TestRunProgressChangedArgs progressChange, TestRunAsyncCompletedArgs result)
        {
            Progress = progressChange;
            Result = result;
        }

        #region ITestRunProgress Members

        public ITestRunProgressChangedArgs Progress
        {
            get;
            set;
        }

        public ITestRunAsyncCompletedArgs Result
        {
            get;
            set;
        }

        #endregion
    }
}
