/*
 * The vehicle adapter that puts one node back into normal mode.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface ISetECUInNormalModeAdapter : IAdapter
    {
    }
}
