using System;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Error;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Extensions
{
    /// <summary>
    /// Find ApciCommunicationException
    /// </summary>
    public static class FindApciCommunicationException
    {
        /// <summary>
        /// Get the apci communication exception from this exception or its inner exception
        /// </summary>
        /// <returns>The apci communication exception; or null if not found</returns>
        public static Exception GetApciCommunicationException(this Exception exception)
        {
            // Walks the inner-exception chain and returns the outermost CommunicationException or
            // ApciNoDsrException, or null when none is found.
            return (exception == null)
                ? null
                : exception is CommunicationException || exception is ApciNoDsrException
                        ? exception
                        : GetApciCommunicationException(exception.InnerException);
        }
    }
}
