/*
 * Reports a failed exchange with a node, sorted by CommunicationProblem; the message gives the
 * detail, for example the network layer result or the malformed response bytes.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// Exception thrown when communication with a node fails
    /// </summary>
    public class CommunicationException : Exception {
        internal CommunicationException(CommunicationProblem problem, string message)
            : base(message) {
            Problem = problem;
        }

        public CommunicationProblem Problem {
            get;
            private set;
        }
    }
}
