/*
 * Tester-side DoIP network layer: Request sends with source, target and target type, and
 * Indication and Confirm report what comes back.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400
{
  /// <summary>
  /// Also used by the Indication event of the entity layer.
  /// </summary>
  internal delegate void IndicationDelegate(object sender, ushort sa, ushort ta, DoIp_TaType taType, byte[] messageData, uint length, DoIp_Result result);

  internal interface IIso13400NetworkLayer
  {
    event IndicationDelegate Indication;
    event ConfirmDelegate Confirm;
    void Request(ushort sa, ushort ta, DoIp_TaType taType, byte[] messageData, uint length);
    bool IsConnected { get; }
    Communication.IHardwareStatus HardwareStatus { get; }
  }
}
