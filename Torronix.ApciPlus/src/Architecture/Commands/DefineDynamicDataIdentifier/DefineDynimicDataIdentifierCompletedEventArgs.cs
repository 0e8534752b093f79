/*
 * Reports how a define-dynamic-data-identifier command finished: its result, any error, whether it
 * was cancelled, and the caller's state. Error, cancellation and state live in the
 * AsyncCompletedEventArgs base, and the interface members forward to them.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2Plus.Results;

namespace Torronix.ApciPlus.Architecture.Commands.DefineDynamicDataIdentifier
{
  /// <summary>
  /// Data for the completion event <see cref="IDefineDynamicDataIdentifierAsyncCommand.Completed"/>.
  /// </summary>
  public class DefineDynimicDataIdentifierCompletedEventArgs : AsyncCompletedEventArgs,
    IDefineDynimicDataIdentifierCompletedEventArgs
  {
    /// <summary>
    /// Readonly, so the result is fixed once the constructor assigns it.
    /// </summary>
    private readonly DefineDynamicDataIdentifierResult result;

    internal DefineDynimicDataIdentifierCompletedEventArgs(
      DefineDynamicDataIdentifierResult result,
      Exception error,
      bool cancelled,
      object userState)
      : base(error, cancelled, userState)
    {
      this.result = result;
    }

    /// <summary>
    /// <see cref="IDefineDynamicDataIdentifierResult"/> of the command execution.
    /// </summary>
    public IDefineDynamicDataIdentifierResult Result
    {
      get
      {
        // Returned without checking Error or Cancelled, unlike the DTCO completion args, so a
        // failed or cancelled run still hands back whatever result was supplied, including null.
        return this.result;
      }
    }

    bool IDefineDynimicDataIdentifierCompletedEventArgs.Cancelled
    {
      get
      {
        return this.Cancelled;
      }
    }

    /// <summary>
    /// base.Error reads the AsyncCompletedEventArgs property directly: the exception given to the
    /// constructor, or null when none was passed.
    /// </summary>
    Exception IDefineDynimicDataIdentifierCompletedEventArgs.Error
    {
      get
      {
        return base.Error;
      }
    }

    object IDefineDynimicDataIdentifierCompletedEventArgs.UserState
    {
      get
      {
        return this.UserState;
      }
    }
  }
}
