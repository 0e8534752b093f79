namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
  // Abstraction for the clients that are able to provide an IDiagnosticServices.
  internal interface IApplicationLayerProvider
  {
    /// <summary>
    /// Mirrors IDiagnosticServices so that clients holding one can hand it on together with the
    /// tester address.
    /// </summary>
    IDiagnosticServices ApplicationLayer { get; }
    ushort TesterAddress { get; } 
  }
}
