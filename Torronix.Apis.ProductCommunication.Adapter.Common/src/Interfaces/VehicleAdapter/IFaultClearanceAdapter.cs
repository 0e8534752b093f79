/*
 * The vehicle adapter that clears the fault codes of the given nodes.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IFaultClearanceAdapter : IAdapter
    {
    }
}
