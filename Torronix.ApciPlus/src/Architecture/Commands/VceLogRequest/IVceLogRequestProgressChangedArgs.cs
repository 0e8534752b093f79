/*
 * Declares the progress report for a VceLog request: a percentage and the caller's state.
 */
namespace Torronix.ApciPlus.Architecture.Commands.VceLogRequest
{
  public interface IVceLogRequestProgressChangedArgs
  {
    int ProgressPercentage { get; }

    object UserState { get; }
  }
}
