/*
 * Gathers a node, a monitoring interval, a cancellation source and a parameter list, then has the
 * factory create a parameter monitoring request from them and wraps that request in a monitoring
 * adapter. The parameter list is not passed in directly: it is filled in the background by a
 * subscription to a reactive subject, so its contents at Build time are whatever that subject last
 * delivered, possibly nothing. Build needs WithNode and WithStopObservable to have been called
 * first. The interval stays 0 if WithInterval is never called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Builders
{
    /// <summary>
    /// Fluent builder: every With method returns this so setup calls can be chained before a single
    /// Build.
    /// </summary>
    internal class Iso15765ParameterMonitoringAdapterBuilder : AdapterBuilderBase, IParameterMonitoringAdapterBuilder
    {
        /// <summary>
        /// Instance of <see cref="Node"/> 
        /// </summary>
        private Node node;

        /// <summary>
        /// Monitoring interval
        /// </summary>
        private uint monitoringInterval;

        /// <summary>
        /// Property to stop Observable 
        /// </summary>
        private CancellationTokenSource stopObservable;

        /// <summary>
        /// Property to return list of parameters
        /// </summary>
        private List<IParameter> parameters;

        /// <summary>
        /// Constructor
        /// </summary>
        internal Iso15765ParameterMonitoringAdapterBuilder(IApciFactoryRequests request) : base(request)
        {
        }

        /// <inheritdoc />
        public IParameterMonitoringAdapterBuilder WithNode(Node node)
        {
            // The node is stored before its type is checked, so a rejected node is still held in
            // the field when the exception below is thrown.
            this.node = node ?? throw new ArgumentNullException(nameof(node));
            // Only when BUAS is implemented, we can use the Node
            if (!(node.NodeId is NodeNameId))
            {
                // Only node ids of type NodeNameId are accepted; any other NodeId subtype is
                // refused here rather than at Build.
                throw new WrongTypeOfNodeException($"Node {node.NodeId} has a wrong type");
            }

            return this;
        }

        /// We don't have any logic applied here. 
        public IParameterMonitoringAdapterBuilder WithFilters(List<string> parameterFilter)
        {
            return this;
        }

        /// <inheritdoc />
        public override IAdapter Build()
        {
            Log.Trace("Entering");
            // Checked again here because nothing forces WithNode to be called before Build.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // The parameters reference is read at this moment; if the subject has not yet
            // delivered a result it is still null and null is passed on.
            IParameterMonitoring parameterMonitoring = ApciFactoryRequests.GetParameterMonitoring(node,
                monitoringInterval, parameters);

            // The token is read from the stored source here, so WithStopObservable must already
            // have supplied a non-null source.
            var adapter = new Iso15765ParameterMonitoringAdapter(ApciFactoryRequests.Log,
                parameterMonitoring, node, stopObservable.Token, Identifier, CorrelationID, Progress);
            Log.Trace("Leaving");

            return adapter;
        }

        /// <inheritdoc />
        public IParameterMonitoringAdapterBuilder WithInterval(uint monitoringInterval)
        {
            this.monitoringInterval = monitoringInterval;
            return this;
        }

        /// <inheritdoc />
        public IParameterMonitoringAdapterBuilder WithStopObservable(CancellationTokenSource stopObservable)
        {
            this.stopObservable = stopObservable;
            return this;
        }

        /// <inheritdoc />
        public IParameterMonitoringAdapterBuilder WithParameterReaderAPCISubscription(Subject<IParameterResults> apciSubject)
        {
            // Each non-null result replaces the field with a fresh list from ToList, so a later
            // result discards earlier ones instead of adding to them, and a result arriving after
            // Build creates a new list that the request already built never sees.
            apciSubject.Subscribe(
                result =>
                {
                    if (result != null)
                    {
                        var parameterResult = result;
                        parameters = parameterResult.ToList();
                    }
                },
                error =>
                {
                },
                () =>
                {
                    // If the subject completes without ever delivering a result, the list is still
                    // null and a count of zero is logged.
                    Log.Trace($"Received parameters:{parameters?.Count ?? 0}");
                });
            return this;
        }
    }
}
