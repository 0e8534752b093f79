/*
 * Fields shared by DoIP messages: raw bytes, length, payload type, category and payload length.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
  internal interface IDoipMessageBase
  {
    byte[] Bytes { get; }
    uint Length { get; }
    PayloadType PayloadType { get; }
    byte PayloadCategory { get; }
    uint PayloadLength { get; }
  }
}
