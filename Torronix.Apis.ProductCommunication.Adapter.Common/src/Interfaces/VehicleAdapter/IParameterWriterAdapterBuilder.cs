/*
 * Builder of the adapter that writes parameter values to the nodes.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IParameterWriterAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Takes the current parameters from each of the parameter reader results.
        /// </summary>
        IParameterWriterAdapterBuilder WithParameterReaderAPCISubscriptions(List<ISubject<IParameterResults>> observers);

        /// <summary>
        /// Sets the parameters to write on each node.
        /// </summary>
        IParameterWriterAdapterBuilder WithFilterForNodes(Dictionary<Node, List<Parameter>> parameterFilterForNodes);

        /// <summary>
        /// Sets the parameters to write.
        /// </summary>
        IParameterWriterAdapterBuilder WithFilters(IReadOnlyList<Parameter> parameterFilter);

        /// <summary>
        /// Takes the nodes from the node reader responses on the observer.
        /// </summary>
        IParameterWriterAdapterBuilder WithNodeReaderObserver(ISubject<IResponse> observer);

        /// <summary>
        /// Takes the current parameters from the parameter reader results.
        /// </summary>
        IParameterWriterAdapterBuilder WithParameterReaderAPCISubscription(ISubject<IParameterResults> observer);
    }
}
