/*
 * Network-layer entry point: connection state, the two data services and the maximum message
 * length.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface ICommunicationServices
  {
    bool IsConnected { get; }
    IUSData USData { get; }
    IUSDataFF USDataFF { get; }
    int MaxMessageLength { get; }
  }
}
