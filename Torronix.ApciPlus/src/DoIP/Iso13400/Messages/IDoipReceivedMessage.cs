/*
 * Wraps a received DoIP message with its payload type and an IP address.
 */
using System.Net;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
  internal interface IDoipReceivedMessage
  {
    PayloadType PayloadType { get; }
    IDoipMessageBase ResponseMessage { get; }
    IPAddress IpAddress { get; }
  }
}
