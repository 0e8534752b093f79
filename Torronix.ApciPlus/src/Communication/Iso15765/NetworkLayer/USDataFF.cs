/*
 * Indication signature that reports a message's length and timestamp without payload bytes.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public static class USDataFF
  {
    public delegate void IndicationDelegate(MessageType messageType, AI ai, uint length, uint timestamp);
  }
}
