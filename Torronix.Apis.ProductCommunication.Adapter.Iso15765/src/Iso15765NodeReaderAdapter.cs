using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.Apis.Cache;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    /// <summary>
    /// Iso15765 node reader adapter implementation, the adapter is an observable that exposes a series of responses
    /// The responses produced in this specific implementation holds nodes that is gradually completed when the adapter works.
    /// Evey time we update a node withi the sequence we store it in the local store and then execute the OnNext() of the observable.
    /// When the adapter is completed, the OnCompleted is executed.
    /// </summary>
    internal sealed class Iso15765NodeReaderAdapter
        : AdapterBase<INodeReaderAdapter>, INodeReaderAdapter
    {
        private bool alreadyDisposed;
        private readonly Logging.ILog log;
        private readonly bool forcedReadOut;
        private readonly ChainOfResponsibility<INodeEx, Node> requestedPropertyHandler;
        private readonly List<Node> nodes;
        private INodeRequest nodeRequest;
        private readonly ICache cache;
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765NodeReaderAdapter"/> class.
        /// </summary>
        /// <param name="log">log for Iso15765NodeReaderAdapter</param>
        /// <param name="request">node request that must be executed</param>
        /// <param name="propertyHandler">A converter that handles different properties</param>
        /// <param name="subject">The subject that the adapter will send it's produced observables to</param>
        /// <param name="identifier">Identifier of the session after the command has completed</param>
        /// <param name="correlationId">The correlation id that keeps track of the command</param>
        /// <param name="cache">keep track of read out nodes</param>
        /// <param name="progress">Used to send progress of adapter.</param>
        internal Iso15765NodeReaderAdapter(Logging.ILog log, INodeRequest request,
            ChainOfResponsibility<INodeEx, Node> propertyHandler,
            ISubject<IResponse> subject, Guid identifier, Guid correlationId, ICache cache,
            ProgressStatus progress, bool forcedReadOut)
            : base(subject, progress)
        {
            this.nodeRequest = request ?? throw new ArgumentNullException(nameof(request));
            this.requestedPropertyHandler = propertyHandler ?? throw new ArgumentNullException(nameof(propertyHandler));
            this.log = log;
            this.cache = cache;
            Identifier = identifier;
            CorrelationId = correlationId;
            this.nodes = new List<Node>();

            this.forcedReadOut = forcedReadOut;
        }

        /// <summary>
        /// Gets the protocol for this adapter
        /// </summary>
        public Protocols Protocol { get { return Protocols.Iso15765; } }

        /// <summary>
        /// Implements IExecutable.ExecuteAsync. Start executing the task defined by this adapter.
        /// Returns null if a cached node is propagated
        /// </summary>
        public IObservable<IResponse> ExecuteAsync(
            CancellationToken cancelToken = default(CancellationToken),
            IScheduler subscribeOnScheduler = null)
        {
            log.Trace(LogMessage.ENTERING);
            // When a cached response exists and no forced readout is requested, the cached nodes
            // are emitted and completed synchronously, and null is returned instead of an
            // observable; callers must handle the null.
            if (!forcedReadOut && FoundAndPropagatedFromCache())
            {
                log.Trace(LogMessage.LEAVING);
                return null;
            }

            // Subscribe events from adapter defined by vendor
            SetupSubscriptions();
            try
            {
                log.Trace($"[{LoggingRules.ISO15765}] Iso15765NodeReaderAdapter");
                // Results arrive later through the events subscribed above, so the subscriptions
                // must exist before the request starts or early events would be lost.
                nodeRequest.ExecuteAsync(null);
            }
            catch (Exception e)
            {
                log.Error($"Failed to execute get node results. {e}");
                // A failure to start is reported through OnError, and the observable is still
                // returned so that subscribers receive that error.
                OnError(e.GetExceptionFromApciError());
            }
            log.Trace(LogMessage.LEAVING);

            return Observable.AsObservable(this).OfType<IResponse>();
        }

        private bool FoundAndPropagatedFromCache()
        {
            // Without a cache, or when the request properties are not NodeRequestProperties, no
            // key can be built and a normal readout is performed.
            if (cache!= null)
                {
                    // Convert NodeRequestProperties to cache key
                    if (nodeRequest.Properties is NodeRequestProperties properties)
                    {
                        Iso15765NodeReaderResponse cacheItem =
                            cache.GetItem<Iso15765NodeReaderResponse>(
                                properties.Flags.ToString());

                        if (cacheItem != null)
                        {
                            log.Debug($"{cacheItem.NodeResults?.Count} nodes are return from cache ");
                            base.OnNext(cacheItem);
                            // Progress is forced to 100 because no bus progress events occur when
                            // the result comes from the cache.
                            base.ProgressStatus?.UpdateProgress(100);
                            // OperationCompleted checks the local node list, which is still empty
                            // on the cache path, so no main software warning is raised for cached
                            // nodes.
                            OperationCompleted();
                            return true;
                        }
                    }
                }
                return false;
        }

        /// <summary>
        /// Performs the subscriptions needed, so that the node reader adapter can be used.
        /// </summary>
        private void SetupSubscriptions()
        {
            // Subscribes to callback created by Tea2Plus
            subscriptions.Add(Observable
                .FromEventPattern<NodeRequestProgressChangedEvent, INodeRequestProgressChangedArgs>(
                    h => nodeRequest.ProgressChanged += h,
                    h => nodeRequest.ProgressChanged -= h)
                .Subscribe(
                    x =>
                    {
                        //get progress
                        var progress = x.EventArgs.ProgressPercentage;
                        //update progress and pass to the adapter.
                        try
                        {
                            if (base.ProgressStatus != null)
                            {
                                // UpdateProgress returns whether the percentage went up, and only
                                // increases are logged, which keeps repeated or falling values out
                                // of the trace.
                                bool hasIncreased = base.ProgressStatus.UpdateProgress(progress);

                                if (hasIncreased)
                                {
                                    log.Trace($"[{LoggingRules.LOG17}] Percentage: {x.EventArgs.ProgressPercentage}");
                                }
                            }

                            // Progress events may carry no nodes; in that case only the percentage
                            // is applied.
                            if (x.EventArgs.Nodes != null)
                            {
                                List<Node> nodeResult = GetNodeResults(x.EventArgs.Nodes);
                                LogNodeInfo(nodeResult);
                                Iso15765NodeReaderResponse response = new Iso15765NodeReaderResponse(nodeResult)
                                {
                                    Identifier = this.Identifier,
                                    CorrelationId = this.CorrelationId
                                };

                                // The response is emitted before the nodes are added to the local
                                // list, so the list grows only after subscribers have seen the
                                // batch; the completion handler relies on this list to find nodes
                                // not yet sent.
                                OnNext(response);
                                nodes.AddRange(nodeResult);
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error($"Failed to get node results. {e}");
                            // A failure while converting or emitting nodes ends the observable
                            // with an error.
                            OnError(e);
                        }
                    },
                    x =>
                    {
                        this.log.Error($"Received error event: {x}");
                        this.OnError(x);
                    }));

            // Subscribes to callback created by Tea2Plus
            subscriptions.Add(Observable
                .FromEventPattern<NodeRequestAsyncCompletedEvent, INodeRequestAsyncCompletedArgs>(
                    h => nodeRequest.AsyncOpCompleted += h,
                    h => nodeRequest.AsyncOpCompleted -= h)
                .Subscribe(
                    x => // Next (Successful result)
                    {
                        // A completion event carrying an error ends the stream with that error and
                        // skips the node merge, the cache update and the completion.
                        if (x.EventArgs.Error != null) // Error
                        {
                            this.OnError(x.EventArgs.Error.GetExceptionFromApciError());
                            log.Trace($"[{LoggingRules.LOG19}] Iso15765NodeReaderAdapter Error");
                            log.Error("APCI return Error on completed event");
                            return;
                        }

                        List<Node> completedNodes = GetNodeResults(x.EventArgs.NodeResults);

                        AddNodesFromCompletedAndOnNext(completedNodes);

                        // The cache is filled from the accumulated local list rather than from the
                        // completion event, so it holds every node sent during progress and
                        // completion.
                        AddItemToCache();
                        log.Trace($"[{LoggingRules.LOG19}] Iso15765NodeReaderAdapter : [{string.Join(", ", completedNodes.Select(y => y.NodeId.Id))}]");
                        OperationCompleted();
                    },
                    x => // Error
                    {
                        this.log.Error($"Received error event: {x}");
                        this.OnError(x);
                    }));
        }

        private void AddNodesFromCompletedAndOnNext(List<Node> completedNodes)
        {
            // Add nodes to respons that are containted in node results but are not existing in our local node list
            List<Node> addNodes = completedNodes.Except(nodes).ToList();

            // An empty difference emits nothing, so subscribers get no empty response when every
            // completed node was already streamed.
            if (addNodes.Count > 0)
            {
                var response = new Iso15765NodeReaderResponse(addNodes)
                {
                    Identifier = this.Identifier,
                    CorrelationId = this.CorrelationId
                };

                OnNext(response);
                nodes.AddRange(addNodes);
            }
                     
        }

        private void AddItemToCache()
        {
            // Convert NodeRequestProperties to cache key
            if (cache != null)
            {
                if (nodeRequest.Properties is NodeRequestProperties properties)
                {
                    log.Trace($"Add Iso15765NodeReaderResponse with {nodes?.Count} to cache");
                    // The cache key is the flags value of the request properties as a string. The
                    // same format is used for the lookup, so a later request with equal flags
                    // finds this entry.
                    cache.AddItem(properties.Flags.ToString(), new Iso15765NodeReaderResponse(nodes));
                }
            }

        }

        private List<Node> GetNodeResults(IEnumerable<INode> nodes)
        {
            var nodeResults = new List<Node>();

            foreach (INode item in nodes)
            {
                // This is a direct cast, so an INode that is not a Tea2PlusNode throws
                // InvalidCastException. That exception reaches the catch block of the progress
                // handler and becomes OnError.
                var receivedNode = (Tea2PlusNode)item;

                // Skip node with incomplete NodeName
                if (receivedNode?.NodeName == null)
                {
                   log.Warn("Node with undefined NodeName wasn't converted [partNumber: " + item?.MswPartnumber + "]");
                    continue;
                }

                var node = new Node(new NodeNameId(receivedNode.NodeName.NodeFamily.ToString(),
                                                   receivedNode.NodeName.NodeType.ToString(),
                                                   receivedNode.NodeName.NodePosition.ToString()));

                // The property handler chain copies the requested properties from the received
                // node onto the new Node.
                requestedPropertyHandler.Execute(receivedNode, node);

                nodeResults.Add(node);
            }

            return nodeResults;
        }

        /// <summary>
        /// Simple method for logging of the nodes read durng the adapters execution.
        /// </summary>
        /// <param name="nodeResult"> The node results to log data from. </param>
        private void LogNodeInfo(IEnumerable<Node> nodeResult)
        {
            foreach (Node node in nodeResult)
            {
                // Missing chassis id or part numbers are logged as empty strings so that a single
                // log line is still written for each node.
                string chassiId = node.ProductId?.ChassisId?.ToString() ?? "";
                string hw = node.GetModulesByType(Domain.Products.ModuleType.Hw)?.FirstOrDefault()?.PartNumber ?? "";
                string msw = node.GetModulesByType(Domain.Products.ModuleType.Msw)?.FirstOrDefault()?.PartNumber ?? "";

                log.Debug($"Read node: {node}; " +
                        $"ChassisId: {chassiId}; " +
                        $"VIN: {node.ProductId?.Vin}; " +
                        $"HW: {hw}; " +
                        $"MSW: {msw}");
            }
        }

        private bool ApplyRuleSet(Node node)
        {
            return MainSoftwareRule(node);
        }

        private bool MainSoftwareRule(Node node)
        {
            // A node passes only when its first MSW module has a part number that is not blank. A
            // node with no MSW module fails.
            return
                !string.IsNullOrWhiteSpace(node.Modules.FirstOrDefault(x => x.Type == Domain.Products.ModuleType.Msw)?.PartNumber);
        }

        /// <summary>
        /// Uses the rule engine of this adapter to determine if everything is okay.
        /// </summary>
        private void OperationCompleted()
        {
            // Any node that fails the rule set yields a WarningResponse ahead of completion; the
            // stream still completes normally and does not error.
            if (!nodes.All(ApplyRuleSet))
            {
                // The failing nodes are listed by NodeId so the warning names each unit that lacks
                // main software.
                string nodeIds = $"No complete parameter read could be performed due to the following node's being faulty: " +
                    $"{string.Join(", ", nodes.Where(node => !ApplyRuleSet(node)).Select(x => x.NodeId))}";

                log.Warn(nodeIds);
                OnNext(new WarningResponse(new DataMisalignedException(nodeIds)));
            }

            OnCompleted();
        }

        protected override void Dispose(bool isCallerDisposeMethod)
        {
            log.Trace(LogMessage.ENTERING);
            // The guard makes repeated Dispose calls harmless and releases the base only once.
            if (alreadyDisposed)
            {
                return;
            }

            alreadyDisposed = true;

            subscriptions.Dispose();
            base.Dispose(true);
            log.Trace(LogMessage.LEAVING);
        }
    }
}
