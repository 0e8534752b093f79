/*
 * The vehicle adapter that clears the fault codes of the whole vehicle.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IVehicleFaultClearAdapter : IAdapter
    {
    }
}
