using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Builders;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Engine;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models;
using Torronix.Apis.ProductCommunication.Adapter.J1939.OnlineStorageClientData;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using INodeRequest = Torronix.ApciPlus.Architecture.Commands.INodeRequest;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Commands
{
    /// <summary>
    /// Detects the J1939 nodes through a global address claim request
    /// and returns them, optionally with captions from an online data source.
    /// <see cref="J1939NodeProperties"/>
    /// </summary>
    internal class J1939NodeRequest : J1939RequestBase, INodeRequest
    {
        /// <summary>
        /// The node request default node detection timeout in milliseconds
        /// </summary>
        private const int NodeRequestDefaultNodeDetectionTimeoutMs = 2000;

        /// <summary>
        /// The J1939 node request properties
        /// </summary>
        private J1939NodeRequestProperties nodeRequestProperties;
        private Task<INodeResults> task;
        private CancellationToken cancellationToken;
        private CancellationTokenSource cancellationTokenSource;

        /// <inheritdoc />
        /// <summary>
        /// Gets a mutable list of data sources, which the adapter fills with loaded information.
        /// </summary>
        /// <value>
        /// The list of data sources.
        /// </value>
        public IList<IDataSource> DataSources { get; } = new List<IDataSource>(1);

        /// <inheritdoc />
        public J1939NodeRequest(ILog log, IConnection connection, IJ1939Engine j1939Engine, IJ1939AcknowledgeCache acknowledgeCache) : base(log, connection, j1939Engine, acknowledgeCache)
        {
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public INodeRequestProperties Properties
        {
            get => nodeRequestProperties;
            // Any object that is not a J1939NodeRequestProperties is stored as null, and
            // ExecuteNodeRequest then fails reading its Flags; the failure reaches callers only
            // through AsyncOpCompleted.
            set => nodeRequestProperties = value as J1939NodeRequestProperties;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public INodeRequestFilter Filter { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        public int Priority { get; set; }

        /// <inheritdoc />
        public event NodeRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <inheritdoc />
        public event NodeRequestProgressChangedEvent ProgressChanged;

        /// <inheritdoc />
        public void CancelAsync()
        {
            // Nothing to cancel when no background run was started or it already finished; the
            // finally block in ExecuteNodeRequest clears task, so a finished run also lands here.
            var currentTask = task;
            if (currentTask == null || currentTask.IsCompleted)
                return;

            if (currentTask.IsCanceled)
                return;

            // The token is checked only before the task starts, so a scan already under way still
            // runs to the end and raises its events.
            cancellationTokenSource?.Cancel();
        }

        /// <inheritdoc />
        public INodeResults Execute()
        {
            // The Leaving trace is written before the request runs, so it does not mark the end of
            // the work.
            Log.Trace();
            Log.Trace("Leaving");
            return ExecuteNodeRequest();
        }

        /// <inheritdoc />
        public void ExecuteAsync(object userState)
        {
            Log.Trace();
            // A fresh source for every asynchronous start, because the previous one is dropped
            // when its run ends.
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            // Built with new and then started so that the task and token fields are set before the
            // work can reach its finally block.
            task = new Task<INodeResults>(() => ExecuteNodeRequest(userState), cancellationToken);
            task.Start();
            Log.Trace("Leaving");
        }

        /// <summary>
        /// Shared by the synchronous and background paths; both raise ProgressChanged and
        /// AsyncOpCompleted with the same userState, which is null on the synchronous path.
        /// </summary>
        private INodeResults ExecuteNodeRequest(object userState = null)
        {
            Log.Trace();

            var eventArgs = new J1939NodeResults();
            try
            {
                // Acknowledgements left over from an earlier request are dropped so they cannot be
                // matched to this scan.
                AcknowledgeCache.Clear();
                var j1939NodeList = new List<J1939Node>();
                // The base constructor rejects a null connection, but the setter can clear it
                // later; the result is then empty and no error is raised.
                if (Connection == null)
                {
                    Log.Warn("Connection is null.");
                    eventArgs = new J1939NodeResults();
                }
                else
                {
                    j1939NodeList = GetJ1939NodeList(nodeRequestProperties.Flags);
                    eventArgs = new J1939NodeResults(j1939NodeList);
                }

                // Progress is reported only once, at 100, with the final node list; an empty list
                // is reported the same way.
                RaiseProgressChanged(new J1939NodeRequestProgressChangedArgs(j1939NodeList, 100, userState));
                RaiseAsyncOpCompleted(new J1939NodeRequestAsyncCompletedArgs(eventArgs, false, null, userState));
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown: the synchronous caller gets the empty results
                // created at the start, and the error travels only in the completion event.
                RaiseAsyncOpCompleted(new J1939NodeRequestAsyncCompletedArgs(new J1939NodeResults(), false, ex, userState));
            }
            finally
            {
                // Clearing these lets CancelAsync treat the request as idle and lets the next
                // ExecuteAsync start cleanly. Only the background run that owns them clears them.
                var currentSource = cancellationTokenSource;
                var currentTask = task;
                if (currentTask != null && currentTask.Id == Task.CurrentId)
                {
                    Interlocked.CompareExchange(ref task, null, currentTask);
                    Interlocked.CompareExchange(ref cancellationTokenSource, null, currentSource);
                }
            }

            Log.Trace("Leaving");
            return eventArgs;
        }

        /// <summary>
        /// Each answer to the address-claim broadcast becomes one node keyed by its source address;
        /// answers flagged with Error are skipped.
        /// </summary>
        private List<J1939Node> GetJ1939NodeList(J1939NodeProperties j1939NodeProperties)
        {
            Log.Trace();

            // Send global address request for device address claim, to identify vehicle's ECUs
            var pgnList = J1939Engine.RequestPgn(J1939Definitions.DaGlobalAddress, J1939Definitions.DaGlobalAddress, J1939Definitions.PgnAddressClaimed, J1939Definitions.DmDefaultPrio, NodeRequestDefaultNodeDetectionTimeoutMs).Where(x => !x.Error).ToList();
            // Starts empty, so every node gets an empty caption unless online names are loaded.
            IReadOnlyDictionary<byte, string> captions = new Dictionary<byte, string>(pgnList.Count);

            // ReSharper disable once SuspiciousTypeConversion.Global
            var onlineDataSource = DataSources?.OfType<IJ1939OnlineDataSource>().FirstOrDefault();
            // Captions are looked up only when an online source has been added to DataSources and
            // every bit of J1939NodeProperties.All is set in the flags.
            if (onlineDataSource != null && j1939NodeProperties.HasFlag(J1939NodeProperties.All))
            {
                // Addresses the source returns no name for fall back to an empty caption below. If
                // one address answers twice, it is requested twice and becomes two nodes.
                captions = onlineDataSource.GetNodeCaptions(pgnList.Select(x => x.SourceAddress));
            }

            var j1939NodeList = pgnList.Select(pgn => new
                {
                    pgn, caption = captions.ContainsKey(pgn.SourceAddress) ? captions[pgn.SourceAddress] : string.Empty
                })
                .Select(val => new J1939Node(val.pgn.SourceAddress)
                {
                    SACaption = val.caption
                }).ToList();

            Log.Trace("Leaving");
            return j1939NodeList;
        }

        /// <summary>
        /// Raises the <see cref="E:AsyncOpCompleted" /> event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="J1939NodeRequestAsyncCompletedArgs"/> instance containing the event data.</param>
        protected virtual void RaiseAsyncOpCompleted(J1939NodeRequestAsyncCompletedArgs eventArgs)
        {
            AsyncOpCompleted?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raises the <see cref="E:ProgressChanged" /> event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="J1939NodeRequestProgressChangedArgs"/> instance containing the event data.</param>
        protected virtual void RaiseProgressChanged(J1939NodeRequestProgressChangedArgs eventArgs)
        {
            ProgressChanged?.Invoke(this, eventArgs);
        }
    }
}
