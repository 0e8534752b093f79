/*
 * Carries progress for a define-dynamic-data-identifier command. The base ProgressChangedEventArgs
 * stores the percentage and caller state, and the explicit interface members read them back
 * unchanged.
 */
using System.ComponentModel;

namespace Torronix.ApciPlus.Architecture.Commands.DefineDynamicDataIdentifier
{
  /// <summary>
  /// Data for the <see cref="IDefineDynamicDataIdentifierAsyncCommand.ProgressChanged"/> event.
  /// </summary>
  public class DefineDynamicDataIdentifierProgressChangedEventArgs : ProgressChangedEventArgs,
    IDefineDynamicDataIdentifierProgressChangedEventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DefineDynamicDataIdentifierProgressChangedEventArgs"/>
    /// class with the given <paramref name="progressPercentage"/> and <paramref name="userState"/>.
    /// </summary>
    /// <param name="progressPercentage">The progress percentage value ranging from 0 to 100.</param>
    /// <param name="userState">Unique user state object to identify the asynchronous call.</param>
    public DefineDynamicDataIdentifierProgressChangedEventArgs(int progressPercentage, object userState)
      : base(progressPercentage, userState) { }

    /// <summary>
    /// Reads the percentage the base class stored, so a handler holding only the interface sees
    /// exactly the constructor argument: 40 in gives 40 out.
    /// </summary>
    int IDefineDynamicDataIdentifierProgressChangedEventArgs.ProgressPercentage
    {
      get
      {
        return this.ProgressPercentage;
      }
    }

    /// <summary>
    /// Returns the same object passed as userState, so a caller can match this report to the call
    /// that started it; null passes through as null.
    /// </summary>
    object IDefineDynamicDataIdentifierProgressChangedEventArgs.UserState
    {
      get
      {
        return this.UserState;
      }
    }
  }
}
