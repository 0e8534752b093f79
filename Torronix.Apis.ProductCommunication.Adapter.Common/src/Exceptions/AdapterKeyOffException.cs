/*
 * Reports ignition off as a connection failure, so base-type handlers catch it; ex becomes
 * InnerException.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
  public class AdapterKeyOffException : AdapterConnectionException
  {
    public AdapterKeyOffException(string message)
      : base(message)
    {
    }

    public AdapterKeyOffException(string message, System.Exception ex)
      : base(message, ex)
    {
    }
  }
}
