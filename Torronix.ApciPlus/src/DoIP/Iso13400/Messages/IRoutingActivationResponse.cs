/*
 * Parsed routing activation response: tester and entity addresses, response code and reserved
 * bytes. It repeats the IDoipMessageBase members without inheriting that interface.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
  public interface IRoutingActivationResponse
  {
    ushort LogicalAddressTester { get; }
    ushort LogicalAddressDoipEntity { get; }
    RoutingActivationResponseCode ResponseCode { get; }
    byte[] ReservedIso13400 { get; }
    byte[] ReservedOem { get; }
    byte[] Bytes { get; }
    uint Length { get; }
    PayloadType PayloadType { get; }
    byte PayloadCategory { get; }
    uint PayloadLength { get; }
    byte[] GetPayload();
  }
}
