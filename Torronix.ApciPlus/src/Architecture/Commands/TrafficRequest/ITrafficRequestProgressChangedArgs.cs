/*
 * Declares the progress report for a traffic request: a percentage and the caller's state.
 */
namespace Torronix.ApciPlus.Architecture.Commands.TrafficRequest
{
  public interface ITrafficRequestProgressChangedArgs
  {
    int ProgressPercentage { get; }

    object UserState { get; }
  }
}
