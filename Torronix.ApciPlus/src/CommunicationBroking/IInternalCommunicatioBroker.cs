/*
 * Internal side of the broker: chooses the APCI service in use, registers mock application layers
 * for a connection, starts monitoring for an object and computes a maximum message length.
 */
namespace Torronix.ApciPlus.CommunicationBroking
{
  internal interface IInternalCommunicatioBroker
  {
    ApciWrapper.IApciService UsedApciService { get; set; }
    bool UseApciPorted { get; set; }

    /// <summary>
    /// nwLayer defaults to null, so a mock can be added with just an application layer and its
    /// connection.
    /// </summary>
    void AddMock(Communication.Iso15765.ApplicationLayer.IDiagnosticServices appLayer, Communication.IConnection connection, Communication.Iso15765.NetworkLayer.ICommunicationServices nwLayer = null);
    void AddMock(Communication.Iso15031.ApplicationLayer.IEmissionsRelatedDiagnosticServices appLayer, Communication.IConnection connection, Communication.Iso15765.NetworkLayer.ICommunicationServices nwLayer = null);

    void InitMonitoring(object candidate);

    /// <summary>
    /// maxEcuBlockLength is ulong, while the result is an int.
    /// </summary>
    int GetMaxPossibleMessageLength(Communication.Iso15765.ApplicationLayer.IDiagnosticServices applicationLayer, ulong maxEcuBlockLength);
  }
}
