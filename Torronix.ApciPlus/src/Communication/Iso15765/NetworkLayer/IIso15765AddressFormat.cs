/*
 * Maps between a CAN identifier plus data bytes and an AI for one addressing format, reporting
 * that format and its address filter.
 */
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IIso15765AddressFormat
  {
    bool TryGetAI(Identifier canId, byte[] canData, out AI ai);
    bool TryGetCanId(AI ai, out Identifier canId, out byte[] canData);
    Iso15765Addressing AddressFormat { get; }
    IIso15765AddressFilter Iso15765AddressFilter { get; }
    /// <summary>
    /// Returns object, so callers cast the copy back to the interface.
    /// </summary>
    object Clone();
  }
}
