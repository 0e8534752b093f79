/*
 * Checks the logging library. The tests cover the line format and log ids of Log4NetLog and the
 * embedded configuration of Log4NetManager. They check that FileProvider filters by severity,
 * names its files, and keeps every line written by several threads. They check how
 * ApciModuleLogIntegration splits module log chunks and recovers from a failed flush, and how
 * CircularBuffer drops its oldest entries. The private fakes record provider output or control
 * flushing, and TestLog collects the integration's output.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Torronix.Apis.Logging;
using Torronix.Apis.Logging.FileLogProvider;
using Torronix.Apis.Logging.Log4Net;
using Torronix.Apis.ProductCommunication.Adapter.Common.ApciLogging;
using Xunit;

namespace BeldaRen.Tests.Logging
{
    public class LoggingTests
    {
        private class RecordingProvider : IProvider
        {
            /// <summary>
            /// A blocking collection lets a test wait, with a timeout, for a line that may be
            /// written on another thread.
            /// </summary>
            public readonly BlockingCollection<(string Line, Severity Severity)> Lines = new BlockingCollection<(string, Severity)>();

            public void Write(string logMessage, Severity severity) => Lines.Add((logMessage, severity));
        }

        [Fact]
        public void Log4NetLogHandsATaggedLineToItsProvider()
        {
            var provider = new RecordingProvider();
            ILog log = new Log4NetLog(provider);

            // The file name without its extension and the member name join as
            // "ConnectDonglePage.Connect"; the line number does not show in the expected line.
            log.Warn("dongle lost", @"C:\src\ConnectDonglePage.cs", "Connect", 42);

            Assert.True(provider.Lines.TryTake(out var entry, 5000));
            Assert.Equal("[CSDK]\tConnectDonglePage.Connect\t-\tdongle lost", entry.Line);
            Assert.Equal(Severity.Warn, entry.Severity);
        }

        [Fact]
        public void Log4NetLogIdsAreValidatedAndLastValueWins()
        {
            ILog log = new Log4NetLog(new RecordingProvider());
            Assert.Empty(log.GetLogIds());

            log.AddLogId("Session", "1");
            log.AddLogId("Session", "2");

            // Ids are stored under the prefix "LogIdentifier-", and the second value replaces the
            // first.
            Assert.Equal("2", log.GetLogIds()["LogIdentifier-Session"]);
            Assert.Throws<ArgumentException>(() => log.AddLogId("Session1", "x"));
            // A 101-character value is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => log.AddLogId("Session", new string('x', 101)));
        }

        [Fact]
        public void Log4NetManagerLoadsItsEmbeddedConfiguration()
        {
            var logger = new Log4NetManager().GetLogger();
            new Log4NetProvider(logger).Write("started", Severity.Trace);

            Assert.True(logger.IsDebugEnabled);
            // A severity outside the enum throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Log4NetProvider(logger).Write("x", (Severity)42));
        }

        [Fact]
        public void FileProviderWritesBufferedLinesAtOrAboveItsSeverityToADatedFile()
        {
            var directory = Path.Combine(Path.GetTempPath(), "filelog-" + Guid.NewGuid());
            var provider = new FileProvider(new FileProviderSettings(directory, 2), Severity.Info);
            string written = null;
            var done = new ManualResetEventSlim();
            provider.FileWritten += (s, e) => { written = ((FileWrittenEventArgs)e).Path; done.Set(); };

            // Trace is below the provider's Info threshold, so only "first" and "second" reach the
            // file.
            provider.Write("trace line", Severity.Trace);
            provider.Write("first", Severity.Info);
            provider.Write("second", Severity.Error);

            Assert.True(done.Wait(5000));
            // The file name ends in a date, an underscore, a time separated by underscores, and
            // ".log".
            Assert.Matches(@"\d{4}-\d{2}-\d{2}_\d{2}_\d{2}_\d{2}\.log$", written);
            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(written));
        }

        [Fact]
        public void FileProviderKeepsEveryLineWrittenFromSeveralThreads()
        {
            var directory = Path.Combine(Path.GetTempPath(), "filelog-" + Guid.NewGuid());
            using (var stop = new CancellationTokenSource())
            {
                var provider = new FileProvider(new FileProviderSettings(directory, 500), Severity.Info, stop.Token);
                Parallel.For(0, 4, thread =>
                {
                    // Four threads each write 5000 lines, 20000 in all.
                    for (int i = 0; i < 5000; i++) provider.Write($"{thread} {i}", Severity.Info);
                });

                // Cancelled, the provider writes out what it still holds.
                stop.Cancel();
                int Lines()
                {
                    // A file that is still being written can throw here; returning -1 keeps the
                    // wait going.
                    try { return Directory.GetFiles(directory).Sum(file => File.ReadAllLines(file).Length); }
                    catch (IOException) { return -1; }
                }

                Assert.True(SpinWait.SpinUntil(() => Lines() == 20000, 5000), $"{Lines()} of 20000 lines written");
            }
        }

        private class NoFlusher : IApciLogFlusher
        {
            public void Flush()
            {
            }
        }

        /// <summary>
        /// Fails its first flush and pushes one API line into the stream on its second.
        /// </summary>
        private class FlusherFailingOnce : IApciLogFlusher
        {
            /// <summary>
            /// Only the second flush writes into the stream.
            /// </summary>
            private readonly Stream stream;
            private int flushes;

            public FlusherFailingOnce(Stream stream) => this.stream = stream;

            public void Flush()
            {
                flushes++;
                if (flushes == 1)
                {
                    throw new IOException("Module log is busy");
                }

                if (flushes == 2)
                {
                    var bytes = Encoding.UTF8.GetBytes("API ReadFreezeFrame ExecuteAsync\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        [Fact]
        public void ApciModuleLogIntegrationLogsEachApiLineOfAChunkAlone()
        {
            // One chunk of 100 lines that starts and ends with an API line.
            var lines = new[] { "API ReadDtc ExecuteAsync" }.Concat(Enumerable.Range(1, 98).Select(i => "line " + i)).Concat(new[] { "API ReadDtc Completion" });
            // The whole chunk is already in the stream before the integration starts, one line per
            // "\n".
            var stream = new ThreadSafeMemoryStream();
            var bytes = Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n");
            stream.Write(bytes, 0, bytes.Length);
            var log = new TestLog();
            using (var stop = new CancellationTokenSource())
            {
                // The constructor starts the transfer itself; cancelling the token stops it.
                new ApciModuleLogIntegration(stream, log, new NoFlusher(), stop.Token, 10);
                // The sleep lets any extra lines arrive, so the count check below would catch
                // them.
                SpinWait.SpinUntil(() => stream.Length == 0 && log.Lines.Count >= 3, 5000);
                Thread.Sleep(100);
                stop.Cancel();
            }

            // Each API line is logged alone at INFO, and the 98 lines between them form one TRACE
            // entry.
            Assert.Equal(new[] { "INFO", "TRACE", "INFO" }, log.Lines.Select(line => line.Split(' ')[0]).ToArray());
            Assert.EndsWith("API ReadDtc ExecuteAsync", log.Lines.First());
            Assert.EndsWith("API ReadDtc Completion", log.Lines.Last());

            // A flush that fails once does not end the transfer: the next pass takes what the module pushes then.
            var laterLog = new TestLog();
            using (var stop = new CancellationTokenSource())
            {
                // The stream was emptied by the first transfer, so its only content is the line
                // this flusher writes on its second flush.
                new ApciModuleLogIntegration(stream, laterLog, new FlusherFailingOnce(stream), stop.Token, 10);
                Assert.True(SpinWait.SpinUntil(() => laterLog.Lines.Any(line => line.StartsWith("INFO")), 5000), "no module log transferred after a failed flush");
                stop.Cancel();
            }

            Assert.EndsWith("API ReadFreezeFrame ExecuteAsync", laterLog.Lines.Single(line => line.StartsWith("INFO")));
            // The failed flush is logged at ERROR with the exception message.
            Assert.Contains(laterLog.Lines, line => line.StartsWith("ERROR") && line.Contains("Module log is busy"));
        }

        [Fact]
        public void CircularBufferDropsTheOldestAndFlushEmptiesIt()
        {
            // With capacity 2, adding "c" drops "a"; Flush returns the rest oldest first and
            // empties the buffer.
            IBuffer buffer = new CircularBuffer(2);
            buffer.Add("a");
            buffer.Add("b");
            buffer.Add("c");

            Assert.Equal(new[] { "b", "c" }, buffer.Flush());
            Assert.Empty(buffer.Flush());
        }
    }
}
