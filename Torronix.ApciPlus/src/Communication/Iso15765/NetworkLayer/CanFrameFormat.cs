/*
 * Flag set of CAN identifier formats; BaseOrExtendedFormat sets both bits, giving 0x03.
 */
using System;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  [Flags]
  public enum CanFrameFormat
  {
    None = 0x00,
    BaseFormat = 0x01,
    ExtendedFormat = 0x02,
    BaseOrExtendedFormat = BaseFormat | ExtendedFormat
  }
}
