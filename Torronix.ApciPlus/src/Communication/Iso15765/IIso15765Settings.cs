/*
 * Groups ISO 15765 communication settings into a network-layer part and an application-layer part,
 * both read-only properties.
 */
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;


namespace Torronix.ApciPlus.Communication.Iso15765
{
  public interface IIso15765Settings : ICommunicationSettings
  {
    IIso15765NetworkLayerSettings NetworkLayerSettings { get;}
    IIso15765ApplicationLayerSettings ApplicationLayerSettings { get;}
  }
}
