/*
 * Indication event whose delegate carries the length but no message bytes.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IUSDataFF
  {
    event USDataFF.IndicationDelegate Indication;
  }
}
