/*
 * The vehicle adapter that detects the protocols spoken on the vehicle bus.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IArchitectureDetectorAdapter : IAdapter
    {
    }
}
