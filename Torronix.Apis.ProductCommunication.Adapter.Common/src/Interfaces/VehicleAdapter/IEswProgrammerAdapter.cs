/*
 * The vehicle adapter that programs the software of one node.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IEswProgrammerAdapter : IAdapter
    {
    }
}
