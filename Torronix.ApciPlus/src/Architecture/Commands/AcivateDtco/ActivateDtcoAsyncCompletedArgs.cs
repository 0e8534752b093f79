/*
 * Reports how a DTCO activation command finished. Error, cancellation and caller state are kept in
 * the AsyncCompletedEventArgs base. Reading the activation results first checks those values.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.AcivateDtco
{
  /// <summary>
  /// Represents the <see cref="IActivateDtcoAsyncCompletedArgs"/>
  /// data for <see cref="IActivateDtcoAsyncCommand.Completed"/>
  /// event.
  /// </summary>
  public class ActivateDtcoAsyncCompletedArgs : AsyncCompletedEventArgs, IActivateDtcoAsyncCompletedArgs
  {
    /// <summary>
    /// Assigned only in the constructor, since no other member writes it.
    /// </summary>
    private IActivationResults activationResults;

    internal ActivateDtcoAsyncCompletedArgs(
      IActivationResults results,
      Exception error,
      bool cancelled,
      object userState)
      : base(error, cancelled, userState)
    {
      this.activationResults = results;
    }

    /// <summary>
    /// Result of the activation command.
    /// </summary>
    public IActivationResults ActivationResults
    {
      get
      {
        // The framework helper throws a TargetInvocationException wrapping Error when an error was
        // passed, or an InvalidOperationException when Cancelled is true. Results are therefore
        // returned only for a run that succeeded.
        this.RaiseExceptionIfNecessary();

        return this.activationResults;
      }
    }

    bool IActivateDtcoAsyncCompletedArgs.Cancelled
    {
      get
      {
        return this.Cancelled;
      }
    }

    Exception IActivateDtcoAsyncCompletedArgs.Error
    {
      get
      {
        // Unlike ActivationResults, this getter never throws; it just returns the stored exception
        // or null.
        return base.Error;
      }
    }

    object IActivateDtcoAsyncCompletedArgs.UserState
    {
      get
      {
        return this.UserState;
      }
    }
  }
}
