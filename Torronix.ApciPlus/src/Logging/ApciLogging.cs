/*
 * Routes log messages to two sinks at once: a private log and a public log. DoubleLog creates both
 * loggers and a BothLogs that wraps them. BothLogs forwards each call to both sinks; for
 * exceptions the public log gets only the message. Formatter defers string formatting until a sink
 * calls ToString, and returns an error text instead of throwing.
 */
using System;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;

namespace Torronix.ApciPlus.Logging
{
    /// <summary>
    /// Stores a format and its arguments so the formatting cost is paid only if a log actually
    /// renders the message.
    /// </summary>
    internal class Formatter
    {
        private string format;
        private object[] args;
        public Formatter(string format, params object[] args)
        {
            this.format = format;
            this.args = args;
        }
        public override string ToString()
        {
            try
            {
                return string.Format(format, args);
            }
            catch
            {
                // If formatting fails, the raw format and arguments are returned instead. For
                // example, format "{1}" with args ["a"] gives: ERROR: Formatting error.
                // Format="{1}", args=[a]. The items are joined with no separator.
                string s = string.Format("ERROR: Formatting error. Format=\"{0}\", args=[", format);
                foreach (object item in args)
                    s += string.Format("{0}", item == null ? "null" : item.ToString());
                s += "]";
                return s;
            }
        }
    }    

    internal class BothLogs
    {
        private PrivateLog privateLog;
        private PublicLog publicLog;

        internal BothLogs(PrivateLog privateLog, PublicLog publicLog)
        {
            this.privateLog = privateLog;
            this.publicLog = publicLog;
        }
        /// <summary>
        /// The public log records only the exception message. The private log gets the full
        /// exception, and its return value is passed back to the caller.
        /// </summary>
        public Exception Fatal(Exception exception)
        {
            publicLog.Log.Fatal(exception.Message);
            return privateLog.Fatal(exception);
        }
        public Exception Error(Exception exception)
        {
            publicLog.Log.Error(exception.Message);
            return privateLog.Error(exception);
        }
        public void Warn(object warning)
        {
            privateLog.Warn(warning);
            publicLog.Log.Warn(warning);
        }
        public void Traffic(object traffic)
        {
            // Each log gets its own copy of the message, built with that log's
            // TruncateTransferDataRequests setting, so truncation in one log does not change what
            // the other records.
            if (traffic is Iso157652MessageSend)
            {
                privateLog.Traffic(new Iso157652MessageSend(traffic as Iso157652MessageSend, LogOffice.ModuleLog.TruncateTransferDataRequests));
                publicLog.Log.Info(new Iso157652MessageSend(traffic as Iso157652MessageSend, LogOffice.ApplicationLog.TruncateTransferDataRequests));
            }
            else
            {
                privateLog.Traffic(traffic);
                publicLog.Log.Info(traffic);
            }
        }
        public void State(object state)
        {
            privateLog.State(state);
            publicLog.Log.Info(state);
        }

        public void State(string format, params object[] args)
        {
            State(new Formatter(format, args));
        }
        public void API(object call)
        {
            privateLog.API(call);
            publicLog.Log.Info(call);
        }

        /// <summary>
        /// Runs a logging action and catches any exception it throws, so a logging failure does not
        /// propagate. The failure is written to the static private log.
        /// </summary>
        internal static void TryLog(Action logAction)
        {
            try
            {
                logAction();
            }
            catch (Exception exception)
            {
                PrivateLog.Error(exception);
            }
        }

        public void API(string format, params object[] args)
        {
            // Null arguments are replaced with "none" in the caller's own array before formatting
            // is deferred.
            NoneIfNull(args);
            API(new Formatter(format, args));
        }

        private void NoneIfNull(object[] args)
        {
            for (int index = 0; index < args.Length; index++)
                if (args[index] == null) args[index] = "none";
        }
        public void Debug(object debug)
        {
            privateLog.Debug(debug);
            publicLog.Log.Debug(debug);
        }
        public void DebugDebug(object debug)
        {
        }
        public void DebugDebug(string format, params object[] args)
        {
        }

        /// <summary>
        /// This logger is shared by all instances and is used by the static TryLog, which has no
        /// instance logs.
        /// </summary>
        private static readonly PrivateLog PrivateLog = new PrivateLog(typeof(BothLogs));
    }

    internal class DoubleLog
    {
        /// <summary>
        /// The private logger is named after the given type, and the public logger always uses the
        /// fixed name "APCI+". The string constructor uses the same name for both.
        /// </summary>
        public DoubleLog(Type privateType)
        {
            this.privateLog = new PrivateLog(privateType);
            this.publicLog = new PublicLog(PublicLoggerName);
            // BothLogs wraps the same two instances that Private and Public expose, so direct
            // calls and combined calls reach the same loggers.
            bothLogs = new BothLogs(privateLog, publicLog);
        }
        public DoubleLog(string name)
        {
            this.privateLog = new PrivateLog(name);
            this.publicLog = new PublicLog(name);
            bothLogs = new BothLogs(privateLog, publicLog);
        }

        public PrivateLog Private { get { return this.privateLog; } }
        public PublicLog Public { get { return this.publicLog; } }
        public BothLogs Both { get { return this.bothLogs; } }
        const string PublicLoggerName = "APCI+";
        private PrivateLog privateLog;
        private PublicLog publicLog;
        private BothLogs bothLogs;
    }
}
