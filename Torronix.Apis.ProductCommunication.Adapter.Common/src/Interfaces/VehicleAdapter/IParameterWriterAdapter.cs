/*
 * The vehicle adapter that writes parameter values.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IParameterWriterAdapter : IAdapter
    {
    }
}
