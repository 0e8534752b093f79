/*
 * Builder of the adapter that turns the broadcast of the nodes on or off.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IBroadcastAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Sets whether broadcast is turned on or off.
        /// </summary>
        IBroadcastAdapterBuilder WithEnabled(bool onOff);

        /// <summary>
        /// Sets the nodes whose broadcast is changed.
        /// </summary>
        IBroadcastAdapterBuilder WithNodes(IReadOnlyList<Node> nodeFilter);

        /// <summary>
        /// Takes the nodes from the node reader responses on the subject.
        /// </summary>
        IBroadcastAdapterBuilder WithObserver(Subject<IResponse> nodeObservable);
    }
}
