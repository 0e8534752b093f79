/*
 * Implements the app's logging interface by forwarding every call straight to Android.Util.Log,
 * with Name as the tag on each entry. Each level has a plain-message call, a
 * message-plus-exception call that joins both with " : ", and format calls. The provider overloads
 * build the text with string.Format first, while the others hand the format and arguments to Log.
 * No state is kept beyond the tag, and no level check is made before writing.
 */
using System;

using Android.Util;

namespace Torronix.ApciPlus.Logging
{
    class AndroidLogger : IApciLog
    {
        /// <summary>
        /// Set once in the constructor and used as the tag for every entry; nothing here checks it
        /// for null or length.
        /// </summary>
        public string Name { get; }
        public AndroidLogger(string name)
        {
            Name = name;
        }


        /// <summary>
        /// These flags are get-only and never assigned here, so each reads false; no logging method
        /// consults them, so every call writes regardless.
        /// </summary>
        public bool IsDebugEnabled { get; }
        public bool IsInfoEnabled { get; }
        public bool IsWarnEnabled { get; }
        public bool IsErrorEnabled { get; }
        public bool IsFatalEnabled { get; }
        /// <summary>
        /// ToString is called directly, so a null message throws NullReferenceException before
        /// anything is logged; the Info overloads behave the same way.
        /// </summary>
        public void Debug(object message)
        {
            Log.Debug(Name, message.ToString());
        }

        /// <summary>
        /// Message and exception fill a fixed "{0} : {1}" pattern as arguments, so braces inside
        /// them are not read as placeholders; for example "Sync failed" with an IOException logs
        /// "Sync failed : System.IO.IOException: ..." plus whatever else Exception.ToString adds,
        /// such as a stack trace.
        /// </summary>
        public void Debug(object message, Exception exception)
        {
            Log.Debug(Name, "{0} : {1}", message.ToString(), exception.ToString());
        }

        /// <summary>
        /// The caller's format string and arguments pass through unchanged, so a malformed
        /// placeholder or a missing argument surfaces only when Log formats the text.
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
            Log.Debug(Name, format, args);
        }

        public void DebugFormat(string format, object arg0)
        {
            Log.Debug(Name, format, arg0);
        }

        public void DebugFormat(string format, object arg0, object arg1)
        {
            Log.Debug(Name, format, arg0, arg1);
        }

        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            Log.Debug(Name, format, arg0, arg1, arg2);
        }

        /// <summary>
        /// Formatting happens here with the supplied provider, so culture-sensitive values such as
        /// numbers and dates follow it; the result is then logged as one finished string.
        /// </summary>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            Log.Debug(Name, string.Format(provider, format, args));
        }

        public void Info(object message)
        {
            Log.Info(Name, message.ToString());
        }

        public void Info(object message, Exception exception)
        {
            Log.Info(Name, $"{message.ToString()} : {exception.ToString()}");
        }

        public void InfoFormat(string format, params object[] args)
        {
            Log.Info(Name, format, args);
        }

        public void InfoFormat(string format, object arg0)
        {
            Log.Info(Name, format, arg0);
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            Log.Info(Name, format, arg0, arg1);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            Log.Info(Name, format, arg0, arg1, arg2);
        }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            Log.Info(Name, string.Format(provider, format, args));
        }

        public void Warn(object message)
        {
            Log.Warn(Name, message.ToString());
        }

        /// <summary>
        /// Interpolation turns a null message or exception into empty text instead of throwing, so
        /// Warn and Error tolerate nulls that Debug and Info reject.
        /// </summary>
        public void Warn(object message, Exception exception)
        {
            Log.Warn(Name, $"{message} : {exception}");
        }

        public void WarnFormat(string format, params object[] args)
        {
            Log.Warn(Name, format, args);
        }

        public void WarnFormat(string format, object arg0)
        {
            Log.Warn(Name, format, arg0);
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            Log.Warn(Name, format, arg0, arg1);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            Log.Warn(Name, format, arg0, arg1, arg2);
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            Log.Warn(Name, string.Format(provider, format, args));
        }

        public void Error(object message)
        {
            Log.Error(Name, message.ToString());
        }

        public void Error(object message, Exception exception)
        {
            Log.Error(Name, $"{message} : {exception}");
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Log.Error(Name, format, args);
        }

        public void ErrorFormat(string format, object arg0)
        {
            Log.Error(Name, format, arg0);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            Log.Error(Name, format, arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            Log.Error(Name, format, arg0, arg1, arg2);
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            Log.Error(Name, string.Format(provider, format, args));
        }

        /// <summary>
        /// Each Fatal call delegates to the matching Error overload, so it shares that overload's
        /// null handling and formatting behaviour.
        /// </summary>
        public void Fatal(object message)
        {
            Error(message);
        }

        public void Fatal(object message, Exception exception)
        {
            Error(message, exception);
        }

        public void FatalFormat(string format, params object[] args)
        {
            ErrorFormat(format, args);
        }

        public void FatalFormat(string format, object arg0)
        {
            ErrorFormat(format, arg0);
        }

        public void FatalFormat(string format, object arg0, object arg1)
        {
            ErrorFormat(format, arg0, arg1);
        }

        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            ErrorFormat(format, arg0, arg1, arg2);
        }

        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            ErrorFormat(provider, format, args);
        }
    }
}
