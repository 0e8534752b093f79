/*
 * Builder of the adapter that reads parameter values of the nodes.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IParameterReaderAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Limits the reading to the given nodes.
        /// </summary>
        IParameterReaderAdapterBuilder WithNodes(List<Node> nodeFilter);

        /// <summary>
        /// Limits the reading to the given node.
        /// </summary>
        IParameterReaderAdapterBuilder WithNode(NodeId nodeId);

        /// <summary>
        /// Sets the subject that receives the parameter results as read.
        /// </summary>
        IParameterReaderAdapterBuilder WithAPCISubscription(ISubject<IParameterResults> apciSubject);

        /// <summary>
        /// Takes the nodes to read from the node reader responses on the observer.
        /// </summary>
        IParameterReaderAdapterBuilder WithObserver(ISubject<IResponse> observer);

        /// <summary>
        /// Limits the reading to the given parameter codes.
        /// </summary>
        IParameterReaderAdapterBuilder WithFilters(List<string> parameterFilter);

        /// <summary>
        /// Reads the transferable parameters.
        /// </summary>
        IParameterReaderAdapterBuilder WithTransferables();

        /// <summary>
        /// Sets what is read of each parameter.
        /// </summary>
        IParameterReaderAdapterBuilder WithProperties(ParameterReaderPropertyMetadata properties);

        /// <summary>
        /// Reads the parameters in the vehicle context.
        /// </summary>
        IParameterReaderAdapterBuilder WithParameterContext();
    }
}
