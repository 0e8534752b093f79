/*
 * Internal contract that sets block size and minimum separation time in one call.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  internal interface IGenericFlowControl
  {
    void Change(byte blockSize, byte separationTimeMin);
  }
}
