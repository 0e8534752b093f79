/*
 * Carries the outcome of an asynchronous entity discovery to its completion handler: the
 * discovered entities, plus the error, cancellation flag and user state kept by the base
 * AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Checking;

namespace Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest
{
    /// <summary>
    ///     The event arguments for the EntityRequest event
    /// </summary>
    internal class DoipEntityRequestAsyncCompletedEventArgs : AsyncCompletedEventArgs
    {
        #region Private members

        /// <summary>
        ///     A reference to the result
        /// </summary>
        private readonly IDoipEntityResults result;

        #endregion Private members

        #region Constructors

        /// <summary>
        ///     Constructs an instance of this class using the specified error, cancelation status and user state
        /// </summary>
        /// <param name="result">Operation result</param>
        /// <param name="error">Information whether the operation resultet in an error</param>
        /// <param name="cancelled">Information whether the operation was cancelled</param>
        /// <param name="userState">State specific for the operation</param>
        public DoipEntityRequestAsyncCompletedEventArgs(IDoipEntityResults result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            // Result returns this reference directly, without the base class's
            // RaiseExceptionIfCancelled check, so reading it never throws on a failed or cancelled
            // operation; handlers check Error and Cancelled themselves.
            this.result = result;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        ///     Gets the result. The result consist of a IList of doip entities found on the Doip network
        /// </summary>
        public IDoipEntityResults Result => this.result;

        #endregion Properties
    }
}
