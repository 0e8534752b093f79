/*
 * Reads J1587 nodes through an APCI node request and pushes them to observers as
 * J1587NodeReaderResponse messages. Unless a forced read-out is asked for, ExecuteAsync first
 * looks for a cached response keyed by protocol and request flags and, on a hit, emits it and
 * completes. Otherwise it hooks the request's progress and completion events, then starts the
 * request. Progress events emit filtered partial batches and add them to a shared node list. The
 * completion event emits only nodes not yet sent, caches the whole list and completes, first
 * emitting a warning if any node lacks a main software part number.
 */
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Reactive.Concurrency;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.Cache;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
	/// <summary>
	/// J1587 implementation of the INodeReaderAdapter interface.
	/// </summary>
	internal sealed class J1587NodeReaderAdapter : AdapterBase<INodeReaderAdapter>, INodeReaderAdapter
	{
		private bool alreadyDisposed;
		private readonly ILog log;
		private readonly ChainOfResponsibility<ITea2Node, Node> requestedPropertyHandler;
		private readonly INodeRequest nodeRequest;
		private readonly ICache cache;
		private readonly IEnumerable<NodeId> filter;
		private readonly bool forcedReadOut;
		/// <summary>
		/// Every node already emitted; used to drop duplicates on completion, as the cached
		/// payload, and for the final rule check.
		/// </summary>
		private readonly List<Node> nodes;
		private IDisposable progressSubscription;
		private IDisposable completedSubscription;

		/// <summary>
		/// Initializes a new instance of the <see cref="J1587NodeReaderAdapter"/> class.
		/// </summary>
		/// <param name="log">Logger</param>
		/// <param name="request">The adaptee request.</param>
		/// <param name="propertyHandler">Chain of handlers for mapping information that is request specific, but not supported by APCI.</param>
		/// <param name="subject">The subject to be used by the observer of the response from the adapter.</param>
		/// <param name="identifier">The adapter request identifier</param>
		/// <param name="correlationId">The command request identifier to correlate batch commands</param>
		/// <param name="cache">The cache implementation</param>
		/// <param name="filter">Node filter</param>
		internal J1587NodeReaderAdapter(ILog log, INodeRequest request, ChainOfResponsibility<ITea2Node, Node> propertyHandler, ISubject<IResponse> subject,
			Guid identifier, Guid correlationId, ICache cache, IEnumerable<NodeId> filter, ProgressStatus progress, bool forcedReadOut)
			: base(subject, progress)
		{
			nodeRequest = request ?? throw new ArgumentNullException(nameof(request));
			requestedPropertyHandler = propertyHandler ?? throw new ArgumentNullException(nameof(propertyHandler));
			this.log = log;
			this.cache = cache;
			Identifier = identifier;
			CorrelationId = correlationId;
			this.filter = filter;
			nodes = new List<Node>();
			this.forcedReadOut = forcedReadOut;
		}

		/// <inheritdoc/>
		public Protocols Protocol => Protocols.J1587;

		/// <inheritdoc/>
		public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnScheduler = null)
		{
			log.Trace("Entering");
			// On a cache hit the response has already gone out through OnNext, and the method
			// returns null rather than an observable.
			if (!forcedReadOut && FoundAndPropagatedFromCache())
			{
				return null;
			}

			// Handlers are attached before the request starts so that no early progress or
			// completion event is lost.
			SetupSubscriptions();
			Apci.ApciPassword = ApciKeys.ApciPassword;
			// An empty filter means read every node; otherwise at least one filter entry must be
			// for J1587, or the read is skipped and completed at once with no nodes and so no
			// warning.
			if (!filter.Any() || filter.Any(x => x.Protocol == Protocols.J1587))
			{
				try
				{
					log.Trace($"[{LoggingRules.SendSourceAdapter}] J1587NodeReaderAdapter");
					nodeRequest.ExecuteAsync();
				}
				catch (Exception e)
				{
					log.Error($"Failed to execute get nodes request. {e}");
					// A failure to start is passed to observers as an error instead of being
					// thrown to the caller.
					OnError(e.GetExceptionFromApciError());
				}
			}
			else
			{
				log.Warn("No node where indicated for reading");
				OperationCompleted();
			}

			log.Trace("Leaving");
			return Observable.OfType<IResponse>(this.AsObservable());
		}

		#region ExecuteAsync helper method

		private bool FoundAndPropagatedFromCache()
		{
			// The key is the protocol name, an underscore and the request flags, the same key
			// AddItemToCache writes, so a finished read serves later non-forced reads with equal
			// flags.
			if (cache != null && nodeRequest.Properties is NodeRequestProperties properties)
			{
				var responseFromCache =
					cache.GetItem<J1587NodeReaderResponse>($"{Protocols.J1587}_{properties.Flags}");
				if (responseFromCache != null)
				{
					log.Trace($"{responseFromCache.NodeResults?.Count} nodes are return from cache ");
					OnNext(responseFromCache);
					// Progress is set to 100 here because no progress events arrive on the cache
					// path.
					ProgressStatus.UpdateProgress(100);
					OperationCompleted();
					return true;
				}
			}

			return false;
		}

		private void SetupSubscriptions()
		{
			// Earlier subscriptions are disposed so that calling ExecuteAsync again does not
			// handle each event twice.
			progressSubscription?.Dispose();
			completedSubscription?.Dispose();

			progressSubscription = Observable.FromEventPattern<NodeRequestProgressChangedEvent, INodeRequestProgressChangedArgs>(
				h => nodeRequest.ProgressChanged += h,
					h => nodeRequest.ProgressChanged -= h)
				.Subscribe(x =>
				{
					try
					{
						// The trace is written only when UpdateProgress returns true.
						if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
						{
							log.Trace($"[{LoggingRules.NodeProgress}] Percentage: {x.EventArgs.ProgressPercentage}");
						}

						if (x.EventArgs.Nodes != null)
						{
							// A node passes when the filter is empty or some filter Id equals the
							// node Id as a string; the completion handler does not apply this
							// filter.
							var apciNodes = x.EventArgs.Nodes.Where(apciNode => !filter.Any() || filter.Any(node => node.Id == apciNode.Id.ToString())).ToList();

							if (apciNodes.Any())
							{
								IReadOnlyList<Node> collection = GetNodeResults(apciNodes);
								LogNodeInfo(collection);
								// Partial responses are built without Identifier or CorrelationId,
								// unlike the completion response.
								OnNext(new J1587NodeReaderResponse(collection));
								nodes.AddRange(collection);
							}
						}
					}
					catch (Exception ex)
					{
						log.Error($"Failed to get node results. {ex}");
						OnError(ex);
					}
				}, x =>
				{
					log.Error($"Received error event: {x}");
					OnError(x);
				});

			completedSubscription = Observable.FromEventPattern<NodeRequestAsyncCompletedEvent, INodeRequestAsyncCompletedArgs>(
				h => nodeRequest.AsyncOpCompleted += h,
					h => nodeRequest.AsyncOpCompleted -= h)
				.Subscribe(x =>
				{
					// On an error the nodes are not cached and OperationCompleted is not called,
					// so the stream ends with OnError.
					if (x.EventArgs.Error != null)
					{
						log.Error("APCI return Error on completed event");
						log.Trace($"[{LoggingRules.ApciCompleted}] J1587NodeReaderAdapter");
						OnError(x.EventArgs.Error.GetExceptionFromApciError());
					}
					else
					{
						var result = GetNodeResults(x.EventArgs.NodeResults).ToList();

						AddNodesFromCompletedAndOnNext(result);

						AddItemToCache();
						log.Trace($"[{LoggingRules.ApciCompleted}] J1587NodeReaderAdapter");
						OperationCompleted();
					}
				}, x =>
				{
					log.Error($"Received error event: {x}");
					OnError(x);
				});
		}

		private void AddNodesFromCompletedAndOnNext(List<Node> completedNodes)
		{
			// Except keeps distinct completed nodes absent from the list by Node equality; if
			// progress sent A and B and completion returns A, B and C, only C is emitted.
			var newNodes = completedNodes.Except(nodes).ToList();

			if (newNodes.Count > 0)
			{
				var j1587NodeReaderResponse =
					new J1587NodeReaderResponse(newNodes)
					{
						Identifier = Identifier,
						CorrelationId = CorrelationId
					};
				OnNext(j1587NodeReaderResponse);
				nodes.AddRange(newNodes);
			}
		}

		private void AddItemToCache()
		{
			if (cache != null && nodeRequest.Properties is NodeRequestProperties properties)
			{
				log.Trace($"Add J1587NodeReaderResponse with {nodes?.Count} to cache");
				// The cached response holds every accumulated node, not just those from the
				// completion event.
				cache.AddItem($"{Protocols.J1587}_{properties.Flags}", new J1587NodeReaderResponse(nodes));
			}
		}

		private IReadOnlyList<Node> GetNodeResults(IEnumerable<INode> resultNodes)
		{
			var collection = new List<Node>();

			foreach (var item in resultNodes)
			{
				// The cast throws for any INode that is not an ITea2Node; in the progress handler
				// that becomes an OnError.
				var apciNode = (ITea2Node)item;

				// Only the MID is set here; the handler chain maps the remaining request-specific
				// properties onto the node.
				var node = new Node(new MidId(apciNode.Mid.ToString()));
				requestedPropertyHandler.Execute(apciNode, node);

				collection.Add(node);
			}

			return collection;
		}

		private void LogNodeInfo(IEnumerable<Node> nodeResult)
		{
			foreach (var res in nodeResult)
			{
				// Missing values become empty strings so every node still gets one complete debug
				// line.
				var chassisId = res.ProductId?.ChassisId?.ToString() ?? "";
				var hw = res.GetModulesByType(ModuleType.ECU)?.FirstOrDefault()?.PartNumber ?? "";
				var msw = res.GetModulesByType(ModuleType.NativeApplication)?.FirstOrDefault()?.PartNumber ?? "";

				log.Debug($"Read node: {res}; " +
					  $"ChassisId: {chassisId}; " +
					  $"VIN: {res.ProductId?.Vin}; " +
					  $"HW: {hw}; " +
					  $"MSW: {msw}");
			}
		}

		private void OperationCompleted()
		{
			// For example, with nodes A and B where only B has a main software part number, one
			// warning naming B is emitted before completion.
			if (!nodes.All(ApplyRuleSet))
			{
				var faultyNodes = nodes.Where(node => !ApplyRuleSet(node));
				var message = "No complete parameter read could be performed due to the following node's being faulty: " +
							  string.Join(", ", faultyNodes.Select(x => x.NodeId));

				log.Warn(message);

				OnNext(new WarningResponse(new DataMisalignedException(message)));
			}

			OnCompleted();
		}

		private bool ApplyRuleSet(Node node)
		{
			return MainSoftwareRule(node);
		}

		private bool MainSoftwareRule(Node node)
		{
			// A node passes only if its first native application module has a part number that is
			// not blank.
			var module = node.Modules.FirstOrDefault(x => x.Type == ModuleType.NativeApplication);

			return module != null && !string.IsNullOrWhiteSpace(module.PartNumber);
		}
		#endregion

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		protected override void Dispose(bool isCallerDisposeMethod)
		{
			log.Trace("Entering");
			// Repeated Dispose calls return early, so subscriptions and the base are released only
			// once.
			if (alreadyDisposed)
			{
				return;
			}

			alreadyDisposed = true;
			progressSubscription?.Dispose();
			completedSubscription?.Dispose();

			base.Dispose(true);

			log.Trace("Leaving");
		}
	}
}
