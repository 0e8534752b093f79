/*
 * Flag set of CAN frame handling modes; PaddedOrOptimized sets both bits, giving 0x03.
 */
using System;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  [Flags]
  public enum CanFrameHandling
  {
    None = 0x00,
    Padding = 0x01,
    Optimization = 0x02,
    PaddedOrOptimized = Padding | Optimization
  }
}
