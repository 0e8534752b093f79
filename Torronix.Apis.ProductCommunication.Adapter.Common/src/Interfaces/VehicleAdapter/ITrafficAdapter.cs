/*
 * The vehicle adapter that waits for bus traffic.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface ITrafficAdapter : IAdapter
    {
    }
}
