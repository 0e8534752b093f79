/*
 * Builder of the adapter that reads the fault codes of the nodes reported by a node reader.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IFaultReaderAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Sets which kinds of faults are read.
        /// </summary>
        IFaultReaderAdapterBuilder WithFilters(FaultReaderFilter filter);

        /// <summary>
        /// Limits the reading to the given nodes.
        /// </summary>
        IFaultReaderAdapterBuilder WithNodeIds(List<NodeId> nodes);

        /// <summary>
        /// Includes the extended data of each fault.
        /// </summary>
        IFaultReaderAdapterBuilder WithExtendedData();

        /// <summary>
        /// Takes the nodes to read from the node reader responses on the observer.
        /// </summary>
        IFaultReaderAdapterBuilder WithObserver(ISubject<IResponse> observer);
    }
}
