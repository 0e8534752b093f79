/*
 * Reads J1939 nodes through an INodeRequest and pushes them to subscribers as
 * J1939NodeReaderResponse values on the base adapter's observable. Unless a forced read-out is
 * requested, ExecuteAsync first tries the cache. Otherwise it hooks the request's ProgressChanged
 * and AsyncOpCompleted events and only then starts the request. Progress events emit batches of
 * filtered nodes and add them to the nodes list. Completion emits any nodes not yet sent, caches
 * the whole list under a key built from the protocol and the request flags, and completes the
 * stream. Failures from the request or its events end the stream through OnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1939;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939
{
    using Torronix.Apis.Cache;
    using Torronix.ApciPlus.Architecture.Commands;
    using Torronix.ApciPlus.Architecture.Commands.NodeRequest;

    internal sealed class J1939NodeReaderAdapter :
        AdapterBase<INodeReaderAdapter>,
        INodeReaderAdapter
    {
        private readonly ILog log;

        private readonly INodeRequest request;
        private readonly ChainOfResponsibility<IJ1939Node, Node> propertyHandler;
        private readonly ICache cache;
        /// <summary>
        /// Nodes already emitted during this read; used to skip duplicates at completion and as the
        /// content written to the cache.
        /// </summary>
        private readonly List<Node> nodes = new List<Node>();
        /// <summary>
        /// An empty filter means every node is wanted; otherwise entries are matched by Id against
        /// each node's source address.
        /// </summary>
        private readonly IEnumerable<NodeId> filter;
        /// <summary>
        /// When true, the cache lookup is skipped and the request always runs.
        /// </summary>
        private readonly bool forcedReadOut;
        /// <summary>
        /// Both subscriptions are kept so they can be disposed before re-subscribing and once the
        /// request completes.
        /// </summary>
        private IDisposable progressSubscription;
        private IDisposable completedSubscription;

        public J1939NodeReaderAdapter(
            ILog log,
            INodeRequest request,
            ChainOfResponsibility<IJ1939Node, Node> propertyHandler,
            ISubject<IResponse> subject,
            Guid identifier,
            Guid correlationId,
            ICache cache,
            IEnumerable<NodeId> filter,
            ProgressStatus progress,
            bool forcedReadOut)
            : base(subject, progress)
        {
            this.log = log;
            this.request = request;
            this.propertyHandler = propertyHandler;
            this.cache = cache;
            this.filter = filter;
            this.forcedReadOut = forcedReadOut;
            this.Identifier = identifier;
            this.CorrelationId = correlationId;
        }

        /// <inheritdoc />
        public IObservable<IResponse> ExecuteAsync(
            CancellationToken cancelToken = default(CancellationToken),
            IScheduler subscribeOnScheduler = null)
        {
            log.Trace("Entering");

            // A forced read-out skips the cache and always runs the request.
            if (!forcedReadOut)
            {
                // On a cache hit the cached response has already been emitted and the stream
                // completed, so null is returned instead of an observable and callers must handle
                // that.
                if (IsFoundAndPropagatedFromCache())
                {
                    // No response
                    return null;
                }
            }

            // Subscribing before the request starts ensures that events raised as soon as the
            // request runs are handled.
            this.SetupSubscriptions();

            // The request runs only when the filter is empty or names at least one J1939 node;
            // otherwise the stream completes with no response.
            if (!filter.Any() || filter.Any(x => x.Protocol == Protocols.J1939))
            {
                try
                {
                    log.Trace($"[{LoggingRules.ResourceUsage}] J1939NodeReaderAdapter"); //NOSONAR
                    // Results are not taken from this call; they arrive through the
                    // ProgressChanged and AsyncOpCompleted handlers.
                    this.request.ExecuteAsync(null);
                }
                catch (Exception ex)
                {
                    log.Error($"Failed to execute get nodes request. {ex}");
                    // A synchronous failure ends the stream with an error, but the observable is
                    // still returned below, so subscribers see that error.
                    this.OnError(ex.GetExceptionFromApciError());
                }
            }
            else
            {
                log.Warn("No node were indicated for reading");
                this.OnCompleted();
            }

            log.Trace("Leaving");

            // OfType keeps only IResponse items from the base object stream.
            return (this as IObservable<object>).AsObservable().OfType<IResponse>();
        }

        public Protocols Protocol
        {
            get { return Protocols.J1939; }
        }

        private bool IsFoundAndPropagatedFromCache()
        {
            // Without a cache or J1939 request properties there is no key to look up, so the
            // request must run.
            if (this.cache == null || !(request.Properties is J1939NodeRequestProperties properties))
            {
                return false;
            }

            // The key is the protocol followed by "_" and the request flags, the same form
            // AddItemToCache writes, so reads with different flags use separate entries.
            var cachedItem = this.cache.GetItem<J1939NodeReaderResponse>($"{Protocols.J1939}_{properties.Flags}");
            if (cachedItem == null)
            {
                return false;
            }

            log.Trace($"{cachedItem.NodeResults?.Count} nodes are cached.");
            this.OnNext(cachedItem);
            // No request runs on a cache hit, so progress is set straight to 100 before
            // completing.
            this.ProgressStatus.UpdateProgress(100);
            this.OnCompleted();
            return true;
        }

        private void SetupSubscriptions()
        {
            log.Trace("Entering");

            // Disposing earlier subscriptions keeps a repeated ExecuteAsync from handling each
            // event twice.
            progressSubscription?.Dispose();
            completedSubscription?.Dispose();

            progressSubscription = Observable.FromEventPattern<NodeRequestProgressChangedEvent, INodeRequestProgressChangedArgs>(
                    h => { this.request.ProgressChanged += h; },
                    h => { this.request.ProgressChanged -= h; })
                .Subscribe(x =>
                {
                    try
                    {
                        // The percentage is logged only when UpdateProgress reports a change.
                        if (this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                        {
                            log.Trace($"[{LoggingRules.ResourceLoot}] Percentage: {x.EventArgs.ProgressPercentage}"); //NOSONAR
                        }

                        // A progress event may carry only a percentage; in that case nothing is
                        // emitted.
                        if (x.EventArgs.Nodes == null)
                        {
                            return;
                        }

                        var apciNodes = x
                            .EventArgs.Nodes
                            .Where(this.IsInFilter)
                            .ToList();
                        if (!apciNodes.Any())
                        {
                            return;
                        }

                        var nodeResult = this.GetNodeResults(apciNodes);
                        log.Debug(
                            $"Received {nodeResult.Count} nodes: [{string.Join(", ", nodeResult.Select(y => y.NodeId))}]");

                        this.OnNext(new J1939NodeReaderResponse(nodeResult));

                        // Emitted nodes are recorded so that the completion handler sends only
                        // nodes not seen here.
                        nodes.AddRange(nodeResult);
                    }
                    catch (Exception e)
                    {
                        log.Error($"Failed to get node results. {e}");
                        // Any failure while converting or emitting a batch ends the whole stream,
                        // not just that batch.
                        this.OnError(e);
                    }
                }, x =>
                {
                    log.Error($"Received error event: {x}");
                    this.OnError(x);
                });

            completedSubscription = Observable.FromEventPattern<NodeRequestAsyncCompletedEvent, INodeRequestAsyncCompletedArgs>(
                    h => { this.request.AsyncOpCompleted += h; },
                    h => { this.request.AsyncOpCompleted -= h; })
                .Subscribe(x =>
                {
                    // Detaching both handlers first means events raised after completion are
                    // ignored.
                    progressSubscription?.Dispose();
                    completedSubscription?.Dispose();

                    // On an error the stream ends without emitting the final nodes and without
                    // writing the cache.
                    if (x.EventArgs.Error != null)
                    {
                        log.Error("APCI return Error on completed event");
                        log.Trace($"[{LoggingRules.ResourceRelease}] J1939NodeReaderAdapter"); //NOSONAR
                        this.OnError(x.EventArgs.Error.GetExceptionFromApciError());

                        return;
                    }

                    // The completed list holds every node read, so it is filtered as the progress
                    // nodes are.
                    var completedNodes = this.GetNodeResults(x.EventArgs.NodeResults
                        .Where(this.IsInFilter)).ToList();

                    this.AddNodesFromCompletedAndOnNext(completedNodes);

                    // The cache receives every node sent in this run, including those from
                    // progress events, not only the completion batch.
                    this.AddItemToCache();

                    log.Trace($"[{LoggingRules.ResourceRelease}] J1939NodeReaderAdapter"); //NOSONAR
                    this.OnCompleted();
                }, x =>
                {
                    log.Error($"Received error event: {x}");
                    this.OnError(x);
                });

            log.Trace("Leaving");
        }

        private void AddNodesFromCompletedAndOnNext(List<Node> completedNodes)
        {
            // Except compares by Node equality and also drops repeats within the completed list,
            // so if every node was already sent by progress events, no final response is emitted.
            var addedNodes = completedNodes.Except(this.nodes).ToList();
            if (!addedNodes.Any())
            {
                return;
            }

            // Only this final response carries the adapter's Identifier and CorrelationId;
            // progress responses are created without them.
            var response = new J1939NodeReaderResponse(addedNodes)
            {
                Identifier = this.Identifier,
                CorrelationId = this.CorrelationId
            };

            this.OnNext(response);

            this.nodes.AddRange(addedNodes);
        }

        private void AddItemToCache()
        {
            if (this.cache == null || !(this.request.Properties is J1939NodeRequestProperties properties))
            {
                return;
            }

            this.log.Trace($"Add J1939NodeReaderResponse with {this.nodes?.Count} to cache");
            this.cache.AddItem($"{Protocols.J1939}_{properties.Flags}", new J1939NodeReaderResponse(nodes));
        }

        /// <summary>
        /// An empty filter keeps every node; otherwise a node is kept when the filter names its
        /// source address.
        /// </summary>
        private bool IsInFilter(ApciPlus.Architecture.Entities.INode apciNode)
        {
            // The node is treated as IJ1939Node, and its source address is compared as a decimal
            // string with the filter entry's Id, so source address 0 matches Id "0"; the entry's
            // protocol is not checked here.
            return !filter.Any() || filter.Any(node => node.Id == ((IJ1939Node)apciNode).SA.ToString());
        }

        private IReadOnlyList<Node> GetNodeResults(IEnumerable<ApciPlus.Architecture.Entities.INode> resultNodes)
        {
            IList<Node> nodeResult = new List<Node>();
            // The foreach casts each element to IJ1939Node.
            foreach (IJ1939Node node in resultNodes)
            {
                // The node id is the source address as a decimal string, the same form that
                // IsInFilter matches against.
                var actualNode = new Node(new J1939Id(node.SA.ToString()));
                // The property handler chain fills the new Node's properties from the J1939 node.
                this.propertyHandler.Execute(node, actualNode);

                nodeResult.Add(actualNode);
            }

            this.LogNodeInfo(nodeResult);

            return (IReadOnlyList<Node>) nodeResult;
        }

        private void LogNodeInfo(IEnumerable<Node> nodeResult)
        {
            foreach (var node in nodeResult)
            {
                this.log.Debug($"Read node: {node}.");
            }
        }
    }
}
