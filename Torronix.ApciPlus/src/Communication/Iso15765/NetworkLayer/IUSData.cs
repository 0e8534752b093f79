/*
 * Sends message data for an AI through Request and raises Indication for received data and Confirm
 * with a Result.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IUSData
  {
    event USData.IndicationDelegate Indication;
    event USData.ConfirmDelegate Confirm;
    void Request(MessageType messageType, AI ai, byte[] messageData, uint length);
  }
}
