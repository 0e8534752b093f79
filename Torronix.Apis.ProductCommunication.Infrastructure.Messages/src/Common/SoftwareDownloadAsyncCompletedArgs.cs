using System;
using System.ComponentModel;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// EventHandler with arguments that notifies the client when programming session has been completed.
    /// </summary>
    public class SoftwareDownloadAsyncCompletedArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareDownloadAsyncCompletedArgs"/> class.
        /// Constructor used to specify result parameter with the software download details to be 
        /// notified to the client through the event argument.
        /// </summary>
        /// <param name="exception">Exception occured during the programming session.</param>
        /// <param name="isCancelled">Value detailing whether the programming was cancelled.</param>
        public SoftwareDownloadAsyncCompletedArgs(Exception exception, bool isCancelled) : base(exception, isCancelled, null)
		{
		}

		/// <summary>
		/// Gets the software download results.
		/// </summary>
		/// <value>
		/// The results.
		/// </value>
		public ISoftwareDownloadResults Results { get; protected set; }

		/// <summary>
		/// Indicates if the programming was cancelled.
		/// </summary>
		public bool IsCancelled => Cancelled;

		/// <summary>
		/// Indicates if and exception occured during the programming session.
		/// </summary>
		public Exception Exception => Error;
	}
}
