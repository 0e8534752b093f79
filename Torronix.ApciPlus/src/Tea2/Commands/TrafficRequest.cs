/*
 * Listens to the J1587 bus for a while and counts the messages of each MID. The bus is quiet when
 * no message was heard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.TrafficRequest;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Tea2
{
    /// <summary>
    /// Counting runs on the calling thread, or on the CommandThread with ExecuteAsync; CancelAsync
    /// ends the listening loop at its next turn.
    /// </summary>
    public class TrafficRequest : ITrafficRequest
    {
        /// <summary>
        /// The most messages the mailbox keeps until they are read.
        /// </summary>
        private const uint MailboxSize = 1000;
        /// <summary>
        /// The pause taken when the mailbox is empty, so an idle bus is polled at most about 50
        /// times a second instead of in a tight loop.
        /// </summary>
        private const int ReadIntervalMs = 20;

        private readonly CommandThread thread = new CommandThread("Tea2 traffic request");

        public TrafficRequest(IConnection connection)
        {
            Connection = connection;
            Priority = CommandThread.LowestPriority;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        /// <summary>
        /// How long to listen, in milliseconds.
        /// </summary>
        public int DurationMs { get; set; }

        public event TrafficRequestAsyncCompletedEvent AsyncOpCompleted;

        public event TrafficRequestProgressChangedEvent ProgressChanged;

        public ITrafficRequestResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState = null)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new TrafficRequestAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private ITrafficRequestResults Run(object userState)
        {
            IApciService service = CommandService.Get(Connection, this);
            var counts = new Dictionary<int, uint>();
            // The mailbox is created before the try, so the finally deletes it however the loop
            // ends.
            byte mailbox = service.CreateMailbox(MailboxSize, 0);
            try
            {
                var stopwatch = Stopwatch.StartNew();
                int lastPercentage = 0;
                // A DurationMs of 0 or less skips the loop entirely, which gives an empty count
                // and a quiet bus.
                while (stopwatch.ElapsedMilliseconds < DurationMs && !thread.IsCancelRequested)
                {
                    J1587ReceiveMessage message = service.GetNextMessage(mailbox);
                    if (message == null)
                    {
                        Thread.Sleep(ReadIntervalMs);
                    }
                    else if (message.Length > 1)
                    {
                        // The message starts with its priority byte; the MID follows.
                        int mid = message.Message[1];
                        // A MID not seen yet gives a count of 0, so its first message stores 1.
                        counts.TryGetValue(mid, out uint count);
                        counts[mid] = count + 1;
                    }

                    // For example, DurationMs 2000 with 500 ms elapsed gives 25. Max avoids
                    // dividing by zero, and Min caps the value at 100 when the last turn runs past
                    // the duration.
                    int percentage = (int)Math.Min(100, stopwatch.ElapsedMilliseconds * 100 / Math.Max(DurationMs, 1));
                    // An event is raised only when the whole percentage changes, not on every
                    // message.
                    if (percentage != lastPercentage)
                    {
                        lastPercentage = percentage;
                        ProgressChanged?.Invoke(this, new TrafficRequestProgressChangedArgs(percentage, userState));
                    }
                }
            }
            finally
            {
                // The mailbox is deleted even when reading throws or the request is cancelled.
                service.DeleteMailbox(mailbox);
            }

            return new TrafficRequestResults(counts);
        }
    }

    public class TrafficRequestResults : ITrafficRequestResults
    {
        public TrafficRequestResults(Dictionary<int, uint> midsWithMessageCount)
        {
            MidsWithMessageCount = midsWithMessageCount;
        }

        /// <summary>
        /// This is also true when listening was cancelled before any message arrived.
        /// </summary>
        public bool BusQuiet => MidsWithMessageCount.Count == 0;

        public Dictionary<int, uint> MidsWithMessageCount { get; }
    }
}
