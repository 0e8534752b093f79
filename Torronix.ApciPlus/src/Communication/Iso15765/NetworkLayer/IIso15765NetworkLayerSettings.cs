/*
 * Network layer settings: adapter protocol, block size, minimum separation time and the address
 * converter.
 */
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IIso15765NetworkLayerSettings : ISettings
  {
    /// <summary>
    /// The new modifier hides the base Clone so callers get typed settings.
    /// </summary>
    new IIso15765NetworkLayerSettings Clone();
    IProtocol AdapterProtocol { get;}
    byte BlockSize { get; set; }
    byte SeparationTimeMin { get; set; }
    IIso15765AddressConverter AddressConverter { get; set; }
  }
}
