/*
 * Collects log messages in memory so tests can check them. Each severity method adds one line made
 * of its level word, a space and the message. File, member and line arguments are dropped. Log ids
 * are not stored.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Torronix.Apis.Logging;

namespace BeldaRen.Tests.Helpers
{
    /// <summary>
    /// Keeps logged lines in memory.
    /// </summary>
    public class TestLog : ILog
    {
        /// <summary>
        /// The queue accepts lines from several threads. Splitting a line at its first space gives
        /// its level, e.g. "WARN dongle lost".
        /// </summary>
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

        public void Trace(string message = "", string filePath = "", string memberName = "", int lineNumber = 0) => Lines.Enqueue("TRACE " + message);
        public void Debug(string message, string filePath = "", string memberName = "", int lineNumber = 0) => Lines.Enqueue("DEBUG " + message);
        public void Info(string message, string filePath = "", string memberName = "", int lineNumber = 0) => Lines.Enqueue("INFO " + message);
        public void Warn(string message, string filePath = "", string memberName = "", int lineNumber = 0) => Lines.Enqueue("WARN " + message);
        public void Error(string message, string filePath = "", string memberName = "", int lineNumber = 0) => Lines.Enqueue("ERROR " + message);
        public void Fatal(string message, string filePath = "", string memberName = "", int lineNumber = 0) => Lines.Enqueue("FATAL " + message);
        /// <summary>
        /// Log ids are discarded, so GetLogIds always returns a new empty dictionary.
        /// </summary>
        public void AddLogId(string logIdName, string logIdValue) { }
        public IDictionary<string, string> GetLogIds() => new Dictionary<string, string>();
    }
}
