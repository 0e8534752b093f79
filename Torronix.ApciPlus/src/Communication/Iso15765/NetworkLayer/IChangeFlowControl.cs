/*
 * Internal contract that changes one network parameter for an address and returns the result
 * directly.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  internal interface IChangeFlowControl
  {
    ResultChangeParameter Change(MessageType messageType, AI ai, Parameter parameter, byte parameterValue);
  }
}
