/*
 * Builds a J1587 fault clearance adapter from nodes that arrive through a response subject.
 * WithObserver subscribes to the subject and appends the nodes of each J1587NodeReaderResponse to
 * a shared list. WithNodeIds can narrow which of those nodes are used. Build then passes either
 * the matching subset or the whole list to the factory's fault-clearing request. Build only sees
 * nodes that were emitted after the subscription and before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    internal class J1587FaultClearanceAdapterBuilder : AdapterBuilderBase, IFaultClearanceAdapterBuilder
    {
        /// <summary>
        /// Stays null until WithNodeIds is called; null or empty means Build uses every collected
        /// node.
        /// </summary>
        private List<NodeId> nodeIds;
        /// <summary>
        /// Only the subscription in WithObserver fills this list and nothing clears it, so repeated
        /// or duplicate responses keep appending.
        /// </summary>
        private readonly List<Node> nodeList = new List<Node>();

        public J1587FaultClearanceAdapterBuilder(IApciFactoryRequests apciFactoryRequest) 
            : base(apciFactoryRequest)
        {
        }

        public override IAdapter Build()
        {
            try
            {
                Log.Trace("Entering");

                // Example: nodeIds holds A and nodeList holds A and B, so the request gets only A;
                // if no id matches, an empty list is passed rather than all nodes.
                var nodeClearAdapter = nodeIds != null && nodeIds.Any()
                    ? new J1587FaultClearanceAdapter(
                        Log,
                        ApciFactoryRequests.GetFaultClearingRequest(
                            nodeList.Where(n => nodeIds.Contains(n.NodeId)).ToList()),
                        Identifier,
                        CorrelationID,
                        Progress)
                    : new J1587FaultClearanceAdapter(
                        Log,
                        ApciFactoryRequests.GetFaultClearingRequest(nodeList),
                        Identifier,
                        CorrelationID,
                        Progress);

                Log.Trace("Leaving");

                return nodeClearAdapter;
            }
            catch (Exception e)
            {
                Log.Error($"Unable to build node clear adapter {e}");
                // The exception is logged and rethrown unchanged, so callers still see the
                // original stack.
                throw;
            }
        }

        public IFaultClearanceAdapterBuilder WithNodeIds(List<NodeId> nodeIds)
        {
            // The list is stored before the protocol check, so it stays set even when the check
            // below throws.
            this.nodeIds = nodeIds ?? throw new ArgumentNullException(nameof(nodeIds));

            // One non-J1587 id is enough to reject the whole list.
            if (nodeIds.Any(n => n.Protocol != Protocols.J1587))
            {
                throw new WrongTypeOfNodeException("A Tea2 plus node is receive instead of Tea2");
            }

            return this;
        }

        public IFaultClearanceAdapterBuilder WithObserver(Subject<IResponse> subject)
        {
            // Responses of any other type are ignored, as are values the subject emitted before
            // this subscription.
            subject.Subscribe(result => { 
                if (result is J1587NodeReaderResponse response)
                {
                    nodeList.AddRange(response.NodeResults);
                }
            },error =>
            {
                
            },() =>
            {
                
            });
            return this;
        }
    }
}
