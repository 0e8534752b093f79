/*
 * RP1210 stream command codes as unsigned values numbered 1 to 8.
 */
namespace Torronix.Vocom2Rp1210Client
{
  public enum Rp1210StreamCommand : uint
  {
    ClientConnect = 1,
    ClientDisconnect = 2,
    SendMessage = 3,
    ReadMessage = 4,
    ReadDetailedVersion = 5,
    SendCommand = 6,
    GetHardwareStatus = 7,
    Ioctl = 8
  }
}
