/*
 * Builds fault clearance adapters for Tea2 Plus. When no node id has been set, Build returns a
 * vehicle-level clearance adapter that needs no node. Once WithNodeIds has stored an id, Build
 * creates a per-node adapter for the Node that the WithObserver subscription took from a node
 * reader response with a matching id. Because the callback reads nodeId when each response
 * arrives, WithNodeIds has to run before the responses do. The matching response has to arrive
 * before Build, or the per-node request is given a null node. Any failure in Build is logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Builders
{
    internal class Iso15765FaultClearanceAdapterBuilder: AdapterBuilderBase, IFaultClearanceAdapterBuilder
    {
        /// <summary>
        /// Holds only the first id passed to WithNodeIds; it stays null when the method is never
        /// called, and that selects the vehicle-level path in Build.
        /// </summary>
        private NodeId nodeId;
        /// <summary>
        /// Written by the observer callback, so it is only as current as the last matching node
        /// reader response.
        /// </summary>
        private Node node;

        /// <summary>
        /// Instantiate the node clearance adapter builder with the required parameters
        /// </summary>
        /// <param name="apciFactoryRequest">Apci factory request</param>
        public Iso15765FaultClearanceAdapterBuilder(IApciFactoryRequests apciFactoryRequest) : base(apciFactoryRequest)
        {

        }

        /// <summary>
        /// Sets the nodeIds to perform the clearance on
        /// </summary>
        /// <param name="nodeIds">List of nodeIds</param>
        /// <returns>Fault clearance adapter builder</returns>
        public IFaultClearanceAdapterBuilder WithNodeIds(List<NodeId> nodeIds)
        {
            // Rejects both a null list and an empty list with the same exception.
            if (nodeIds == null || !nodeIds.Any())
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            // Only the first id is kept and checked; for [A, B], B is neither stored nor checked
            // for its protocol.
            nodeId = nodeIds.First();
            if (nodeId.Protocol != Protocols.Tea2Plus)
            {
                throw new WrongTypeOfNodeException("A tea2 node is receive instead of Tea2 Plus");
            }
            return this;
        }

        public override IAdapter Build()
        {
            try
            {
                Log.Trace("Entering");
                // A null id means WithNodeIds was never called, which selects clearing for the
                // whole vehicle.
                if (nodeId == null)
                {
                    // This is a VIN level clear fault
                    var vclAdapter = new Iso15765VehicleFaultClearanceAdapter(Log,
                        ApciFactoryRequests.GetVehicleFaultClearingRequest(),
                        Identifier,
                        CorrelationID,
                        Progress);
                    Log.Trace("Leaving");
                    return vclAdapter;
                }

                // Wraps the single captured node in a one-element list for the factory request.
                var adapter = new Iso15765FaultClearanceAdapter(Log,
                    ApciFactoryRequests.GetFaultClearingRequest(new List<Node>() { node }),
                    Identifier,
                    CorrelationID,
                    Progress);
                Log.Trace("Leaving");
                return adapter;
            }
            catch (Exception exc)
            {
                Log.Error($"Unable to build node clear adapter {exc}");
                throw;
            }
        }


        /// <summary>
        /// Subscribes to the observer to retrieve the Node that should be cleared, otherwise no node is send
        /// </summary>
        /// <param name="subject"></param>
        public IFaultClearanceAdapterBuilder WithObserver(Subject<IResponse> subject)
        {
            // Errors and completion from the subject are ignored, so only next values affect the
            // builder.
            subject.Subscribe(
                result =>
                {
                    if (result is Iso15765NodeReaderResponse iso15765NodeReaderResponse)
                    {
                        // The Any check guards FirstOrDefault, so a response without the id leaves
                        // the previously stored node in place; a later matching response replaces
                        // it, and the latest one wins.
                        if (iso15765NodeReaderResponse.NodeResults.Any(n => n.NodeId.Equals(nodeId)))
                        {
                            node = iso15765NodeReaderResponse.NodeResults.FirstOrDefault(x => x.NodeId.Equals(nodeId));
                        }
                    }
                },
                error =>
                {
                },
                () =>
                {
                });
            return this;
        }
    }
}
