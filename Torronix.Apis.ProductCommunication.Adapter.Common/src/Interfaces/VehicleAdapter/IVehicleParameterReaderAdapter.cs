/*
 * The vehicle adapter that reads parameter values in the vehicle context.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IVehicleParameterReaderAdapter : IAdapter
    {
    }
}
