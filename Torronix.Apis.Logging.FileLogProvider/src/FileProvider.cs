/*
 * Buffers log messages in memory while a background loop writes them to a .log file named by the
 * write time. Write adds messages at or above the current severity to a list under a lock. The
 * loop polls every 50 ms and flushes once the list reaches the configured count, or once 10
 * seconds have passed since the last write with messages waiting. A flush swaps in a new list
 * under the lock, writes the old one outside it, records the time and raises FileWritten with the
 * path. Cancelling the token ends the loop after one last flush.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Torronix.Apis.Logging.FileLogProvider
{
    public class FileProvider : IProvider
    {
        private readonly FileProviderSettings settings;
        private readonly CancellationToken token;
        private IList<string> buffer;
        private readonly object lockObject = new object();
        public event EventHandler FileWritten;
        public DateTime LastWrittenTimeStamp { get; private set; }
        public Severity CurrentSeverity { get; private set; }

        public FileProvider(FileProviderSettings settings, Severity severity, CancellationToken token = default(CancellationToken))
        {
            CurrentSeverity = severity;
            LastWrittenTimeStamp = DateTime.UtcNow;
            this.buffer = new List<string>();
            this.settings = settings;
            this.token = token;
            Directory.CreateDirectory(Path.GetFullPath(settings.DirectoryPath));
            // The loop runs until the token is cancelled, so with the default token it never ends.
            Task.Run(this.LogToFile);
        }

        public void ChangeLogSeverityLevel(Severity severity)
        {
            CurrentSeverity = severity;
        }

        public void Write(string logMessage, Severity severity)
        {
            if (severity >= CurrentSeverity)
            {
                lock (this.lockObject)
                {
                    this.buffer.Add(logMessage);
                }
            }
        }

        private async Task LogToFile()
        {
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            while (!this.token.IsCancellationRequested)
            {
                if (this.IsBufferToBig() || this.IsItTimeToFlushMemory())
                {
                    this.WriteToFile();
                }

                await Task.Delay(50);
            }

            this.WriteToFile();
        }

        private bool IsBufferToBig() => this.buffer.Count >= this.settings.NumberOfLogsBeforeFlush;
        private bool IsItTimeToFlushMemory() => DateTime.UtcNow - this.LastWrittenTimeStamp >= TimeSpan.FromSeconds(10) && this.buffer.Count > 0;

        private void WriteToFile()
        {
            IList<string> copy = null;
            lock (this.lockObject)
            {
                copy = this.buffer;
                this.buffer = new List<string>();
            }
            var writeTime = DateTime.UtcNow;
            // The file name is the write time formatted with NamingFormat. Flushes that format to
            // the same value append to one file; with the default format, that means flushes
            // within the same second.
            var path = Path.Combine(this.settings.DirectoryPath, $"{writeTime.ToString(this.settings.NamingFormat)}.log");

            if (File.Exists(path))
            {
                File.AppendAllLines(path, copy, Encoding.UTF8);
            }
            else
            {
                File.WriteAllLines(path, copy, Encoding.UTF8);
            }

            LastWrittenTimeStamp = writeTime;
            FileWritten?.Invoke(this, new FileWrittenEventArgs(path));
        }

    }
}
