/*
 * Entity status message: node type, TCP socket counts and a nullable MaxDataSize.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
  internal interface IDoipEntityStatusResponse : IDoipMessageBase
  {
    NodeType NodeType { get; }
    byte MaxConcurrentTcpSockets { get; }
    byte CurrentlyOpenTcpSockets { get; }
    uint? MaxDataSize { get; }
    byte[] GetPayload();
  }
}
