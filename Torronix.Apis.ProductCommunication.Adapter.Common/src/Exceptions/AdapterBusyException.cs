/*
 * Derives from the connection exception, so catch blocks written for failed connections also catch
 * a busy adapter.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
  public class AdapterBusyException : AdapterConnectionException
  {
    public AdapterBusyException(string message)
      : base(message)
    {
    }

    public AdapterBusyException(string message, System.Exception ex)
      : base(message, ex)
    {
    }
  }
}
