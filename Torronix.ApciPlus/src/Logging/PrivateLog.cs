/*
 * Wraps an internal logger from LogBroker, chosen by type or name, with methods for warnings,
 * traffic, state, API calls, method scopes and details. Each method checks the logger's level
 * before calling ContextLog, so a Formatter is built only when the level is enabled. The exception
 * methods return their argument, so a call can sit inside a throw expression. A static field
 * shared by all instances stops the same exception object from being logged twice in a row. Error
 * and fatal entries also notify ModuleLog, which may then flush on its own.
 */
namespace Torronix.ApciPlus.Logging
{
    using System;
    using System.Runtime.CompilerServices;

    class PrivateLog
    {
        private IApciLog internalLog;
        /// <summary>
        /// Shared by every instance and read and written without a lock. It is set even when the
        /// level is disabled, so an exception passed up through several layers is handled only by
        /// the first call. Only the latest object is kept: logging A, then B, then A logs A a
        /// second time.
        /// </summary>
        private static Exception mostRecenlyLoggedException = null;

        /// <summary>
        /// Reads and writes the Enabled flag of the internal log from LogBroker, not a setting of
        /// this instance.
        /// </summary>
        public static bool Enabled
        {
            get
            {
                return LogBroker.GetInternalApciPlusLog().Enabled;
            }
            set
            {
                LogBroker.GetInternalApciPlusLog().Enabled = value;
            }
        }

        public PrivateLog(Type type)
        {
            this.AutoFlushOnError = false;
            this.internalLog = LogBroker.GetInternalApciPlusLogger(type);
        }

        public PrivateLog(string name)
        {
            this.AutoFlushOnError = false;
            this.internalLog = LogBroker.GetInternalApciPlusLogger(name);
        }

        public bool AutoFlushOnError { get; private set; }

        public Exception Fatal(Exception exception)
        {
            // Reference comparison, so a different exception instance with the same message is
            // logged again.
            if (exception == mostRecenlyLoggedException)
            {
                return exception;
            }
            if (this.internalLog.IsFatalEnabled)
            {
                ContextLog.LogFatal(this.internalLog, exception);
                // ModuleLog starts an asynchronous flush here when its AutoFlushOnError is set.
                LogOffice.ModuleLog.ErrorLogged();
            }
            mostRecenlyLoggedException = exception;
            return exception;
        }

        public Exception Error(Exception exception)
        {
            if (exception == mostRecenlyLoggedException)
            {
                return exception;
            }
            if (this.internalLog.IsErrorEnabled)
            {
                ContextLog.LogError(this.internalLog, exception);
                LogOffice.ModuleLog.ErrorLogged();
            }
            mostRecenlyLoggedException = exception;
            return exception;
        }

        public Exception Warn(Exception exception)
        {
            if (exception == mostRecenlyLoggedException)
            {
                return exception;
            }
            if (this.internalLog.IsWarnEnabled)
            {
                // Warnings pass only the exception's message, while errors and fatals pass the
                // whole exception.
                ContextLog.LogWarning(this.internalLog, exception.Message);
            }
            mostRecenlyLoggedException = exception;
            return exception;
        }

        public void Warn(object warning)
        {
            if (this.internalLog.IsWarnEnabled)
            {
                ContextLog.LogWarning(this.internalLog, warning);
            }
        }
        public void Warn(string format, params object[] args)
        {
            if (this.internalLog.IsWarnEnabled)
            {
                // The Formatter is created only after the level check, so a disabled warning costs
                // no formatting.
                ContextLog.LogWarning(this.internalLog, new Formatter(format, args));
            }
        }

        public void Traffic(object traffic)
        {
            // Traffic, state and API entries all check the Info level.
            if (this.internalLog.IsInfoEnabled)
            {
                ContextLog.LogTraffic(this.internalLog, traffic);
            }
        }

        public void Traffic(string format, params object[] args)
        {
            if (this.internalLog.IsInfoEnabled)
            {
                ContextLog.LogTraffic(this.internalLog, new Formatter(format, args));
            }
        }

        public void State(object state)
        {
            if (this.internalLog.IsInfoEnabled)
            {
                ContextLog.LogState(this.internalLog, state);
            }
        }

        public void State(string format, params object[] args)
        {
            if (this.internalLog.IsInfoEnabled)
            {
                ContextLog.LogState(this.internalLog, new Formatter(format, args));
            }
        }

        public void API(object state)
        {
            if (this.internalLog.IsInfoEnabled)
            {
                ContextLog.LogAPI(this.internalLog, state);
            }
        }

        public void API(string format, params object[] args)
        {
            if (this.internalLog.IsInfoEnabled)
            {
                ContextLog.LogAPI(this.internalLog, new Formatter(format, args));
            }
        }

        public void ThreadEnter()
        {
            if (this.internalLog.IsInfoEnabled)
            {
                ContextLog.LogThreadEnter(this.internalLog);
            }
        }

        public void ThreadLeave()
        {
            if (this.internalLog.IsInfoEnabled)
            {
                ContextLog.LogThreadLeave(this.internalLog);
            }
        }

        /// <summary>
        /// Returns null when Info is disabled. A using statement accepts null and skips disposal,
        /// so callers can wrap a method body either way.
        /// </summary>
        public IDisposable Method(string methodName)
        {
            if (this.internalLog.IsInfoEnabled)
            {
                return ContextLog.LogMethod(this.internalLog, methodName);
            }
            return null;
        }

        /// <summary>
        /// Called without a name, the calling method's name is taken.
        /// </summary>
        public IDisposable DebugMethod([CallerMemberName] string methodName = "")
        {
            return null;
        }

        public IDisposable Constructor()
        {
            if (this.internalLog.IsInfoEnabled)
            {
                // A constructor is logged as a method scope named CTOR.
                return ContextLog.LogMethod(this.internalLog, "CTOR");
            }
            return null;
        }

        public IDisposable DebugConstructor()
        {
            return null;
        }

        public void Debug(object debug)
        {
            // Detail entries check the Debug level rather than Info.
            if (this.internalLog.IsDebugEnabled)
            {
                ContextLog.LogDetail(this.internalLog, debug);
            }
        }
        public void Debug(string format, params object[] args)
        {
            if (this.internalLog.IsDebugEnabled)
            {
                ContextLog.LogDetail(this.internalLog, new Formatter(format, args));
            }
        }

        public void DebugDebug(object debug)
        {
        }
        public void DebugDebug(string format, params object[] args)
        {
        }

        public IApciLog Log
        {
            get
            {
                return this.internalLog;
            }
        }
    }
}
