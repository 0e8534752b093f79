/*
 * Gathers what a per-node parameter write needs and turns it into a J1587 parameter writer
 * adapter. WithNodeReaderObserver and WithParameterReaderAPCISubscriptions subscribe callbacks
 * that fill the node and parameter lists and record a reader error. WithFilterForNodes sets the
 * parameters for each node. Build checks the gathered state, asks the APCI request factory for the
 * update request and wraps it with the base builder's subject, identifier, correlation id and
 * progress. The lists only grow, so calling Build again reuses everything gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    /// <summary>
    /// Builds the adapter that writes parameter values node by node. Nodes and the current
    /// parameters are gathered from reader streams that must deliver before Build is called.
    /// </summary>
    internal class J1587ParameterWriterAdapterBuilder : AdapterBuilderBase, IParameterWriterAdapterBuilder
    {
        /// <summary>
        /// Set by the error callback of any parameter reader; a later error replaces an earlier
        /// one.
        /// </summary>
        private Exception parameterReaderException;
        /// <summary>
        /// Stays null until WithFilterForNodes is called and is passed to the request factory
        /// unchanged.
        /// </summary>
        private Dictionary<Node, List<Parameter>> nodeWithParametersToUpdate;
        private readonly List<Node> nodes = new List<Node>();
        /// <summary>
        /// Parameters from all readers are appended in arrival order, and duplicates are not
        /// removed.
        /// </summary>
        private readonly List<IParameter> listOfParameters = new List<IParameter>();

        internal J1587ParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequest)
            : base(apciFactoryRequest)
        {
        }

        public IParameterWriterAdapterBuilder WithParameterReaderAPCISubscriptions(List<ISubject<IParameterResults>> observers)
        {
            foreach (var observer in observers)
            {
                observer.Subscribe(
                    result =>
                    {
                        if (result != null)
                        {
                            listOfParameters.AddRange(result.ToList());
                        }
                    },
                    error =>
                    {
                        // The last reader error is kept and thrown again by Build.
                        parameterReaderException = error;
                    },
                    () =>
                    {
                        Log.Trace($"Received parameters: {listOfParameters.Count}");
                    });
            }

            return this;
        }

        public IParameterWriterAdapterBuilder WithFilterForNodes(Dictionary<Node, List<Parameter>> parameterFilterForNodes)
        {
            // A null map fails here, during configuration, instead of later in Build.
            nodeWithParametersToUpdate = parameterFilterForNodes ?? throw new ArgumentNullException(nameof(parameterFilterForNodes));
            return this;
        }

        /// <summary>
        /// The parameters to write come per node through WithFilterForNodes, so this keeps the
        /// fluent chain only.
        /// </summary>
        public IParameterWriterAdapterBuilder WithFilters(IReadOnlyList<Parameter> parameterFilter)
        {
            return this;
        }

        public IParameterWriterAdapterBuilder WithNodeReaderObserver(ISubject<IResponse> observer)
        {
            observer.Subscribe(
                result =>
                {
                    // Responses of other types, or with no node results, are ignored.
                    if (result is J1587NodeReaderResponse nodeReaderResponse && nodeReaderResponse.NodeResults != null)
                    {
                        nodes.AddRange(nodeReaderResponse.NodeResults);
                    }
                },
                error =>
                {
                },
                () =>
                {
                    Log.Trace($"Received nodes: {nodes.Count}");
                });
            return this;
        }

        /// <summary>
        /// The current parameters come from every node's reader through
        /// WithParameterReaderAPCISubscriptions, so this keeps the fluent chain only.
        /// </summary>
        public IParameterWriterAdapterBuilder WithParameterReaderAPCISubscription(ISubject<IParameterResults> observer)
        {
            return this;
        }

        public override IAdapter Build()
        {
            Log.Trace("Entering");

            // A recorded reader error is thrown before the node check, so it takes precedence over
            // the missing-node error.
            if (parameterReaderException != null)
            {
                throw parameterReaderException;
            }

            if (!nodes.Any())
            {
                throw new ArgumentException("Tea2 nodes are missing on parameter write request");
            }

            try
            {
                // The factory receives the parameters to write for each node, the current
                // parameters read from all nodes and the node list. Any exception from the factory
                // or from the adapter constructor is logged and rethrown.
                var parameterUpdate = ApciFactoryRequests.GetParameterUpdateRequest(nodeWithParametersToUpdate, listOfParameters, nodes);
                var adapter = new J1587ParameterWriterAdapter(ApciFactoryRequests.Log, parameterUpdate, Subject, Identifier, CorrelationID, Progress);
                Log.Trace("Leaving");
                return adapter;
            }
            catch (Exception e)
            {
                Log.Error($"Unable to build parameter writer adapter {e}");
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
