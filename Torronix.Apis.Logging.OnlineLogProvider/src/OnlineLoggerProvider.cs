/*
 * Queues device log messages and posts them as JSON to the gateway's log path from a background
 * loop that the constructor starts. Write sends messages at or above the current severity to
 * incomingBuffer. Once a gateway is set, each cycle moves them to outgoingBuffer, posts them with
 * the device identifier, then waits delayTime milliseconds. Lower-severity messages go to the
 * IBuffer and leave only through FlushMessagesOfLowSeverity, which posts them as a bare array.
 * Both send paths make up to four attempts through SendLog, and cancelling the token ends the
 * loop.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Security;
using Torronix.Apis.ServicesGateway;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Torronix.Apis.Logging.OnlineLogProvider
{
    public class OnlineLoggerProvider : IProvider, IDisposable
    {
        private const string logRelativePath = "map/logs/";

        /// <summary>
        /// Read once in the constructor and attached to every LogItem that PostLogs sends.
        /// </summary>
        private readonly string DeviceId;

        private readonly CancellationToken loggingMonitor;

        private readonly CancellationTokenSource runnerCancellation;

        private readonly int delayTime; //10 seconds

        internal readonly ConcurrentQueue<string> incomingBuffer = new ConcurrentQueue<string>();
        /// <summary>
        /// Filled by the runner loop and replaced with a new queue after each post.
        /// </summary>
        internal ConcurrentQueue<string> outgoingBuffer = new ConcurrentQueue<string>();

        /// <summary>
        /// Holds messages below logSeverity; when null, such messages are dropped.
        /// </summary>
        private readonly IBuffer buffer;

        /// <summary>
        /// Until this is set, the runner loop only waits, so messages pile up in incomingBuffer.
        /// </summary>
        private IPingAccessGateway gateway;

        private Severity logSeverity;

        private Task runningLog;

        public OnlineLoggerProvider(Severity logSeverity, IDeviceIdReader deviceIdReader,
            int delay = 10000, CancellationToken token = default)
            : this(logSeverity, deviceIdReader, new CircularBuffer(), delay, token)
        {
        }

        public OnlineLoggerProvider(Severity logSeverity, IDeviceIdReader deviceIdReader, IBuffer buffer,
            int delay = 10000, CancellationToken token = default)

        {
            this.logSeverity = logSeverity;
            this.buffer = buffer;

            if (deviceIdReader == null)
            {
                throw new ArgumentNullException(nameof(deviceIdReader), "DeviceIdReader is required.");
            }

            DeviceId = deviceIdReader.GetDeviceId();

            delayTime = delay;
            runnerCancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
            loggingMonitor = runnerCancellation.Token;
            // The loop starts at construction, so no separate start call is needed.
            EnableRunnerTask();
        }

        public void SetPingAccessGateway(IPingAccessGateway gateway)
        {
            this.gateway = gateway;
        }

        public void ChangeSeverityLevel(Severity severity)
        {
            logSeverity = severity;
        }

        internal void EnableRunnerTask()
        {
            // Prevents a second loop from starting.
            if (runningLog == null)
            {
                runningLog = Task.Factory.StartNew(async () => { await LogRunner(); }, loggingMonitor);
            }
        }

        private async Task LogRunner()
        {
            loggingMonitor.ThrowIfCancellationRequested();
            bool run = true;

            while (run && !loggingMonitor.IsCancellationRequested)
            {
                if (gateway != null)
                {
                    // Drains only what is queued now; messages written during a post wait for the
                    // next cycle.
                    while (incomingBuffer.TryDequeue(out string message))
                    {
                        outgoingBuffer.Enqueue(message);
                    }

                    if (outgoingBuffer.Count > 0)
                    {
                        try
                        {
                            await PostLogs(outgoingBuffer, loggingMonitor);
                            // Replaced even when all four attempts failed, so those messages are
                            // not sent again on a later cycle.
                            outgoingBuffer = new ConcurrentQueue<string>();
                            loggingMonitor.ThrowIfCancellationRequested();
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation from the check above or from SendLog's one-second pause
                            // stops the loop.
                            run = false;
                        }
                    }
                }

                try
                {
                    await Task.Delay(delayTime, loggingMonitor);
                }
                catch (OperationCanceledException)
                {
                    run = false;
                }
            }

            // Sends what is still in incomingBuffer, waiting at most five seconds. The cancelled
            // token is not passed on, so these sends still go out.
            Task.WaitAll(new[] { PostLogs(incomingBuffer, CancellationToken.None) }, 5000);
        }

        /// <summary>
        /// The caller attributes are filled from the call site in PostLogs, not from whoever wrote
        /// the original log.
        /// </summary>
        private string CreateTraceLog(string message, Severity severity = Severity.INFO, [CallerFilePath]string filePath = "",
            [CallerMemberName]string member = "", [CallerLineNumber]int number = 0)
        {
            return $"{DateTimeOffset.Now.ToString("O", CultureInfo.InvariantCulture)} {severity}: {message} | FilePath: {filePath} | MemberName: {member} | LineNumber: {number} | ThreadId: {Environment.CurrentManagedThreadId}";
        }

        private string ExtractPreviousLogMessage(ConcurrentQueue<string> buffer)
        {
            if (buffer.IsEmpty)
            {
                return string.Empty;
            }

            // Takes the first queued entry's text before its first '|'.
            return buffer.First().Split('|').FirstOrDefault();
        }

        private async Task PostLogs(ConcurrentQueue<string> buffer, CancellationToken token)
        {
            if (buffer.IsEmpty)
            {
                return;
            }

            var tries = 4;
            var json = JsonConvert.SerializeObject(new LogItem
            {
                Logs = buffer,
                DeviceId = DeviceId
            });

            // Example: two messages fail on the first attempt, so attempt two sends three entries,
            // the third a trace note quoting the first message; after four failures the queue
            // holds five.
            for (int i = 0; i < tries; i++)
            {
                if (i > 0)
                {
                    // The note goes into the same queue being posted, so the caller's queue grows
                    // too.
                    buffer.Enqueue(CreateTraceLog($"Previous sending failed. " +
                        $"Attempt {i + 1} in progress. Previous message contained: {ExtractPreviousLogMessage(buffer)}", Severity.INFO));

                    json = JsonConvert.SerializeObject(new LogItem
                    {
                        Logs = buffer,
                        DeviceId = DeviceId
                    });
                }

                if (await SendLog(json, token))
                {
                    break;
                }
            }
        }

        private async Task<bool> SendLog(string json, CancellationToken token)
        {
            try
            {
                var request = new PingAccessRequest(logRelativePath, json);
                // Any exception from the gateway, including a null gateway, counts as a failed
                // attempt.
                await gateway.PostAsync(request, token);

                return true;
            }
            catch (Exception)
            {
                // This pause uses the given token, so cancellation here throws
                // OperationCanceledException to the caller instead of returning false.
                await Task.Delay(1000, token);
            }

            return false;
        }

        private async Task PostBuffer(string[] buffer)
        {
            if (buffer == null || !buffer.Any())
            {
                return;
            }

            var tries = 4;
            // Sent without the device identifier and without retry notes.
            var json = JsonConvert.SerializeObject(buffer);

            for (int i = 0; i < tries; i++)
            {
                if (await SendLog(json, loggingMonitor))
                {
                    break;
                }
            }
        }

        public void Write(string logMessage, Severity severity)
        {
            // Equal or higher severity is queued for sending; lower goes to the local buffer.
            if (severity >= logSeverity)
            {
                incomingBuffer.Enqueue(logMessage);
            }
            else if (buffer != null)
            {
                buffer.Add(logMessage);
            }
        }

        public async Task FlushMessagesOfLowSeverity()
        {
            if (buffer != null)
            {
                // PostBuffer skips a null or empty result.
                await PostBuffer(buffer.Flush());
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual async void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Posts only what incomingBuffer holds, then stops the runner loop; callers of
                // Dispose do not wait for it to finish.
                var pending = new ConcurrentQueue<string>();
                while (incomingBuffer.TryDequeue(out string message))
                {
                    pending.Enqueue(message);
                }

                try
                {
                    await PostLogs(pending, loggingMonitor);
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    runnerCancellation.Cancel();
                }
            }
        }
    }
}
