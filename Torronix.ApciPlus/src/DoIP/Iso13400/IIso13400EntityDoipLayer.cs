/*
 * Entity-side DoIP layer: incoming messages arrive through Indication, and the entity answers with
 * Response, Ack or Nack.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400
{
  /// <summary>
  /// Defined here but also used by the Confirm event of IIso13400NetworkLayer.
  /// </summary>
  internal delegate void ConfirmDelegate(object sender, ushort sa, ushort ta, DoIp_TaType taType, DoIp_Result result, System.Exception exception);

  internal interface IIso13400EntityDoipLayer
  {
    event IndicationDelegate Indication;
    void Response(ushort sa, ushort ta, DoIp_TaType taType, byte[] message, uint length);
    /// <summary>
    /// The message argument defaults to null, so an acknowledgement can be sent without message
    /// bytes.
    /// </summary>
    void Ack(ushort sa, ushort ta, byte[] message = null);
    void Nack(ushort sa, ushort ta, DoIp_Result result, byte[] message = null);
    bool IsRoutingActivated { get; }
  }
}
