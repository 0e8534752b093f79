/*
 * The vehicle adapter that reads the nodes of the vehicle.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface INodeReaderAdapter : IAdapter
    {
    }
}
