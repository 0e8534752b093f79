/*
 * Reports that a request to a node timed out. TimeoutType says which timer ran out and AI gives the
 * addressing of the request; the exception that ended the wait, if any, is the inner exception.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
    using Torronix.ApciPlus.Utilities;

    /// <summary>
    /// Exception thrown when a request times out
    /// </summary>
    public class CommunicationTimeoutException : Exception {
        internal CommunicationTimeoutException(TimeoutType timeoutType, AI ai, Exception innerException)
            : base(CreateMessage(timeoutType, ai), innerException) {
            TimeoutType = timeoutType;
            AI = ai;
        }

        private static string CreateMessage(TimeoutType timeoutType, AI ai) {
            return string.Format("Timeout {0} on {1}", timeoutType, ai);
        }

        public TimeoutType TimeoutType {
            get;
            private set;
        }

        public AI AI {
            get;
            private set;
        }
    }
}
