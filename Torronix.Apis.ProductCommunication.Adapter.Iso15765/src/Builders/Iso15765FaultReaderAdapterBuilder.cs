/*
 * Builds a Tea2 Plus fault reader adapter for the nodes collected from node reader responses.
 * WithNodeIds stores an optional id filter that keeps Tea2 Plus ids only, and WithObserver appends
 * each matching reported node to nodesList as responses arrive. WithFilters and WithExtendedData
 * shape the request. Build requires at least one collected node and asks the factory for a vehicle
 * fault request over those nodes. It sets the fault properties to read and, unless the flags
 * include AllFaults, a status filter derived from the flags. The id filter is read when each
 * response arrives, so WithNodeIds should run before responses are delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Commands.Fault;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Builders
{
    sealed class Iso15765FaultReaderAdapterBuilder : AdapterBuilderBase, IFaultReaderAdapterBuilder
    {
        /// <summary>
        /// Accumulates nodes from node reader responses; Build passes it both to the fault request
        /// and to the adapter.
        /// </summary>
        private List<Node> nodesList = new List<Node>();
        /// <summary>
        /// An id filter applied to incoming responses, not a list of nodes to query directly.
        /// </summary>
        private List<NodeId> nodes = new List<NodeId>();
        private bool includeExtendedData;
        /// <summary>
        /// Stays at the enum's default value when WithFilters is never called.
        /// </summary>
        private FaultReaderFilter faultReaderFilter;

        public Iso15765FaultReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequest)
            : base(apciFactoryRequest) { }

        /// <summary>
        ///     Sets the filter for querying the ECU
        /// </summary>
        /// <param name="filter"> Flags can be masked together </param>
        public IFaultReaderAdapterBuilder WithFilters(FaultReaderFilter filter)
        {
            // HistoricalFaults is accepted only together with PreviouslyActiveFaults; for example,
            // ActiveFaults|HistoricalFaults throws, while PreviouslyActiveFaults|HistoricalFaults
            // passes.
            if (!filter.HasFlag(FaultReaderFilter.PreviouslyActiveFaults)
                && filter.HasFlag(FaultReaderFilter.HistoricalFaults))
            {
                throw new NotSupportedException($"Unsupported filtering flag {filter}");
            }

            faultReaderFilter = filter;

            return this;
        }

        public IFaultReaderAdapterBuilder WithNodeIds(List<NodeId> nodes)
        {
            // Non-Tea2Plus ids are dropped silently. A list with no Tea2 Plus ids therefore
            // becomes empty, and an empty filter accepts every reported node. A null list throws
            // from Where.
            this.nodes = nodes.Where(n => n.Protocol == Protocols.Tea2Plus).ToList();
            return this;
        }

        public IFaultReaderAdapterBuilder WithExtendedData()
        {
            includeExtendedData = true;
            return this;
        }

        /// <summary>
        ///     Subscribes to the observer to retrieve the nodes for which to read faults, otherwise all nodes will be
        ///     scanned
        /// </summary>
        /// <param name="observer"> </param>
        public IFaultReaderAdapterBuilder WithObserver(ISubject<IResponse> observer)
        {
            // Discards nodes collected so far, so only responses that arrive after this call are
            // counted.
            this.nodesList = new List<Node>(); // clear the nodes
            observer.Subscribe(
                result =>
                {
                    if (result is Iso15765NodeReaderResponse iso15765NodeReaderResponse)
                    {
                        // Without WithNodeIds the id list stays empty. An empty id list accepts
                        // every node reported.
                        var subset = this.nodes.Any()
                            ? iso15765NodeReaderResponse.NodeResults.Where(n => this.nodes.Contains(n.NodeId))
                            : iso15765NodeReaderResponse.NodeResults;

                        // Appends without removing duplicates, so a node reported in two responses
                        // is added twice.
                        this.nodesList.AddRange(subset);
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
                Log.Trace("Entering");
                // The failure is thrown inside the try, so it is logged like any other build error
                // before being rethrown.
                if (this.nodesList == null || !this.nodesList.Any())
                {
                    throw new ArgumentException("Tea2Plus nodes are missing on fault request");
                }

                var request = ApciFactoryRequests.GetVehicleFaultRequest(this.nodesList);
                // Fault properties are always set, whether or not a status filter is added below.
                request.Properties = this.GetTea2PlusProperties();

                // With AllFaults set, no status filter is attached and every other flag is
                // ignored.
                if (!this.faultReaderFilter.HasFlag(FaultReaderFilter.AllFaults))
                {
                    request.Filter = this.GetFilter();
                }

                var adapter = new Iso15765FaultReaderAdapter(
                    Log,
                    request,
                    this.nodesList,
                    Identifier,
                    CorrelationID,
                    Progress);

                Log.Trace("Leaving");
                return adapter;
            }
            catch (Exception exc)
            {
                Log.Error($"Unable to build fault reader adapter {exc}");
                throw;
            }
        }

        /// <summary>
        /// Maps flags to statuses: ActiveFaults gives Active, PreviouslyActiveFaults gives Healed,
        /// PendingFaults gives Pending. For example, ActiveFaults|PendingFaults yields [Active,
        /// Pending].
        /// </summary>
        private IFaultFilter GetFilter()
        {
            var states = new List<Status>();
            if (this.faultReaderFilter.HasFlag(FaultReaderFilter.ActiveFaults))
            {
                states.Add(Status.Active);
            }

            if (this.faultReaderFilter.HasFlag(FaultReaderFilter.PreviouslyActiveFaults))
            {
                states.Add(Status.Healed);
            }

            if (this.faultReaderFilter.HasFlag(FaultReaderFilter.PendingFaults))
            {
                states.Add(Status.Pending);
            }

            // The second argument is true unless HistoricalFaults is set, so ActiveFaults alone
            // gives ([Active], true).
            return new StatusFilter(states, !this.faultReaderFilter.HasFlag(FaultReaderFilter.HistoricalFaults));
        }

        private IFaultProperties GetTea2PlusProperties()
        {
            // These four properties are requested on every read.
            var faultProperty = FaultProperty.EcuOwnedFault
                                | FaultProperty.Status
                                | FaultProperty.Priority
                                | FaultProperty.LatestAndOldestOutOfOrderOccurrenceTimespan;

            if (this.includeExtendedData)
            {
                // Added only after WithExtendedData has been called.
                faultProperty |= FaultProperty.ExtendedData;
            }

            return new Tea2PlusFaultProperties(faultProperty);
        }
    }
}
