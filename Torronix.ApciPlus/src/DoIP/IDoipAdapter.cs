/*
 * IP adapter that sends DoIP UDP requests for vehicle identification, entity status and power
 * mode, and raises UdpReceived with each parsed incoming message. StartUdpListener opens a
 * listener for one IP version and returns its connection. CloseUdp closes either all listeners or
 * the one for a given IP version.
 */
namespace Torronix.ApciPlus.DoIP
{
  /// <summary>
  /// The sender argument lets one handler serve several adapters.
  /// </summary>
  internal delegate void UdpReceiveHandler(IDoipAdapter sender, Iso13400.Messages.IDoipReceivedMessage message);

  internal interface IDoipAdapter : Communication.IIpAdapter
  {
    bool IsDoipEntity { get; }
    event UdpReceiveHandler UdpReceived;
    Communication.IConnection StartUdpListener(Communication.IpVersion ipVersion);
    void CloseUdp();
    void CloseUdp(Communication.IpVersion ipVersion);

    void RequestVehicleIdentification(Communication.IpVersion ipVersion);
    void RequestEntityStatus(System.Net.IPAddress ipAddress);
    void RequestPowerMode(System.Net.IPAddress ipAddress);
    /// <summary>
    /// Identification can be narrowed by EID bytes or by VIN, or sent to a single IP address
    /// instead of an IP version.
    /// </summary>
    void RequestVehicleIdentificationWithEid(Communication.IpVersion ipVersion, byte[] eid);
    void RequestVehicleIdentificationWithVin(Communication.IpVersion ipVersion, string vin);
    void RequestVehicleIdentification(System.Net.IPAddress ipAddress);
  }
}
