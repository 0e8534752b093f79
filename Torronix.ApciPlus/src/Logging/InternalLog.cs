/*
 * Keeps log events in a bounded in-memory buffer and writes them to a file or to a caller-supplied
 * stream when flushed. Loggers from GetLogger put each accepted message into the shared event list
 * under sync, and the oldest entry is dropped when the list is full. Flush and FlushAsync first
 * swap the list out in PrepareFlush and then write the detached list through DoFlush, so logging
 * can go on during the write. flushCounter, flushStarted and flushDone track the flushes still
 * running, and Dispose and Reset wait on them before closing the writer. Each PrepareFlush has to
 * be matched by exactly one RegisterFlushDone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Logging
{
    /// <summary>
    /// One instance owns the buffer, the logger cache and the output target. Every logger it hands
    /// out writes back into this instance.
    /// </summary>
    internal class InternalLog : IDisposable
    {
        /// <summary>
        /// This lock is separate from sync, so a slow disk or stream write holds up only other
        /// writers and not threads that are adding events.
        /// </summary>
        private readonly object flushLock = new object();
        /// <summary>
        /// Set by PrepareFlush and cleared only when the last flush still running has finished.
        /// </summary>
        private readonly ManualResetEvent flushStarted = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled, so WaitForBackgroundFlush returns true at once when no flush has ever
        /// been prepared.
        /// </summary>
        private readonly ManualResetEvent flushDone = new ManualResetEvent(true);
        /// <summary>
        /// Log files and streams are written as Latin-1. Characters outside that set cannot be
        /// encoded as themselves.
        /// </summary>
        internal readonly System.Text.Encoding Encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
        /// <summary>
        /// The capacity is a count of events, not bytes.
        /// </summary>
        internal const int DefaultSize = 1000000;
        private ModuleLogConfiguration configuration;
        private StreamWriter streamWriter = null;
        /// <summary>
        /// The number of flushes prepared but not yet finished. It is only changed under sync, by
        /// PrepareFlush and RegisterFlushDone.
        /// </summary>
        private int flushCounter;
        private uint size;
        private bool usePrecisionTiming = false;
        private string name;
        private bool enabled;
        private Level rootLevel;
        /// <summary>
        /// The timestamp of the first event in the most recent non-empty flush. It is handed to
        /// InternalLayout as the reference point.
        /// </summary>
        private long firstTime;
        private SortedList<string, ApciPlusPrivateLog> loggers;
        private LinkedList<ApciPlusLoggingEvent> events;
        private object sync = new object();
        /// <summary>
        /// Only assigned when CreateNewFileAtFlush is set. It holds the timestamped path of the
        /// newest file and stays empty until then.
        /// </summary>
        internal String lastCreatedFilePath = "";
        /// <summary>
        /// Chooses the header text and, for files that are not appended at startup, whether the
        /// file is truncated. Write clears it.
        /// </summary>
        internal bool isFirstFlush = true;

        internal InternalLog(string name)
        {
            this.name = name;
            this.size = DefaultSize;
            Initialize();
        }

        public bool PrecisionTiming
        {
            get { return usePrecisionTiming; }
            set { usePrecisionTiming = value; }
        }

        public uint Size
        {
            get { return size; }
            set
            {
                // Shrinking the size drops the oldest events first, so the newest ones remain.
                // Growing it leaves the buffer untouched.
                lock (sync)
                {
                    // Example: with 10 buffered events and Size set to 4, excess is 6, so the
                    // first six events are removed and the four newest remain.
                    if ((long)value < events.Count)
                    {
                        long excess = events.Count - (long)value;
                        for (long i = 0; i < excess; i++)
                        {
                            events.RemoveFirst();
                        }
                    }
                    size = value;
                }
            }
        }

        /// <summary>
        /// Called from the constructor and from Reset. It leaves streamWriter, size and the flush
        /// counter untouched.
        /// </summary>
        private void Initialize()
        {
            lock (sync)
            {
                enabled = true;
                rootLevel = Level.Debug;
                events = new LinkedList<ApciPlusLoggingEvent>();
                loggers = new SortedList<string, ApciPlusPrivateLog>();
                usePrecisionTiming = false;
                configuration = null;
                isFirstFlush = true;
            }
        }

        /// <summary>
        /// Waits for pending flushes and closes the stream writer before clearing state. Initialize
        /// leaves size alone, so it is set back to the default here.
        /// </summary>
        internal void Reset()
        {
            Dispose();
            // Initialize replaces the logger cache and the buffer. Loggers handed out earlier
            // still point at this instance and keep logging into the new buffer.
            Initialize();
            size = DefaultSize;
        }

        #region Flush

        public void Dispose()
        {
            // Waits for every outstanding flush, for up to Int32.MaxValue milliseconds. Events
            // still in the buffer are not written here, so call Flush first to keep them.
            WaitForBackgroundFlush(Int32.MaxValue);
            DisposeStreamWriter();
        }

        public bool WaitForBackgroundFlush(int timeoutMs)
        {
            // Returns false if the timeout passes while flushes are still running, and true once
            // the counter has dropped to zero.
            return flushDone.WaitOne(timeoutMs, false);
        }

        private void DisposeStreamWriter()
        {
            if(streamWriter != null)
            {
                // Disposing the StreamWriter also closes the stream it wraps. For a stream
                // configuration, that is the caller's stream.
                streamWriter.Dispose();
                streamWriter = null;
            }
        }

        internal ModuleLogConfiguration Configuration
        {
            get { return configuration; }
            set
            {
                lock (sync)
                {
                    configuration = value;
                    // Replacing the configuration closes the previous writer, and its stream with
                    // it, before any new one is created.
                    DisposeStreamWriter();
                    ModuleLogStreamConfiguration md = value as ModuleLogStreamConfiguration;
                    if(md != null)
                    {
                        // One writer is kept for the lifetime of a stream configuration and reused
                        // by every flush. A file configuration opens a new FileStream on each
                        // flush instead.
                        streamWriter = new StreamWriter(md.Stream, Encoding);
                    }
                }
            }
        }

        internal void Flush(FlushReason reason)
        {
            // Both steps run on the calling thread, so the file or stream has been written when
            // this returns.
            var eventsToFlush = PrepareFlush();
            DoFlush(reason, eventsToFlush);
        }

        internal async Task FlushAsync(FlushReason reason)
        {
            // The buffer is swapped out on the caller's thread before the await. Only events
            // logged up to this call go into the background write.
            var eventsToFlush = PrepareFlush();

            await Task.Run(() =>
            {
                DoFlush(reason, eventsToFlush);
            });
        }

        /// <summary>
        /// Swaps the buffer out under sync so logging can continue into a fresh list while the old
        /// one is written. Each call here must be balanced by exactly one RegisterFlushDone, or
        /// flushDone never gets set again.
        /// </summary>
        private LinkedList<ApciPlusLoggingEvent> PrepareFlush()
        {
            lock (sync)
            {
                var eventsToFlush = GetEventsAndClear();
                flushCounter++;

                flushStarted.Set();
                flushDone.Reset();

                return eventsToFlush;
            }
        }

        private LinkedList<ApciPlusLoggingEvent> GetEventsAndClear()
        {
            var eventsToFlush = events;
            // After the swap, Clear and the Size setter only affect events logged later, not the
            // list being flushed.
            events = new LinkedList<ApciPlusLoggingEvent>();
            return eventsToFlush;
        }

        /// <summary>
        /// When the configuration is neither a file nor a stream, RegisterFlushDone is called
        /// directly so the counter stays balanced.
        /// </summary>
        private void DoFlush(FlushReason reason, LinkedList<ApciPlusLoggingEvent> eventsToFlush)
        {
            // Configuration is read when the write runs, not when PrepareFlush ran. The target in
            // effect at that moment decides where the events go.
            var fileConfiguration = Configuration as ModuleLogFileConfiguration;
            if (fileConfiguration != null)
            {
                Flush(fileConfiguration, reason, eventsToFlush);
            }
            else if(Configuration as ModuleLogStreamConfiguration != null)
            {
                Flush(streamWriter, eventsToFlush);
            }
            else
            {
                // With no file or stream configured, the detached events are discarded. The
                // counter is still decremented so waiters are released.
                RegisterFlushDone();
            }
        }

        private string GetNowString()
        {
            // The time part uses underscores (HH_mm_ss.fff), so the result contains no colons and
            // can be used inside a file name.
            return ((DateTime.Now).ToString("yyyy-MM-dd HH_mm_ss.fff"));
        }

        private void Flush(ModuleLogFileConfiguration fileConfiguration, FlushReason reason, LinkedList<ApciPlusLoggingEvent> eventsToFlush)
        {
            try
            {
                // flushLock serialises file writes. Concurrent automatic and manual flushes
                // therefore never interleave their lines in one file.
                lock(flushLock)
                {
                    if (fileConfiguration.CreateNewFileAtFlush)
                    {
                        // Example: FileName "logs/app.txt" gives dir "logs", filename "app" and
                        // extension ".txt", and the file becomes "logs/app <now> (<guid>)
                        // (Auto).txt". A null directory becomes "", so Path.Combine returns just
                        // the name.
                        var dir = Path.GetDirectoryName(fileConfiguration.FileName) ?? "";
                        var filename = Path.GetFileNameWithoutExtension(fileConfiguration.FileName);
                        var extension = Path.GetExtension(fileConfiguration.FileName);
                        string nowString = GetNowString();
                        // The timestamp, a new GUID and the reason are all included so each flush
                        // gets a distinct file name, even when two flushes happen within the same
                        // millisecond.
                        var nameWithTimestamp = Path.Combine(dir, filename + " " + nowString + " (" + Guid.NewGuid() + ") (" + reason + ")" + extension);
                        lastCreatedFilePath = nameWithTimestamp;
                        FlushNew(lastCreatedFilePath, eventsToFlush);
                    }
                    else if (fileConfiguration.AppendToFileAtStartup)
                    {
                        // AppendToFileAtStartup makes every flush append, including the first, so
                        // earlier content is kept.
                        FlushAppend(fileConfiguration.FileName, eventsToFlush);
                    }
                    else if (isFirstFlush)
                    {
                        // Only the first flush truncates the file. isFirstFlush is cleared in
                        // Write only when there were events, so an empty first flush truncates the
                        // file and the next flush truncates it again.
                        FlushNew(fileConfiguration.FileName, eventsToFlush);
                    }
                    else
                    {
                        FlushAppend(fileConfiguration.FileName, eventsToFlush);
                    }
                }
            }
            finally
            {
                // The finally block keeps the counter balanced even if something outside the
                // swallowed file write throws.
                RegisterFlushDone();
            }
        }

        private void RegisterFlushDone()
        {
            lock (sync)
            {
                // flushDone is only signalled once every flush that has started has finished. This
                // counter is what lets several background flushes overlap.
                if (--flushCounter == 0)
                {
                    // Example: two background flushes raise the counter to 2. The first to finish
                    // brings it to 1 and flushDone stays reset. The second brings it to 0, which
                    // clears flushStarted and sets flushDone.
                    flushStarted.Reset();
                    flushDone.Set();
                }
            }
        }

        private void FlushAppend(string fileName, LinkedList<ApciPlusLoggingEvent> eventsToFlush)
        {
            // FileMode.Append creates the file if it does not exist and otherwise writes after its
            // current end.
            Flush(fileName, FileMode.Append, eventsToFlush);
        }

        private void FlushNew(string fileName, LinkedList<ApciPlusLoggingEvent> eventsToFlush)
        {
            // FileMode.Create truncates an existing file, so anything written by earlier runs is
            // lost.
            Flush(fileName, FileMode.Create, eventsToFlush);
        }

        private void Flush(string fileName, FileMode fileMode, LinkedList<ApciPlusLoggingEvent> eventsToFlush)
        {
            try
            {
                // FileShare.Read lets other readers open the log while it is being written.
                using (var s = new FileStream(fileName, fileMode, FileAccess.Write, FileShare.Read))
                {
                    // An exception from opening or writing the file is swallowed below. Those
                    // events are lost, but RegisterFlushDone in the caller still runs.
                    WriteToStream(s, eventsToFlush);
                }
            }
            catch (Exception)
            {
                //Do not crash because of logging errors!
            }
        }

        private void Flush(TextWriter writer, LinkedList<ApciPlusLoggingEvent> eventsToFlush)
        {
            try
            {
                lock (flushLock)
                {
                    // Stream writes take the same flushLock as file writes. Two flushes to the
                    // shared writer therefore write their blocks one after the other.
                    Write(writer, eventsToFlush);
                }
            }
            finally
            {
                RegisterFlushDone();
            }
        }

        /// <summary>
        /// The number is zero-padded to at least three digits: 7 gives "Private007.txt", and 1234
        /// gives "Private1234.txt".
        /// </summary>
        private string NumberedFilename(int number)
        {
            var filename = new StringBuilder();
            filename.Append("Private");
            filename.Append(String.Format("{0:d3}", number));
            filename.Append(".txt");
            return filename.ToString();
        }

        private string GetApciPlusVersion()
        {
            string apciPlusVersion = "unknown";
            try
            {
                // Any exception from the version lookup leaves the "unknown" placeholder, so
                // writing a header never fails because of it.
                apciPlusVersion = ApciPlusInfo.GetVersion();
            }
            catch
            { }
            return apciPlusVersion;
        }

        private void Write(TextWriter writer, LinkedList<ApciPlusLoggingEvent> eventsToFlush)
        {
            // Headers and firstTime are only touched when there is something to write. An empty
            // flush leaves both unchanged.
            if (eventsToFlush.Count > 0)
            {
                if (isFirstFlush)
                {
                    isFirstFlush = false;
                    // Passing true adds the size, timestamp unit and accuracy, so this detail
                    // appears once per output, at the first non-empty write.
                    WriteHeader(writer, "PRIVATE Droid LOGGING", true);
                }
                else
                {
                    WriteHeader(writer, "FLUSHING Droid PRIVATE LOG", false);
                }

                // This check is always true inside the outer check. firstTime keeps the first
                // event of the most recent non-empty flush, so timestamps are relative to that.
                if (eventsToFlush.Count > 0)
                {
                    firstTime = eventsToFlush.First.Value.TimeStamp;
                }
            }
            // An empty flush still writes nothing but a flush of the writer, and keeps the
            // previous reference time.
            var layout = new InternalLayout(firstTime, TicksPerSecond);
            // InternalLayout is built with TicksPerSecond as it is at flush time. Events are read
            // in the timing mode in effect when the flush runs.
            foreach (ApciPlusLoggingEvent ev in eventsToFlush)
            {
                writer.WriteLine(layout.Format(ev));
            }
            // For a stream configuration, the writer stays open after this, so later flushes keep
            // writing to the same stream.
            writer.Flush();
        }

        private void WriteHeader(TextWriter writer, string info, bool firstFlush)
        {
            string timestampUnit;
            // The unit text and multiplier come from InternalLayout, so the header matches how
            // events are formatted.
            long timestampUnitMultiplier = InternalLayout.GetTimestampUnit(out timestampUnit);
            string accuracyUnit;
            var accuracy = GetAccuracy(out accuracyUnit);
            // The result reads "===== <info> <now> APCI+ <version>". Only the first-flush form
            // gets the bracketed details and the closing "=====".
            string line = String.Format("===== {0} {1} APCI+ {2}", info, DateTime.Now, GetApciPlusVersion());
            if (firstFlush)
            {
                line += String.Format(
                    " (size = {0}, time stamp unit: {1} {2}, accuracy: {3} {4}) =====",
                    size,
                    timestampUnitMultiplier,
                    timestampUnit,
                    accuracy,
                    accuracyUnit
                    );
            }
            writer.WriteLine(line);
        }

        private void WriteToStream(Stream stream, LinkedList<ApciPlusLoggingEvent> eventsToFlush)
        {
            // Disposing this writer flushes it and closes the FileStream. Every byte therefore
            // reaches the file before the outer using ends.
            using (var writer = new StreamWriter(stream, Encoding))
            {
                Write(writer, eventsToFlush);
            }
        }
        #endregion

        #region Log Creation
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        internal string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The type's ToString, its full name, is the cache key. GetLogger with a type and
        /// GetLogger with that same full name as a string return one shared logger.
        /// </summary>
        internal IApciLog GetLogger(string repositoryName, System.Type type)
        {
            lock (sync)
            {
                // Loggers are cached per type name, so repeated requests return the same instance.
                // The level is fixed at rootLevel when the logger is created.
                if (!loggers.ContainsKey(type.ToString()))
                {
                    // rootLevel is only assigned in Initialize, to Level.Debug. Every logger
                    // created here therefore accepts all five severities.
                    loggers.Add(type.ToString(), new ApciPlusPrivateLog(this, rootLevel, type.ToString()));
                }
                return loggers[type.ToString()];
            }
        }

        /// <summary>
        /// Names are compared by the SortedList's default string comparer, so each distinct name
        /// gets its own cached logger.
        /// </summary>
        internal IApciLog GetLogger(string repositoryName, string name)
        {
            lock (sync)
            {
                if (!loggers.ContainsKey(name))
                {
                    loggers.Add(name, new ApciPlusPrivateLog(this, rootLevel, name));
                }
                return loggers[name];
            }
        }
        #endregion

        internal void Clear()
        {
            lock (sync)
            {
                // Drops buffered events without writing them. Lists already detached by
                // PrepareFlush are not affected.
                events.Clear();
            }
        }

        private void AddLoggedEvent(ApciPlusPrivateLog log, object message)
        {
            // This check is outside the lock, so a concurrent Enabled change may let one event
            // through.
            if (!enabled)
            {
                return;
            }

            lock (sync)
            {
                if (events == null)
                {
                    return;
                }
                // When the buffer is full, it is handed to a background file flush if automatic
                // flushing is configured. Otherwise the oldest event is dropped, so the count
                // never goes above size.
                if ((ulong)events.Count >= size)
                {
                    // Only a file configuration can trigger an automatic flush. A stream
                    // configuration, or none, falls through to dropping the oldest event.
                    var fileConf = configuration as ModuleLogFileConfiguration;
                    if (fileConf != null && fileConf.AutomaticFlushWhenMemoryFull) 
                    {
                        // Example with size 3: the fourth event finds three buffered. Those three
                        // go to a thread-pool flush, and the fourth starts the fresh list. Without
                        // auto flush, the first event is dropped and events 2 to 4 remain.
                        var eventsToFlush = PrepareFlush();
                        Task.Run(() =>
                        {
                            Flush(fileConf, FlushReason.Auto, eventsToFlush);
                        });
                    }
                    else
                    {
                        // This only happens with Size 0. The new event is then discarded, so
                        // nothing is ever buffered.
                        if (events.Count == 0)
                        {
                            return;
                        }
                        events.RemoveFirst();
                    }
                }

                // The event is stamped while sync is held. Events in one buffer are therefore in
                // the order they were added.
                events.AddLast(new ApciPlusLoggingEvent(log.Name, message, GetLogTime()));
            }
        }

        private long GetLogTime()
        {
            if (usePrecisionTiming)
            {
                // These ticks are counted in the units of Stopwatch.TicksPerSecond, which is what
                // TicksPerSecond returns in this mode.
                return Stopwatch.AbsoluteTicks;
            }
            // Without precision timing, TickCount milliseconds are used. This matches
            // TicksPerSecond returning 1000.
            return Environment.TickCount;
        }

        /// <summary>
        /// Gives the unit that GetLogTime stamps events in. The layout and the header use it to
        /// turn raw ticks into time.
        /// </summary>
        private long TicksPerSecond
        {
            get
            {
                if (usePrecisionTiming)
                {
                    return Stopwatch.TicksPerSecond;
                }
                return 1000;
            }
        }

        /// <summary>
        /// Appends a snapshot of the events not yet flushed to the caller's list. Events that have
        /// already been flushed are not included.
        /// </summary>
        public void GetEvents(List<ApciPlusLoggingEvent> events)
        {
            lock (sync)
            {
                // Copies the event references into the caller's list while sync is held, so the
                // snapshot cannot change partway through.
                events.AddRange(this.events);
            }
        }

        private string GetAccuracy(out string unit)
        {
            unit = "ms";
            if (!usePrecisionTiming)
            {
                // The header reports a fixed accuracy of about 15 ms for TickCount-based timing.
                return "~15";
            }
            var ticksPerSecond = TicksPerSecond;
            long factor = 1000;
            // Example: 1000 ticks per second stays in ms with factor 1000, giving 1. 500,000
            // switches to µs, giving 1,000,000 / 500,000 = 2.
            if (ticksPerSecond > 1000)
            {
                unit = "µs";
                factor *= 1000;
            }
            // Example: 3,000,000 ticks per second switches to ns. Integer division gives
            // 1,000,000,000 / 3,000,000 = 333, so the fraction is cut off.
            if (ticksPerSecond > 1000 * 1000)
            {
                unit = "ns";
                factor *= 1000;
            }
            // The tick period in the chosen unit. For example, 10,000,000 ticks per second with
            // factor 1,000,000,000 gives 100 ns.
            return String.Format("{0}", factor / ticksPerSecond);
        }

        /// <summary>
        /// Each logger keeps its name and the level it was created with, and passes accepted
        /// messages into its owner's shared buffer. The level cannot change after construction.
        /// </summary>
        private class ApciPlusPrivateLog : IApciLog
        {
            private Level level;
            private InternalLog log;
            private string name;

            public ApciPlusPrivateLog(InternalLog internalLog, Level level, string name)
            {
                log = internalLog;
                this.level = level;
                this.name = name;
            }

            public string Name
            {
                get { return name; }
            }

            public void Debug(object message, Exception exception)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Debug(object message)
            {
                // The level check happens before AddLoggedEvent. Rejected messages never take the
                // lock or count against the buffer size.
                if (IsDebugEnabled)
                {
                    log.AddLoggedEvent(this, message);
                }
            }

            public void DebugFormat(IFormatProvider provider, string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void DebugFormat(string format, object arg0, object arg1, object arg2)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void DebugFormat(string format, object arg0, object arg1)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void DebugFormat(string format, object arg0)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void DebugFormat(string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Error(object message, Exception exception)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Error(object message)
            {
                // Error, Fatal, Info and Warn follow the same route as Debug. They differ only in
                // which Is*Enabled check guards the call.
                if (IsErrorEnabled)
                {
                    log.AddLoggedEvent(this, message);
                }
            }

            public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void ErrorFormat(string format, object arg0, object arg1, object arg2)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void ErrorFormat(string format, object arg0, object arg1)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void ErrorFormat(string format, object arg0)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void ErrorFormat(string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Fatal(object message, Exception exception)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Fatal(object message)
            {
                if (IsFatalEnabled)
                {
                    log.AddLoggedEvent(this, message);
                }
            }

            public void FatalFormat(IFormatProvider provider, string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void FatalFormat(string format, object arg0, object arg1, object arg2)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void FatalFormat(string format, object arg0, object arg1)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void FatalFormat(string format, object arg0)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void FatalFormat(string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Info(object message, Exception exception)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Info(object message)
            {
                if (IsInfoEnabled)
                {
                    log.AddLoggedEvent(this, message);
                }
            }

            public void InfoFormat(IFormatProvider provider, string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void InfoFormat(string format, object arg0, object arg1, object arg2)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void InfoFormat(string format, object arg0, object arg1)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void InfoFormat(string format, object arg0)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void InfoFormat(string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public bool IsDebugEnabled
            {
                // Lower Level values are more verbose, so a logger at Debug level accepts all
                // severities.
                get { return (level <= Level.Debug); }
            }

            public bool IsErrorEnabled
            {
                get { return (level <= Level.Error); }
            }

            public bool IsFatalEnabled
            {
                get { return (level <= Level.Fatal); }
            }

            public bool IsInfoEnabled
            {
                get { return (level <= Level.Info); }
            }

            public bool IsWarnEnabled
            {
                get { return (level <= Level.Warn); }
            }

            public void Warn(object message, Exception exception)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Warn(object message)
            {
                if (IsWarnEnabled)
                {
                    log.AddLoggedEvent(this, message);
                }
            }

            public void WarnFormat(IFormatProvider provider, string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void WarnFormat(string format, object arg0, object arg1, object arg2)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void WarnFormat(string format, object arg0, object arg1)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void WarnFormat(string format, object arg0)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void WarnFormat(string format, params object[] args)
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
    }
}
