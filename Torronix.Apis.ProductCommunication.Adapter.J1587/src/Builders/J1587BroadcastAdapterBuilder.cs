/*
 * Builds the J1587 broadcast adapter, which switches broadcasting on or off for a set of Tea2
 * nodes. Nodes reach the builder either directly through WithNodes or later through an observed
 * stream of node reader responses. Build turns the collected list and the enabled flag into a
 * broadcast control request. Nodes must arrive before Build, since Build reads the list at the
 * moment it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.ApciPlus.Architecture.Commands;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    internal sealed class J1587BroadcastAdapterBuilder:AdapterBuilderBase, IBroadcastAdapterBuilder
    {
        private List<Node> nodes;
        private bool enabled;
        internal J1587BroadcastAdapterBuilder(IApciFactoryRequests apciFactoryRequest)
            : base(apciFactoryRequest)
        {
            nodes = new List<Node>();
            // Broadcasting is turned on unless WithEnabled(false) is called.
            enabled = true;
        }

        public override IAdapter Build()
        {
            Log.Trace( "Entering");
            try
            {
                // An empty list fails here, for example when every node given to WithNodes was
                // non-Tea2; the catch logs and rethrows the MissingNodeException.
                if(!this.nodes.Any())
                {
                    throw new MissingNodeException("Could not find any Tea2 nodes");
                }

                IBroadcastControl broadcastControlRequest = this.ApciFactoryRequests.GetBroadcastControl(this.nodes.ToList(), this.enabled);
                J1587BroadcastAdapter vehicleAdapter = new J1587BroadcastAdapter(this.Log, broadcastControlRequest, this.Subject, this.Progress);
                Log.Trace( "Leaving");
                return vehicleAdapter;
            }
            catch (Exception exception)
            {
                Log.Error( $"Unable to build broadcast adapter {exception}");
                throw;
            }
        }

        public IBroadcastAdapterBuilder WithEnabled( bool onOff )
        {
            this.enabled = onOff;
            return this;
        }

        public IBroadcastAdapterBuilder WithNodes( IReadOnlyList<Node> nodeFilter )
        {
            // Replaces any nodes collected so far and keeps only Tea2 nodes, so a list of three
            // nodes with one Tea2 node leaves one.
            this.nodes = new List<Node>(nodeFilter.Where(x => x.IsTea2Node));
            return this;
        }

        public IBroadcastAdapterBuilder WithObserver(Subject<IResponse> nodeObservable)
        {
            nodeObservable.Subscribe(
                result =>
                {
                    // Every non-null result list of a node reader response is appended as is,
                    // without the Tea2 check that WithNodes applies; other response types, errors
                    // and completion are ignored.
                    if(result is J1587NodeReaderResponse j1587NodeReaderResponse && j1587NodeReaderResponse.NodeResults != null)
                    {
                        this.nodes.AddRange(j1587NodeReaderResponse.NodeResults);
                    }
                },
                error =>
                {
                    // Do nothing
                },
                () =>
                {
                    /*End of broadcast data, Do nothing here */
                });
            return this;
        }
    }
}
