/*
 * Settable network-layer timeouts As, Ar, Bs and Cr and the target values Br and Cs, all uint.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface ITiming
  {
    uint AsTimeout { get; set; }
    uint ArTimeout { get; set; }
    uint BsTimeout { get; set; }
    uint CrTimeout { get; set; }
    uint BrTarget { get; set; }
    uint CsTarget { get; set; }
  }
}
