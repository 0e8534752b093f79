/*
 * Holds the callback signature that reports the ResultChangeParameter of a network-layer parameter
 * change.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public static class ChangeParameter
  {
    public delegate void ConfirmDelegate(MessageType messageType, AI ai, Parameter parameter, ResultChangeParameter result);
  }
}
