/*
 * Gives access to the service that changes network-layer parameters.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IProtocolParameterSettingServices
  {
    IChangeParameter ChangeParameter { get; }
  }
}
