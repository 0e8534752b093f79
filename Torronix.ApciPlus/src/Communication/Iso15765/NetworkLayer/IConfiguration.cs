/*
 * Network layer configuration: WftMax, duplex mode, and separate CAN formats and handling flags
 * for sending and receiving.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IConfiguration
  {
    uint WftMax { get; set; }
    Duplex Duplex { get; set; }
    CanFrameFormat SendFormat { get; set; }
    CanFrameFormat ReceiveFormat { get; set; }
    CanFrameHandling SendHandling { get; set; }
    CanFrameHandling ReceiveHandling { get; set; }
  }
}
