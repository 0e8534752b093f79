using System;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// Action error response.
	/// </summary>
	public class ActionErrorResponse : ResponseBase
	{
        /// <summary>
        /// Error provided.
        /// </summary>
        public Exception Error { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionErrorResponse"/> class.
        /// </summary>
        /// <param name="error">Error</param>
        public ActionErrorResponse(Exception error)
        {
            // The exception is stored as given; a null value is not rejected here.
            Error = error;
        }
	}
}
