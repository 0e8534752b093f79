/*
 * Progress data for setting ECU normal mode: percentage and state.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SetEcuNormalMode
{
    public interface ISetEcuNormalModeProgressChangedArgs
    {
        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
