/*
 * Builder of the adapter that clears the fault codes of the nodes reported by a node reader.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IFaultClearanceAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Limits the clearing to the given nodes.
        /// </summary>
        IFaultClearanceAdapterBuilder WithNodeIds(List<NodeId> nodeIds);

        /// <summary>
        /// Takes the nodes to clear from the node reader responses on the subject.
        /// </summary>
        IFaultClearanceAdapterBuilder WithObserver(Subject<IResponse> subject);
    }
}
