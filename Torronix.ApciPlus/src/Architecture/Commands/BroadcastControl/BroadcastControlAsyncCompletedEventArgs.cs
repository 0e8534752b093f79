/*
 * Reports how a broadcast control command finished. It carries the results object together with
 * the error, cancelled flag and caller state kept by the AsyncCompletedEventArgs base. The
 * interface members forward to those base values.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.BroadcastControl
{
  /// <summary>
  /// Represents the <see cref="IBroadcastControlAsyncCompletedEventArgs"/>
  /// data for <see cref="IBroadcastControlAsyncCommand.Completed"/>
  /// event.
  /// </summary>
  public class BroadcastControlAsyncCompletedEventArgs : AsyncCompletedEventArgs,
    IBroadcastControlAsyncCompletedEventArgs
  {
    internal BroadcastControlAsyncCompletedEventArgs(
      IBroadcastControlResults broadcastControlResults,
      Exception error,
      bool cancelled,
      object userState)
      : base(error, cancelled, userState)
    {
      // The setter is private, so once constructed the results cannot be replaced from outside
      // this class.
      this.BroadcastControlResults = broadcastControlResults;
    }

    /// <summary>
    /// Gets the current instance of <see cref="IBroadcastControlResults"/>.
    /// </summary>
    public IBroadcastControlResults BroadcastControlResults
    {
      get;
      private set;
    }

    bool IBroadcastControlAsyncCompletedEventArgs.Cancelled
    {
      get
      {
        // Gives the cancelled flag passed to the constructor. Handlers should check it and Error
        // before trusting BroadcastControlResults, which is returned with no such check.
        return this.Cancelled;
      }
    }

    Exception IBroadcastControlAsyncCompletedEventArgs.Error
    {
      get
      {
        return base.Error;
      }
    }

    object IBroadcastControlAsyncCompletedEventArgs.UserState
    {
      get
      {
        return this.UserState;
      }
    }
  }
}
