namespace Torronix.ApciPlus.Logging
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Module wide log.
    /// </summary>
    /// <remarks>
    /// Used by <i>ApciPlus</i> internally.
    /// </remarks>
    public class ModuleLog
    {
        /// <summary>
        /// Set when a flush is asked for while flushing is disabled, so the request can be replayed
        /// later.
        /// </summary>
        private bool isFlushPending;
        private InternalLog internalLog;

        internal ModuleLog()
        {
            this.internalLog = LogBroker.GetInternalApciPlusLog();
            this.AutoFlushOnError = true;
            this.TruncateTransferDataRequests = true;
        }

        /// <summary>
        /// Reads a field of the shared internal log; a value exists only once a flush has created a
        /// file.
        /// </summary>
        internal string LastCreatedFilePath
        {
            get { return this.internalLog.lastCreatedFilePath; }
        }

        internal string DefaultFileName
        {
            get
            {
                return ModuleLogFileConfiguration.DefaultFileName;
            }
        }

        internal void Clear()
        {
            isFlushPending = false;
            this.internalLog.Clear();
        }

        internal void Reset()
        {
            isFlushPending = false;
            this.internalLog.Reset();
            // Reset restores AutoFlushOnError to its default; Clear leaves that setting as it is.
            this.AutoFlushOnError = true;
        }
        
        /// <summary>
        /// Enables output flushing for the module log. 
        /// </summary>
        public void EnableFlush()
        {
            // The parameterless overloads fix the buffer at 1,000,000 events. The stream overload
            // without a count keeps whatever size was set before.
            this.internalLog.Size = 1000000;
            this.Enable(new ModuleLogFileConfiguration(), FlushReason.Manual);
        }

        /// <summary>
        /// Enables output flushing for the module log with a file configuration. 
        /// </summary>
        public void EnableFlush(ModuleLogFileConfiguration configuration)
        {
            this.internalLog.Size = 1000000;
            this.Enable(configuration, FlushReason.Manual);
        }

        public void EnableFlush(ModuleLogFileConfiguration configuration, uint maximumEventsInBuffer)
        {
            this.internalLog.Size = maximumEventsInBuffer;
            this.Enable(configuration, FlushReason.Manual);
        }
        public void EnableFlush(ModuleLogFileConfiguration configuration, bool appendOnNextFlush)
        {
            // Passing false forces the next flush to start a fresh output. Passing true leaves the
            // current first-flush state unchanged, so it does not force appending.
            if (appendOnNextFlush == false)
            {
                this.internalLog.isFirstFlush = true;
            }
            this.internalLog.Size = 1000000;
            this.Enable(configuration, FlushReason.Manual);
        }
        public void EnableFlush(ModuleLogFileConfiguration configuration, uint maximumEventsInBuffer, bool appendOnNextFlush)
        {
            if (appendOnNextFlush == false)
            {
                this.internalLog.isFirstFlush = true;
            }
            this.internalLog.Size = maximumEventsInBuffer;
            this.Enable(configuration, FlushReason.Manual);
        }

        public UInt32 MaximumEventsInBuffer
        {
            get { return this.internalLog.Size; }
        }

        /// <summary>
        /// Enables output flushing for the module log with a stream configuration. 
        /// </summary>
        public void EnableFlush(ModuleLogStreamConfiguration configuration)
        {
            this.Enable(configuration, FlushReason.Manual);
        }
        public void EnableFlush(ModuleLogStreamConfiguration configuration, uint maximumEventsInBuffer)
        {
            this.internalLog.Size = maximumEventsInBuffer;
            this.Enable(configuration, FlushReason.Manual);
        }

        /// <summary>
        /// Disables output flushing for the module log. 
        /// </summary>
        /// <remarks>
        /// Used by <i>ApciPlus</i> internally.
        /// </remarks>
        public void DisableFlush()
        {
            // A null configuration is what IsFlushEnabled treats as disabled.
            this.Enable(null, FlushReason.Manual);
        }

        /// <summary>
        /// Gets a value that indicates if flushing is enabled.
        /// </summary>
        public bool IsFlushEnabled
        {
            get
            {
                return this.internalLog.Configuration != null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if a flush shall be automatically done when an error event is logged.
        /// </summary>
        public bool AutoFlushOnError { get; set; }

        /// <summary>
        /// Gets or sets a value that determines if the <see cref="TransferDataRequest"/> and <see cref="TransferDataResponse"/> shall
        /// be truncated. The transfer data can be long (sometimes thousands of bytes) and typically adds to the confusion when analyzing the log.
        /// The default is to truncate these
        /// </summary>
        public bool TruncateTransferDataRequests { get; set; }

        /// <summary>
        /// Flushes the contents of the module log.
        /// </summary>
        public void Flush()
        {
            this.Flush(FlushReason.Manual);
        }

        public async Task FlushAsync()
        {
            await this.FlushAsync(FlushReason.Manual);
        }

        /// <summary>
        /// Waits for pending background flushes.
        /// </summary>
        /// <param name="timeoutMs"> Max Timeout.</param>
        public bool WaitForBackgroundFlushes(int timeoutMs)
        {
            return this.internalLog.WaitForBackgroundFlush(timeoutMs);
        }

        internal void Flush(FlushReason reason)
        {
            if (this.IsFlushEnabled)
            {
                this.isFlushPending = false;
                this.FlushInternalLog(reason);
            }
            else
            {
                // Nothing is written while flushing is disabled; the request is only remembered.
                this.isFlushPending = true;
            }
        }

        internal async Task FlushAsync(FlushReason reason)
        {
            if (this.IsFlushEnabled)
            {
                this.isFlushPending = false;
                await this.FlushInternalLogAsync(reason);
            }
            else
            {
                this.isFlushPending = true;
            }
        }

        public ModuleLogConfiguration Configuration
        {
            get
            {
                return this.internalLog.Configuration;
            }
        }

        /// <summary>
        /// The flush task is started without being awaited, so the error path is not blocked and
        /// any exception from the flush is not observed here.
        /// </summary>
        internal void ErrorLogged()
        {
            if (this.AutoFlushOnError)
            {
                this.FlushAsync(FlushReason.Error);
            }
        }

        /// <summary>
        /// Stores the configuration and, when flushing becomes enabled, starts a remembered flush
        /// with the given reason without awaiting it.
        /// </summary>
        private void Enable(ModuleLogConfiguration configuration, FlushReason reason)
        {
            this.internalLog.Configuration = configuration;
            if (this.IsFlushEnabled)
            {
                this.FlushPendingAsync(reason);
            }
        }

        private async Task FlushPendingAsync(FlushReason reason)
        {
            if (this.isFlushPending)
            {
                this.isFlushPending = false;
                await this.FlushInternalLogAsync(reason);
            }
        }

        private void FlushInternalLog(FlushReason reason)
        {
            this.internalLog.Flush(reason);
        }

        private async Task FlushInternalLogAsync(FlushReason reason)
        {
            await this.internalLog.FlushAsync(reason);
        }
    }
}
