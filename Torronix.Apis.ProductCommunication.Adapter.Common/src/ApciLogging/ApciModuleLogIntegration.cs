/*
 * Periodically moves the diagnostic module's buffered log lines into the application log. The
 * constructor starts a background loop that waits the interval, asks the flusher to push pending
 * module logs, then reads every line from the shared stream. Lines are handled 100 at a time and
 * split by BlockReader. API ExecuteAsync and Completion lines go out as Info under their logging
 * rules, and other blocks go out as Trace tagged with a flush id and a running block number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using System.Text.RegularExpressions;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.ApciLogging
{
    public class ApciModuleLogIntegration
    {
        /// <summary>
        /// Blocks never span chunks. Example: 250 lines are handled as 100, 100 and 50, so a run of
        /// ordinary lines that crosses a boundary is logged as two blocks.
        /// </summary>
        private const int NumberOfApciLogsToMerge = 100;

        /// <summary>
        /// Construction alone starts the loop, with a default interval of 6000 ms. Cancellation is
        /// checked only at the top of each pass, so the loop ends when the next pass begins.
        /// </summary>
        public ApciModuleLogIntegration(ThreadSafeMemoryStream stream, ILog log, IApciLogFlusher apciLogFlusher, CancellationToken cancellationToken = default(CancellationToken), int logFlushTimerMilliseconds = 6000)
        {
            Stream = stream ?? throw new ArgumentNullException(nameof(ThreadSafeMemoryStream));
            Log = log ?? throw new ArgumentNullException(nameof(Log));
            ApciLogFlusher = apciLogFlusher ?? throw new ArgumentNullException(nameof(ApciLogFlusher));
            CancellationToken = cancellationToken;
            LogFlushTimerMilliseconds = logFlushTimerMilliseconds;

            EnableRunnerTask();
        }

        private ThreadSafeMemoryStream Stream { get; }

        private ILog Log { get; }

        private IApciLogFlusher ApciLogFlusher { get; }

        private int LogFlushTimerMilliseconds { get; }

        public CancellationToken CancellationToken { get; }

        private void EnableRunnerTask()
        {
             // The token here only keeps the loop from starting if it is already cancelled; the
             // returned task is not stored.
             Task.Factory.StartNew(async () => await Runner(), CancellationToken);
        }

        private async Task Runner()
        {
            while (true)
            {
                CancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(LogFlushTimerMilliseconds);
                // The finally block writes out the stream even when Flush throws; a failed flush or
                // read is logged and the next pass tries again.
                try
                {
                    try
                    {
                        ApciLogFlusher.Flush();
                    }
                    finally
                    {
                        if (Stream.Length > 0)
                        {
                            LogContentOfApciLogStream();
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error($"Transferring the module log failed. {exception}");
                }
            }
        }

        private void LogContentOfApciLogStream()
        {
            var extractState = ReadLines(Stream).ToList();
            // One flush id per pass ties its Trace entries together; blockNumber counts every
            // block of the pass across chunks, starting at 0.
            var flushId = Guid.NewGuid();
            var blockNumber = 0;
            while (extractState.Count > 0)
            {
                var numberOfLogsToRead = extractState.Count > NumberOfApciLogsToMerge ? NumberOfApciLogsToMerge : extractState.Count;
                var mergedLogBlocks = new List<string>();
                var blockReader = new BlockReader(extractState.Take(numberOfLogsToRead));

                var logBlock = blockReader.ReadNextBlock();
                while (logBlock != null)
                {
                    mergedLogBlocks.Add(string.Join(Environment.NewLine, logBlock));

                    logBlock = blockReader.ReadNextBlock();
                }

                foreach (var mergedLogBlock in mergedLogBlocks)
                {
                    // BlockReader puts lines matching these same patterns into single-line blocks,
                    // and a joined block cannot match across a line break, so only those single
                    // API lines reach Info.
                    if (Regex.Match(mergedLogBlock, @"\bAPI\b.*\bExecuteAsync\b").Success)
                    {
                        Log.Info($"[{LoggingRules.APCI_ONLINE_EXTERNAL_API_CALL}] {mergedLogBlock}");
                        blockNumber++;
                    }
                    else if (Regex.Match(mergedLogBlock, @"\bAPI\b.*\bCompletion\b").Success)
                    {
                        Log.Info($"[{LoggingRules.APCI_ONLINE_EXTERNAL_API_CALL_RESPONSE}] {mergedLogBlock}");
                        blockNumber++;
                    }
                    else
                    {
                        var message = $"{Environment.NewLine}{mergedLogBlock}{Environment.NewLine} | FlushId: {flushId} | Block: {blockNumber}";
                        Log.Trace(message);
                        blockNumber++;
                    }
                }

                // Drops the processed chunk; the outer loop ends once every line is handled.
                extractState.RemoveRange(0, numberOfLogsToRead);
            }
        }

        /// <summary>
        /// Reads lines from stream.
        /// </summary>
        /// <param name="stream">Stream to read</param>
        /// <returns>Every line from stream</returns>
        private IEnumerable<string> ReadLines(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                while (!reader.EndOfStream)
                {
                    yield return reader.ReadLine();
                }
            }
        }
    }
}
