using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Builders
{
    /// <summary>
    /// Builds an adapter that writes parameters to the whole vehicle in one update. It collects the
    /// nodes and the read parameter results from streams that must deliver before Build is called.
    /// </summary>
    internal class Iso15765VehicleParameterWriterAdapterBuilder : AdapterBuilderBase, IParameterWriterAdapterBuilder
    {
        /// <summary>
        /// Keeps the last error from the node or parameter reader stream so Build can rethrow it.
        /// </summary>
        private Exception parameterReaderException;
        private IParameterResults parameterResults;
        private List<Parameter> parametersToWrite;
        private readonly List<Node> nodes;

        /// <summary>
        /// Constructor
        /// </summary>
        internal Iso15765VehicleParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequest)
            : base(apciFactoryRequest)
        {
            nodes = new List<Node>();
        }

        /// <inheritdoc />
        public IParameterWriterAdapterBuilder WithParameterReaderAPCISubscriptions(
            List<ISubject<IParameterResults>> observers)
        {
            return this;
        }

        /// <inheritdoc />
        public IParameterWriterAdapterBuilder WithFilterForNodes(
            Dictionary<Node, List<Parameter>> parameterFilterForNodes)
        {
            return this;
        }

        /// <inheritdoc />
        public IParameterWriterAdapterBuilder WithFilters(IReadOnlyList<Parameter> parameterFilter)
        {
            parametersToWrite = parameterFilter?.ToList() ?? throw new ArgumentNullException(nameof(parameterFilter));
            return this;
        }

        /// <inheritdoc />
        public IParameterWriterAdapterBuilder WithNodeReaderObserver(ISubject<IResponse> observer)
        {
            observer.Subscribe(
                result =>
                {
                    if (result is Iso15765NodeReaderResponse nodeReaderResponse)
                    {
                        nodes.AddRange(nodeReaderResponse.NodeResults);
                    }
                },
                error =>
                {
                    parameterReaderException = error;
                },
                () =>
                {
                    Log.Trace($"Received nodes:{nodes.Count}");
                });
            return this;
        }

        /// <inheritdoc />
        public IParameterWriterAdapterBuilder WithParameterReaderAPCISubscription(
            ISubject<IParameterResults> observer)
        {
            // The last result read is the one written back with the new values.
            observer.Subscribe(
                result =>
                {
                    if (result != null)
                    {
                        parameterResults = result;
                    }
                },
                error =>
                {
                    parameterReaderException = error;
                },
                () =>
                {
                    Log.Trace($"Received parameters:{parameterResults?.Count}");
                });
            return this;
        }

        /// <inheritdoc />
        public override IAdapter Build()
        {
            Log.Trace("Entering");

            if (parameterReaderException != null)
            {
                throw parameterReaderException;
            }

            if (!nodes.Any())
            {
                throw new ArgumentNullException(
                    $"Nodes should have value for creating VehicleParameterUpdate ");
            }

            // Values that fail validation are left out of the request and reported by the adapter.
            var request = ApciFactoryRequests.GetVehicleParameterUpdateRequest(nodes, parameterResults,
                parametersToWrite, out var invalidParameters);
            var adapter = new Iso15765VehicleParameterWriterAdapter(ApciFactoryRequests.Log, request, Subject, nodes,
                Identifier, CorrelationID, invalidParameters, Progress);
            Log.Trace("Leaving");
            return adapter;
        }
    }
}
