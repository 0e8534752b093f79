/*
 * Gathers the inputs of a vehicle-wide parameter write from two Rx subjects and a filter. The
 * subscription callbacks only set fields as items arrive, and Build reads those fields as they
 * stand when it runs. Build rethrows a stored reader error, rejects an empty node list, then gets
 * the update request and the parameters found invalid from the factory requests. It hands both to
 * the adapter.
 */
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
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    /// <summary>
    /// Builds the adapter that writes parameter values to every J1587 unit at once. The units and
    /// the values read before writing come from reader streams that must deliver before Build.
    /// </summary>
    internal class J1587VehicleParameterWriterAdapterBuilder : AdapterBuilderBase, IParameterWriterAdapterBuilder
    {
        /// <summary>
        /// This is set by the parameter reader's error callback. When it is not null, Build throws
        /// it before any other check.
        /// </summary>
        private Exception parameterReaderException;
        /// <summary>
        /// Each non-null result replaces the previous one, so only the last reaches Build. It stays
        /// null if the reader sends no result.
        /// </summary>
        private IParameterResults parameterResults;
        /// <summary>
        /// This starts empty, so Build still has a list when WithFilters is never called.
        /// </summary>
        private List<Parameter> parameterFilter = new List<Parameter>();
        /// <summary>
        /// This grows with every matching node reader response. Lists from several responses are
        /// appended in order, and duplicates are kept.
        /// </summary>
        private readonly List<Node> nodes = new List<Node>();

        internal J1587VehicleParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequest)
            : base(apciFactoryRequest)
        {
        }

        public IParameterWriterAdapterBuilder WithParameterReaderAPCISubscription(ISubject<IParameterResults> observer)
        {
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
                    // The reader error is kept and thrown again by Build.
                    parameterReaderException = error;
                },
                () =>
                {
                    Log.Trace($"Received parameters: {parameterResults?.Count}");
                });
            return this;
        }

        public IParameterWriterAdapterBuilder WithNodeReaderObserver(ISubject<IResponse> observer)
        {
            // Node reader errors are dropped, so Build sees them only as the nodes that did or did
            // not arrive.
            observer.Subscribe(
                result =>
                {
                    // Responses of another type, or with a null node list, add nothing.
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

        public IParameterWriterAdapterBuilder WithFilters(IReadOnlyList<Parameter> parameterFilter)
        {
            // ToList copies the caller's list, so later changes to it do not reach Build. A null
            // filter throws.
            this.parameterFilter = parameterFilter?.ToList() ?? throw new ArgumentNullException(nameof(parameterFilter));
            return this;
        }

        /// <summary>
        /// All units are written from the one vehicle read, so this keeps the fluent chain only.
        /// </summary>
        public IParameterWriterAdapterBuilder WithParameterReaderAPCISubscriptions(List<ISubject<IParameterResults>> observers)
        {
            return this;
        }

        /// <summary>
        /// The values to write are the filter's, on every unit, so this keeps the fluent chain
        /// only.
        /// </summary>
        public IParameterWriterAdapterBuilder WithFilterForNodes(Dictionary<Node, List<Parameter>> parameterFilterForNodes)
        {
            return this;
        }

        public override IAdapter Build()
        {
            Log.Trace("Entering");

            // The reader error is checked before the node list, so it is the one thrown when both
            // checks would fail.
            if (parameterReaderException != null)
            {
                throw parameterReaderException;
            }

            // This check and the rethrow above sit outside the try, so the catch below does not
            // log them.
            if (!nodes.Any())
            {
                throw new ArgumentException("Tea2 nodes are missing on vehicle parameter write request");
            }

            try
            {
                // The factory also returns, through the out argument, the parameters it judged
                // invalid, and they are passed to the adapter.
                var parameterUpdate = ApciFactoryRequests.GetVehicleParameterUpdateRequest(nodes, parameterResults, parameterFilter, out var invalidParameters);
                // The adapter gets this builder's own node list instance, together with the
                // Identifier and CorrelationID of the base builder.
                var adapter = new J1587VehicleParameterWriterAdapter(Log, parameterUpdate, Subject, nodes, Identifier, CorrelationID, Progress, invalidParameters);
                Log.Trace("Leaving");
                return adapter;
            }
            catch (Exception e)
            {
                Log.Error($"Unable to build vehicle parameter writer adapter {e}");
                throw;
            }
        }
    }
}
