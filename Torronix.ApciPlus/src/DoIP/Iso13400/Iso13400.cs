/*
 * DoIP payload type codes, result codes and target address types.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400
{
  public enum PayloadType
  {
    GenericDoipHeaderNegativeAck = 0x0000,
    VehicleIdentificationRequest = 0x0001,
    VehicleIdentificationRequestEid = 0x0002,
    VehicleIdentificationRequestVin = 0x0003,
    VehicleIdentificationResponse = 0x0004,
    RoutingActivationRequest = 0x0005,
    RoutingActivationResponse = 0x0006,
    /// <summary>
    /// Several requests and responses pair as request + 1, for example 0x0007 and 0x0008, or 0x4003
    /// and 0x4004.
    /// </summary>
    AliveCheckRequest = 0x0007,
    AliveCheckResponse = 0x0008,
    /// <summary>
    /// The entity status and power mode payloads use the 0x4001 to 0x4004 range.
    /// </summary>
    DoIPEntityStatusRequest = 0x4001,
    DoIPEntityStatusResponse = 0x4002,
    DiagnosticPowerModeInformationRequest = 0x4003,
    DiagnosticPowerModeInformationResponse = 0x4004,

    DiagnosticMessage = 0x8001,
    DiagnosticMessagePositiveAck = 0x8002,
    DiagnosticMessageNegativeAck = 0x8003,

    /// <summary>
    /// The authentication payloads use the 0xF001 range.
    /// </summary>
    AuthenticationRequest = 0xF001,
    AuthenticationResponse = 0xF002
  }

  public enum DoIp_Result
  {
    Ok = 0,
    HdrError = 1,
    InvalidSa = 2,
    UnknownTa = 3,
    MessageToLarge = 4,
    OutOfMemory = 5,
    TargetUnreachable = 6,
    TimeoutA = 7,
    UnknownSa = 8,
    NoLink = 9,
    NoSocket = 10,
    /// <summary>
    /// Error is 11; DiagnosticMessageNoResponse follows at 12.
    /// </summary>
    Error = 11,
    /// <summary>
    /// A diagnostic message was acknowledged but no response followed.
    /// </summary>
    DiagnosticMessageNoResponse = 12
  }

  /// <summary>
  /// Physical is 0 and Functional is 1.
  /// </summary>
  public enum DoIp_TaType
  {
    Physical = 0,
    Functional = 1
  }
}
