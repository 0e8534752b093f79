/*
 * The vehicle adapter that runs a routine on one node.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IRoutineExecutorAdapter : IAdapter
    {
    }
}
