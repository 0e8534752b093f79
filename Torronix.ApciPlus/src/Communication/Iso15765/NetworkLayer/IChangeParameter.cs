/*
 * Public parameter-change contract: Request returns nothing, and the outcome is reported through
 * the Confirm event.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IChangeParameter
  {
    event ChangeParameter.ConfirmDelegate Confirm;
    void Request(MessageType messageType, AI ai, Parameter parameter, byte parameterValue);
  }
}
