/*
 * Progress data for a test request: a percentage and user state.
 */
namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest
{
    public interface ITestRequestProgressChangedArgs
    {
        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
