namespace Torronix.ApciPlus.Logging
{
    /// <summary>
    /// A named logger with one call per severity; the Is...Enabled flags tell whether a severity is
    /// written. InfoFormat formats its arguments into the message like string.Format.
    /// </summary>
    public interface IApciLog
    {
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }

        void Debug(object message);
        void Info(object message);
        void Warn(object message);
        void Error(object message);
        void Fatal(object message);

        void InfoFormat(string format, object arg0);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(string format, params object[] args);
    }
}
