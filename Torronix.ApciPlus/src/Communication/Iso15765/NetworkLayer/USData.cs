/*
 * Callback signatures for the data service: Confirm carries a Result, a timestamp and an
 * exception, while Indication also carries the message bytes and their length.
 */
using System;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public static class USData
  {
    public delegate void ConfirmDelegate(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception);
    public delegate void IndicationDelegate(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp);
  }
}
