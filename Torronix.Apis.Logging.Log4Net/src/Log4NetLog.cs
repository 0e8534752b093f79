/*
 * Formats caller-tagged log messages, hands them to an IProvider on the thread pool, and keeps a
 * thread-safe set of named log identifiers. Each severity method builds one line from the caller's
 * file name, member name and message through LogMessage. LogUsingProvider then queues the write
 * without waiting for it. AddLogId checks a name/value pair, adds a prefix to the name and stores
 * the pair in logIds. GetLogIds returns a snapshot of those entries.
 */
namespace Torronix.Apis.Logging.Log4Net
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Threading.Tasks;

  public class Log4NetLog : ILog
  {
    private readonly IProvider provider;

    private const string LogIdNamePrefix = "LogIdentifier-";
    private const int LogIdNameMaxLength = 30;
    private const int LogIdValueMaxLength = 100;

    /// <summary>
    /// Keyed by the prefixed name, so AddLogId("Session", "abc") stores "LogIdentifier-Session"
    /// mapped to "abc". It is concurrent so that AddLogId and GetLogIds can run on several threads
    /// at once.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> logIds = new ConcurrentDictionary<string, string>();
    /// <summary>
    /// GetLogIds returns this when no ids exist, so that case allocates nothing, and every such
    /// caller gets this same instance.
    /// </summary>
    private readonly IDictionary<string, string> emptyLogIdsDictionary = new Dictionary<string, string>(0);

    public Log4NetLog(IProvider provider)
    {
      this.provider = provider;
    }

    /// <summary>
    /// The compiler fills filePath, memberName and lineNumber from the call site, so callers pass
    /// only the message; the other severity methods work the same way.
    /// </summary>
    public void Debug(string message,
              [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
              [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
              [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
      var severity = Severity.Debug;
      var logMessage = this.LogMessage(severity, message, filePath, memberName, lineNumber);
      this.LogUsingProvider(logMessage, severity);
    }

    public void Error(string message,
              [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
              [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
              [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
      var severity = Severity.Error;
      var logMessage = this.LogMessage(severity, message, filePath, memberName, lineNumber);
      this.LogUsingProvider(logMessage, severity);
    }

    public void Fatal(string message,
              [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
              [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
              [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
      var severity = Severity.Fatal;
      var logMessage = this.LogMessage(severity, message, filePath, memberName, lineNumber);
      this.LogUsingProvider(logMessage, severity);
    }

    public void Info(string message,
              [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
              [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
              [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
      var severity = Severity.Info;
      var logMessage = this.LogMessage(severity, message, filePath, memberName, lineNumber);
      this.LogUsingProvider(logMessage, severity);
    }

    public void Trace(string message,
              [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
              [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
              [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
      var severity = Severity.Trace;
      var logMessage = this.LogMessage(severity, message, filePath, memberName, lineNumber);
      this.LogUsingProvider(logMessage, severity);
    }

    public void Warn(string message,
             [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
             [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
             [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
      var severity = Severity.Warn;
      var logMessage = this.LogMessage(severity, message, filePath, memberName, lineNumber);
      this.LogUsingProvider(logMessage, severity);
    }

    public void AddLogId(string logIdName, string logIdValue)
    {
      ValidateLogId(logIdName, logIdValue);

      var logId = $"{LogIdNamePrefix}{logIdName}";

      // A repeated name replaces the earlier value, so the last call wins.
      this.logIds.AddOrUpdate(logId, logIdValue, (key, existingValue) => logIdValue);
    }

    public IDictionary<string, string> GetLogIds()
    {
      if (!this.logIds.Any())
      {
        return this.emptyLogIdsDictionary;
      }

      // Copies the current entries into a new dictionary, so later AddLogId calls do not change
      // what the caller holds.
      return this.logIds.ToDictionary(logId => logId.Key, logId => logId.Value);
    }

    private string LogMessage(Severity severity, string message, string filePath, string member, int number)
    {
      // The capture takes the run of non-backslash characters before ".cs": "C:\src\Worker.cs"
      // gives "Worker", so a call from Run that logs "hi" yields "[CSDK]\tWorker.Run\t-\thi". With
      // no ".cs" match, fileName is null and the whole path is used instead.
      var matches = Regex.Matches(filePath, @"([^\\]*)\.cs").Cast<Match>();
      var fileName = matches.Select(m => m.Groups[1].Value).FirstOrDefault();

      return $"[CSDK]\t{fileName ?? filePath}.{member}\t-\t{message}";
    }

    private void LogUsingProvider(string logMessage, Severity severity)
    {
      // The caller returns before the write happens and does not see exceptions thrown by
      // provider.Write. Writes from separate calls may reach the provider in any order.
      Task.Run(() => this.provider.Write(logMessage, severity));
    }

    private static void ValidateLogId(string logIdName, string logIdValue)
    {
      // The null or empty check must come first because the Length test below would throw on null.
      if (string.IsNullOrEmpty(logIdName))
      {
        throw new ArgumentException("logIdName must not be null or empty", "logIdName");
      }

      if (logIdName.Length > LogIdNameMaxLength)
      {
        throw new ArgumentOutOfRangeException("logIdName", $"The max length is {LogIdNameMaxLength}");
      }

      // Only ASCII letters pass, so digits, spaces and underscores are rejected.
      var regex = new Regex("^[a-zA-Z]+$");
      if (!regex.IsMatch(logIdName))
      {
        throw new ArgumentException("logIdName must contain only a-z", "logIdName");
      }

      if (string.IsNullOrEmpty(logIdValue))
      {
        throw new ArgumentException("logIdValue must not be null or empty", "logIdValue");
      }

      if (logIdValue.Length > LogIdValueMaxLength)
      {
        throw new ArgumentOutOfRangeException("logIdValue", $"The max length is {LogIdValueMaxLength}");
      }
    }
  }
}
