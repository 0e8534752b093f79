/*
 * Reports that a job needs DoIP but the adapter of the connection does not offer it.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Communication;

    /// <summary>
    /// Exception thrown when the adapter of a connection does not support DoIP
    /// </summary>
    public class DoipNotSupportedByAdapterException : Exception {
        internal DoipNotSupportedByAdapterException(IAdapter adapter)
            : base(CreateMessage(adapter)) {
        }

        private static string CreateMessage(IAdapter adapter) {
            return string.Format("The adapter {0} does not support DoIP.", adapter);
        }
    }
}
