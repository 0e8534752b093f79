using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Torronix.Apis.Logging
{
    /// <summary>
    /// Logging interface of the Torronix libraries; the caller's file, member and line are filled
    /// in by the compiler.
    /// </summary>
    public interface ILog
    {
        void Trace(string message = "", [CallerFilePath] string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        void Debug(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        void Info(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        void Warn(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        void Error(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        void Fatal(string message, [CallerFilePath] string filePath = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        /// <summary>
        /// Tags every later line with a named identifier (a session id, say).
        /// </summary>
        void AddLogId(string logIdName, string logIdValue);

        IDictionary<string, string> GetLogIds();
    }
}
