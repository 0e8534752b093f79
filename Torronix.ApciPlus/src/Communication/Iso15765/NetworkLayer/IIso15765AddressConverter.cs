/*
 * Converts between an AI and a CAN identifier plus data bytes in both directions, with separate
 * methods for periodic messages, and exposes the address filter in use.
 */
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IIso15765AddressConverter
  {
    /// <summary>
    /// Try pattern: the bool return says whether the out values are meaningful.
    /// </summary>
    bool TryGetCanIdFromAI(MessageType messageType, AI ai, out Identifier canId, out byte[] canData);
    bool TryGetPeriodicCanIdFromAI(MessageType messageType, AI ai, out Identifier canId, out byte[] canData);
    bool TryGetAIFromCanId(Identifier canId, byte[] canData, out AI ai);
    bool TryGetPeriodicAIFromCanId(Identifier canId, byte[] canData, out AI ai);
    IIso15765AddressFilter Iso15765AdressFilter { get; }
    /// <summary>
    /// Returns object, so callers cast the copy back to the interface.
    /// </summary>
    object Clone();
  }
}
