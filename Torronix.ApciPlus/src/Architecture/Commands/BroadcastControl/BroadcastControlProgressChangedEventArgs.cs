/*
 * Carries progress for a broadcast control command. The ProgressChangedEventArgs base stores the
 * percentage and caller state, and the explicit interface members read them back.
 */
using System.ComponentModel;

namespace Torronix.ApciPlus.Architecture.Commands.BroadcastControl
{
  /// <summary>
  /// Represents the <see cref="IBroadcastControlProgressChangedEventArgs"/>
  /// data for <see cref="IBroadcastControlAsyncCommand.ProgressChanged"/>
  /// event.
  /// </summary>
  public class BroadcastControlProgressChangedEventArgs : ProgressChangedEventArgs,
    IBroadcastControlProgressChangedEventArgs
  {
    /// <summary>
    /// Internal, so only this assembly creates these reports; the percentage is passed to the base
    /// as given.
    /// </summary>
    internal BroadcastControlProgressChangedEventArgs(int progressPercentage, object userState)
      : base(progressPercentage, userState) { }

    int IBroadcastControlProgressChangedEventArgs.ProgressPercentage
    {
      get
      {
        return this.ProgressPercentage;
      }
    }

    object IBroadcastControlProgressChangedEventArgs.UserState
    {
      get
      {
        return this.UserState;
      }
    }
  }
}
