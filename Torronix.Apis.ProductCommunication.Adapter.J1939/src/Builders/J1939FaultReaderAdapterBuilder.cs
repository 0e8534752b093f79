/*
 * Builds a J1939 fault reader adapter from node results that arrive on an observed response
 * stream. WithNodeIds sets which J1939 nodes to keep. WithObserver subscribes to the stream and
 * adds matching nodes from each node reader response to a list. Build turns that list into a
 * vehicle fault request tagged with the request-PGN property. WithObserver must run before Build,
 * and WithNodeIds before any response is pushed, because the subscription handler reads the node
 * filter each time a response arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Config;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1939;
using Torronix.ApciPlus.Architecture.Commands.Fault;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Builders
{
    internal sealed class J1939FaultReaderAdapterBuilder : AdapterBuilderBase, IFaultReaderAdapterBuilder
    {
        public J1939FaultReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequest) : base(apciFactoryRequest)
        {
        }

        private List<NodeId> nodes;
        private bool includeExtendedData;
        private List<Node> nodesList;
        private FaultReaderFilter faultReaderFilter;

        public IFaultReaderAdapterBuilder WithFilters(FaultReaderFilter filter)
        {
            faultReaderFilter = filter;
            return this;
        }

        public IFaultReaderAdapterBuilder WithNodeIds(List<NodeId> nodeIds)
        {
            // Ids for other protocols are dropped, so a list holding only non-J1939 ids leaves an
            // empty filter, and an empty filter keeps every node.
            nodes = nodeIds.Where(n => n.Protocol == Protocols.SAEJ1939).ToList();
            return this;
        }

        public IFaultReaderAdapterBuilder WithExtendedData()
        {
            includeExtendedData = true;
            return this;
        }

        public IFaultReaderAdapterBuilder WithObserver(ISubject<IResponse> observer)
        {
            // Each call starts a new collection, and Build later hands this same list instance to
            // the adapter it creates.
            nodesList = new List<Node>();

            observer.Subscribe(
                result =>
                {
                    if (result is J1939NodeReaderResponse j1939NodeReaderResponse)
                    {
                        // An empty filter keeps every node result; otherwise only results whose
                        // NodeId is in the filter are kept. For example, filter [A] with results
                        // [A, B] adds only A.
                        var list = !nodes.Any() ? j1939NodeReaderResponse.NodeResults : j1939NodeReaderResponse.NodeResults.Where(n => nodes.Contains(n.NodeId));
                        nodesList.AddRange(list);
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

        public override IAdapter Build()
        {
            try
            {
                Log.Trace();
                // If WithObserver was never called, or no matching response has arrived yet, the
                // list is null or empty and the build fails with an ArgumentException, which the
                // catch below logs and rethrows.
                if (nodesList == null || !nodesList.Any())
                {
                    throw new ArgumentException("J1939 nodes are missing on fault request");
                }

                //build request
                var request = ApciFactoryRequests.GetVehicleFaultRequest(nodesList);

                request.Properties = GetJ1939Properties();
                var faultAdapter = new J1939FaultReaderAdapter(Log, request, nodesList, Identifier, CorrelationID, Progress);
                
                Log.Trace("Leaving");
                return faultAdapter;
            }
            catch (Exception e)
            {
                Log.Error($"Unable to build fault reader adapter {e}");
                throw;
            }
        }

        private IFaultProperties GetJ1939Properties()
        {
            const J1939FaultProperties properties = J1939FaultProperties.RequestPgn;

            return new J1939FaultRequestProperties(properties);
        }
    }
}
