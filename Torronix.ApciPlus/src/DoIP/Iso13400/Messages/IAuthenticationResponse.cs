/*
 * Parsed authentication response: tester and entity addresses, method, access type, result and
 * seed, plus raw bytes, length, payload header fields and GetPayload.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
  public interface IAuthenticationResponse
  {
    ushort TesterAddress { get; }
    ushort DoipEntityAddress { get; }
    AuthenticationMethod AuthenticationMethod { get; }
    SecurityAccessType SecurityAccessType { get; }
    AuthenticationResult AuthenticationResult { get; }
    byte[] SecuritySeed { get; }
    byte[] Bytes { get; }
    uint Length { get; }
    PayloadType PayloadType { get; }
    byte PayloadCategory { get; }
    uint PayloadLength { get; }
    byte[] GetPayload();
  }
}
