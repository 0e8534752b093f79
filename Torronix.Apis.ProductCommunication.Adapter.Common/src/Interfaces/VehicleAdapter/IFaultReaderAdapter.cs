/*
 * The vehicle adapter that reads fault codes.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IFaultReaderAdapter : IAdapter
    {
    }
}
