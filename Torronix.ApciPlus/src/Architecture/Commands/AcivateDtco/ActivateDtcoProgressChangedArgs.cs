/*
 * Carries progress for a DTCO activation command. The ProgressChangedEventArgs base stores the
 * percentage and caller state, and the explicit interface members return them unchanged.
 */
using System.ComponentModel;

namespace Torronix.ApciPlus.Architecture.Commands.AcivateDtco
{
  /// <summary>
  /// Represents the <see cref="IActivateDtcoProgressChangedArgs"/>
  /// data for <see cref="IActivateDtcoAsyncCommand.ProgressChanged"/>
  /// event.
  /// </summary>
  public class ActivateDtcoProgressChangedArgs : ProgressChangedEventArgs, IActivateDtcoProgressChangedArgs
  {
    /// <summary>
    /// Internal, so only this assembly raises these reports.
    /// </summary>
    internal ActivateDtcoProgressChangedArgs(int progressPercentage, object userState)
     : base(progressPercentage, userState) { }

    int IActivateDtcoProgressChangedArgs.ProgressPercentage
    {
      get
      {
        return this.ProgressPercentage;
      }
    }

    object IActivateDtcoProgressChangedArgs.UserState
    {
      get
      {
        return this.UserState;
      }
    }
  }
}
