/*
 * Network layer duplex mode: Half is 0 and Full is 1.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public enum Duplex
  {
    Half = 0,
    Full = 1
  }
}
