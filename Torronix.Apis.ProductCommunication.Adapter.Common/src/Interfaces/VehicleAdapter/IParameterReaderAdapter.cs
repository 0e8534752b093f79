/*
 * The vehicle adapter that reads parameter values.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    public interface IParameterReaderAdapter : IAdapter
    {
    }
}
