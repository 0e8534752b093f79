/*
 * Builds a J1587 fault reader adapter from nodes gathered through a response subject. WithNodeIds
 * keeps only J1587 ids. WithObserver starts a fresh node list and subscribes, adding nodes from
 * each J1587NodeReaderResponse and filtering them by those ids when any are set at that moment.
 * Build requires at least one collected node. It asks the factory for a vehicle fault request,
 * attaches fault flags chosen by WithExtendedData, and hands the request and nodes to the adapter.
 * The id filter is read inside the callback, so it only affects responses that arrive after
 * WithNodeIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Tea2;
using ISubject = System.Reactive.Subjects.ISubject<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse>;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    internal sealed class J1587FaultReaderAdapterBuilder : AdapterBuilderBase, IFaultReaderAdapterBuilder
    {
        /// <summary>
        /// Holds only J1587 ids; null or empty makes the observer accept every node in a response.
        /// </summary>
        private List<NodeId> nodes;
        /// <summary>
        /// Set only by WithExtendedData and read in GetTea2Properties to add the WantTimes flag.
        /// </summary>
        private bool includeExtendedData;
        /// <summary>
        /// Stays null until WithObserver runs; Build throws when it is null or empty.
        /// </summary>
        private List<Node> nodesList;

        public J1587FaultReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests) 
            : base(apciFactoryRequests)
        {
        }

        public IFaultReaderAdapterBuilder WithFilters(FaultReaderFilter filter)
        {
            return this;
        }

        public IFaultReaderAdapterBuilder WithNodeIds(List<NodeId> nodes)
        {
            // Other protocols are dropped silently. Example: ids X (J1587) and Y (another
            // protocol) leave only X. If every id is dropped, the empty list means no filtering at
            // all.
            this.nodes = nodes.Where(n => n.Protocol == Protocols.J1587).ToList();

            return this;
        }

        public IFaultReaderAdapterBuilder WithExtendedData()
        {
            includeExtendedData = true;

            return this;
        }

        public IFaultReaderAdapterBuilder WithObserver(ISubject observer)
        {
            // Each call replaces the list, so Build no longer sees nodes from an earlier
            // subscription, though that subscription keeps feeding the old list.
            nodesList = new List<Node>();
            
            observer.Subscribe(result =>
            {
                var response = result as J1587NodeReaderResponse;

                if (response != null)
                {
                    // Example: with nodes set to X, a response holding X and Z adds only X; with
                    // nodes unset, it adds both.
                    var nodeResults =
                        (nodes == null || !nodes.Any()
                        ? response.NodeResults
                        : response.NodeResults.Where(n => nodes.Contains(n.NodeId)));

                    nodesList.AddRange(nodeResults);
                }

            }, error =>
            {
                
            }, () =>
            {

            });

            return this;
        }

        public override IAdapter Build()
        {
            try
            {
                Log.Trace("Entering");

                // Without nodes there is nothing to address the fault request to, so Build fails
                // before calling the factory.
                if (nodesList == null || !nodesList.Any())
                {
                    throw new ArgumentException("Tea2 nodes are missing on fault request");
                }

                var faultRequest = ApciFactoryRequests.GetVehicleFaultRequest(nodesList);

                // Overwrites whatever properties the factory put on the request.
                faultRequest.Properties = GetTea2Properties();

                var faultReaderAdapter = new J1587FaultReaderAdapter(Log,
                                                                faultRequest, 
                                                                nodesList,
                                                                Identifier, 
                                                                CorrelationID, 
                                                                Progress);

                Log.Trace("Leaving");

                return faultReaderAdapter;
            }
            catch (Exception e)
            {
                Log.Error($"Unable to build fault reader adapter {e}");
                throw;
            }
        }

        private IFaultProperties GetTea2Properties()
        {
            // Starts from no flags. Example: with extended data the result is UseFaultTable |
            // DisableNetworkManagementMessages | WantTimes; without it, only the first two.
            FaultProperty property = 0;

            property |= FaultProperty.UseFaultTable;
            property |= FaultProperty.DisableNetworkManagementMessages;

            if (includeExtendedData)
            {
                property |= FaultProperty.WantTimes;
            }

            return new FaultProperties(property);
        }
    }
}
