/*
 * The vehicle adapter that turns the broadcast of the nodes on or off.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IBroadcastAdapter : IAdapter
    {
    }
}
