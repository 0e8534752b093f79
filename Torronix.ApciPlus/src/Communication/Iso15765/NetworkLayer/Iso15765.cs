namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public enum MessageType
  {
    Diagnostics = 0,
    RemoteDiagnostics = 1
  }

  /// <summary>
  /// Network layer parameters that can be changed at run time through IChangeParameter.
  /// </summary>
  public enum Parameter
  {
    SeparationTimeMin = 0,
    BlockSize = 1
  }

  /// <summary>
  /// Outcome codes of the network layer; the timeout variants name which timer ran out.
  /// </summary>
  public enum Result
  {
    Ok = 0,
    TimeoutA = 1,
    TimeoutBs = 2,
    TimeoutCr = 3,
    WrongSN = 4,
    InvalidFS = 5,
    UnexpPdu = 6,
    WftOvrn = 7,
    BufferOvflw = 8,
    Error = 9,
    /// <summary>
    /// The data link reported bus off while sending.
    /// </summary>
    BusOff = 10,
    /// <summary>
    /// The request could not be turned into a valid transmission.
    /// </summary>
    IllegalParameter = 11
  }

  /// <summary>
  /// RxOn means a reception is in progress, so the parameter was not changed.
  /// </summary>
  public enum ResultChangeParameter
  {
    Ok = 0,
    RxOn = 1,
    WrongParameter = 2,
    WrongValue = 3
  }
}
