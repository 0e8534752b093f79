/*
 * Maps each Severity value onto the matching call of the wrapped log4net logger.
 */
namespace Torronix.Apis.Logging.Log4Net
{
  using System;

  using global::log4net;

  public class Log4NetProvider : IProvider
  {
    private readonly ILog log;

    public Log4NetProvider(ILog log)
    {
      this.log = log;
    }

    public void Write(string logMessage, Severity severity)
    {
      switch (severity)
      {
        case Severity.Debug:
          this.log.Debug(logMessage);
          break;
        // Trace has no separate call here, so Trace messages are written at Debug level.
        case Severity.Trace:
          this.log.Debug(logMessage);
          break;
        case Severity.Info:
          this.log.Info(logMessage);
          break;
        case Severity.Warn:
          this.log.Warn(logMessage);
          break;
        case Severity.Error:
          this.log.Error(logMessage);
          break;
        case Severity.Fatal:
          this.log.Fatal(logMessage);
          break;
        // Any Severity value not listed, such as an undefined integer cast to Severity, throws
        // instead of being dropped.
        default:
          throw new ArgumentOutOfRangeException("severity", severity, null);
      }
    }
  }
}
