/*
 * Settings contract for the ISO 15765 application layer, with the same four members of the same
 * names that IDiagnosticServices exposes.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
  public interface IIso15765ApplicationLayerSettings : ISettings
  {
    bool AutomaticFlowControl { get; set; }
    ushort SimultaneousPhysicalRequestsMax { get; set; }
    uint LinkControlTransmissionPauseMs { get; set;}
    bool AutomaticSessionHandling { get; set; }
  }
}
