/*
 * Builder of the adapter that puts one node back into normal mode.
 */
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface ISetECUInNormalModeAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Sets the node to put in normal mode.
        /// </summary>
        ISetECUInNormalModeAdapterBuilder WithNode(Node node);
    }
}
