/*
 * Base exception for adapter link failures; catching it also catches the busy and key-off
 * subtypes.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
  public class AdapterConnectionException : Exception
  {
    public AdapterConnectionException(string message)
      : base(message)
    {
    }

    public AdapterConnectionException(string message, Exception ex)
      : base(message, ex)
    {
    }
  }
}
