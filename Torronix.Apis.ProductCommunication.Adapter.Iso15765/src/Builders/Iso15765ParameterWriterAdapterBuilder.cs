/*
 * Builds a parameter writer adapter from data that mostly arrives through reactive streams.
 * Parameter results from any number of subjects are appended into one shared list, and node reader
 * responses are appended into a node list. Any error from those streams is kept and rethrown by
 * Build before anything else is done. Build also needs at least one collected node, then has the
 * factory create an update request from the per-node parameter map, the parameter list and the
 * nodes. It sets the result level and wraps the request in an adapter that reports through the
 * base class's Subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2Plus.Commands.ParameterUpdate;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Builders
{
    internal class Iso15765ParameterWriterAdapterBuilder : AdapterBuilderBase, IParameterWriterAdapterBuilder
    {
        /// <summary>
        /// Keeps the last error from any node or parameter reader stream so Build can rethrow it.
        /// </summary>
        private Exception parameterReaderException;
        /// <summary>
        /// Set only by WithFilterForNodes and null until then; passed to the factory as it stands.
        /// </summary>
        private Dictionary<Node, List<Parameter>> nodeWithParametersToUpdate;
        /// <summary>
        /// Both lists are created once in the constructor and are only ever appended to, so
        /// everything received during the builder's lifetime accumulates.
        /// </summary>
        private readonly List<Node> nodes;
        private readonly List<IParameter> listOfParameters;

        /// <summary>
        /// Constructor
        /// </summary>
        internal Iso15765ParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequest)
            : base(apciFactoryRequest)
        {
            nodes = new List<Node>();
            listOfParameters = new List<IParameter>();
        }

        /// <inheritdoc />
        public IParameterWriterAdapterBuilder WithParameterReaderAPCISubscriptions(
            List<ISubject<IParameterResults>> observers)
        {
            // One subscription per subject, and all of them write into the same list and the same
            // error field.
            foreach (var observer in observers)
            {
                observer.Subscribe(
                    result =>
                    {
                        if (result != null)
                        {
                            var parameterResult = result;
                            // Results are appended, not replaced; two subjects that each deliver
                            // three parameters leave six entries, and duplicates are kept.
                            listOfParameters.AddRange(parameterResult.ToList());
                        }
                    },
                    error =>
                    {
                        // A later error overwrites an earlier one, so only the most recent is
                        // rethrown at Build.
                        parameterReaderException = error;
                    },
                    () =>
                    {
                        // The count logged is the shared total across all subjects at the moment
                        // this subject completes, not this subject's own share.
                        Log.Trace($"Received parameters:{listOfParameters.Count}");
                    });
            }

            return this;
        }

        /// <inheritdoc />
        public IParameterWriterAdapterBuilder WithFilterForNodes(
            Dictionary<Node, List<Parameter>> parameterFilterForNodes)
        {
            // The map is stored by reference, so changes the caller makes before Build are seen by
            // the factory call.
            nodeWithParametersToUpdate = parameterFilterForNodes ??
                                         throw new ArgumentNullException(nameof(parameterFilterForNodes));
            return this;
        }

        /// <inheritdoc />
        public IParameterWriterAdapterBuilder WithFilters(IReadOnlyList<Parameter> parameterFilter)
        {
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
                        // Node responses are appended. Errors from this stream are kept, like
                        // errors from the parameter streams.
                        nodes.AddRange(nodeReaderResponse?.NodeResults);
                    }
                },
                error =>
                {
                    // Shares the field with the parameter streams, so a node stream error can
                    // replace a parameter error, and the other way round.
                    parameterReaderException = error;
                },
                () =>
                {
                    Log.Trace($"Received nodes:{nodes?.Count}");
                });
            return this;
        }

        /// <inheritdoc />
        public IParameterWriterAdapterBuilder WithParameterReaderAPCISubscription(
            ISubject<IParameterResults> observer)
        {
            return this;
        }

        /// <inheritdoc />
        public override IAdapter Build()
        {
            Log.Trace("Entering");

            if (parameterReaderException != null)
            {
                // Stream failures take priority over input checks, so a stored error is raised
                // even when nodes are missing.
                throw parameterReaderException;
            }

            // The list is readonly and created in the constructor, so in practice this requires at
            // least one received node.
            if (nodes == null || !nodes.Any())
            {
                throw new ArgumentNullException(
                    $"Nodes and Parameter input should have value for creating VehicleParameterUpdate ");
            }

            var reqModel = ApciFactoryRequests.GetParameterUpdateRequest(nodeWithParametersToUpdate,
                listOfParameters, nodes);
            // Each update request asks for results at the parameter result level.
            var props = new Tea2PlusParameterUpdateProperties
                { ResultLevel = ParameterUpdateResultLevel.ParameterResultLevel };

            reqModel.Properties = props;
            // Subject comes from the base class; this builder never sets it.
            var adapter = new Iso15765ParameterWriterAdapter(ApciFactoryRequests.Log, reqModel, Subject, Identifier,
                CorrelationID, Progress);
            Log.Trace("Leaving");
            return adapter;
        }
    }
}
