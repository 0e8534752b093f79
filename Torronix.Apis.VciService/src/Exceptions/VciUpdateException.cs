using System;

namespace Torronix.Apis.VciService.Exceptions
{
    /// <summary>
    /// VCI Update Exception
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class VciUpdateException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VciUpdateException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public VciUpdateException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VciUpdateException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public VciUpdateException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
