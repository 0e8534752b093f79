/*
 * Pairs a test run's progress args and completion args in two settable properties.
 */
namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun
{
    public interface ITestRunProgress
    {
        ITestRunProgressChangedArgs Progress { get; set; }

        ITestRunAsyncCompletedArgs Result { get; set; }
    }
}
