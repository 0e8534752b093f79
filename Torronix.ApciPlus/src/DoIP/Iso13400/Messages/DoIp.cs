/*
 * DoIP message enums for node type, power mode, routing activation, authentication and the
 * seed-key algorithm.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
  internal enum NodeType
  {
    DoipGateway = 0x00,
    DoipNode = 0x01
  }

  internal enum DiagnosticPowerMode
  {
    NotReady = 0x00,
    Ready = 0x01,
    NotSupported = 0x02
  }

  public enum RoutingActivationType
  {
    Default = 0x00,
    WwhObd = 0x01,
    /// <summary>
    /// CentralSecurity sits at 0xE0, apart from 0x00 and 0x01.
    /// </summary>
    CentralSecurity = 0xE0
  }

  public enum RoutingActivationResponseCode
  {
    /// <summary>
    /// Codes 0x00 to 0x06 deny activation.
    /// </summary>
    DeniedUnknownSourceAddress = 0x00,
    DeniedAllSocketsActive = 0x01,
    DeniedActivatedByOtherTester = 0x02,
    DeniedSourceAddressAlreadyActivated = 0x03,
    DeniedMissingAuthentication = 0x04,
    DeniedRejectedConfirmation = 0x05,
    DeniedUnsupportedActivationType = 0x06,

    /// <summary>
    /// 0x10 and 0x11 are the non-denial codes. NoResponse is 0x100, outside the 0x00 to 0xFF range
    /// of the others.
    /// </summary>
    RoutingSuccessfullyActivated = 0x10,
    WillBeActivatedConfirmationRequired = 0x11,

    // These are not defined by the standard
    NoResponse = 0x100
  }

  public enum AuthenticationMethod
  {
    SeedKey = 0x01
  }

  public enum SecurityAccessType
  {
    RequestSeed = 0x01,
    SendKey = 0x02
  }

  public enum AuthenticationResult
  {
    Ok = 0x00,
    UnknownSourceAddress = 0x01,
    InvalidAuthenticationMethod = 0x02,
    InvalidSecurityAccessType = 0x03,
    RequestSequenceError = 0x04,
    InvalidKey = 0x05,

    /// <summary>
    /// UnknownError is 0xFF, away from the 0x00 to 0x05 codes.
    /// </summary>
    UnknownError = 0xFF
  }

  public enum SeedKeyAuthenticationAlgorithm
  {
    OneComplement = 0x00,
    Rsa1024bit = 0x01
  }
}
