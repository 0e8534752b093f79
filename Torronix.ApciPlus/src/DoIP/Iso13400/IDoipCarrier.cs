/*
 * Carrier with explicit Start and Close calls.
 */
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
  internal interface IDoipCarrier : ICarrier
  {
    void Start();
    void Close();
  }
}
