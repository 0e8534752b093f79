/*
 * Builder of the adapter that waits for bus traffic.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface ITrafficAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Sets how long the traffic is watched.
        /// </summary>
        ITrafficAdapterBuilder WithDuration(int duration);
    }
}
