/*
 * Central lookup of the services attached to a connection. For ISO 14229, ISO 15031, GetIso157652,
 * CAN link control and its child it offers Get and CheckFor methods, each with an Internal twin.
 * GetConnection goes the other way, from an application layer back to its connection. It also
 * lists connections and time monitors, returns network layer settings and the APCI and ISO 13400
 * TCP services, and is disposable.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.DoIP.Iso13400;

namespace Torronix.ApciPlus.CommunicationBroking
{
  public interface ICommunicationBroker : System.IDisposable
  {
    IList<ITimeMonitor> GetAllMonitors();
    /// <summary>
    /// Generic in the handler type, so one signature takes a monitor list together with a handler
    /// collection of any element type.
    /// </summary>
    void AddMonitors<Handler>(IList<ITimeMonitor> monitors, ICollection<Handler> handlers);

    /// <summary>
    /// Per-connection counterpart of GetAllMonitors.
    /// </summary>
    IList<ITimeMonitor> GetMonitors(IConnection connection);

    IDiagnosticServices GetIso14229(IConnection connection);
    IEmissionsRelatedDiagnosticServices GetIso15031(IConnection connection);
    ICommunicationServices GetIso157652(IConnection connection);

    ILogicalLinkControlServices GetIsoCan(IConnection connection);
    ILogicalLinkControlServices GetIsoCanChild(IConnection connection);

    /// <summary>
    /// Each CheckFor method has the same argument and return type as its Get counterpart.
    /// </summary>
    IDiagnosticServices CheckForIso14229(IConnection connection);
    IEmissionsRelatedDiagnosticServices CheckForIso15031(IConnection connection);
    ICommunicationServices CheckForIso157652(IConnection connection);
    ILogicalLinkControlServices CheckForIsoCan(IConnection connection);
    ILogicalLinkControlServices CheckForIsoCanChild(IConnection connection);

    /// <summary>
    /// Reverse lookups, overloaded on the application-layer type: from a service object back to its
    /// connection.
    /// </summary>
    IConnection GetConnection(IDiagnosticServices appLayer);
    IConnection GetConnection(IEmissionsRelatedDiagnosticServices appLayer);

    IList<IConnection> GetConnections();

    /// <summary>
    /// Internal get functions for callback functions to get already as monitored registered services, also used by some
    /// public Get functions to avoid recursive calls.
    /// 
    /// Unmonitored services may not be delivered from these functions.
    /// </summary>
    IDiagnosticServices GetIso14229Internal(IConnection connection);
    IEmissionsRelatedDiagnosticServices GetIso15031Internal(IConnection connection);
    ICommunicationServices GetIso157652Internal(IConnection connection);
    ILogicalLinkControlServices GetIsoCanInternal(IConnection connection);
    ILogicalLinkControlServices GetIsoCanChildInternal(IConnection connection);

    /// <summary>
    /// Unlike the lookups, this takes a link-control service object instead of a connection and
    /// reports its outcome as a bool.
    /// </summary>
    bool FreeIsoCanInternal(ILogicalLinkControlServices dlHandler);

    IDiagnosticServices CheckForIso14229Internal(IConnection connection);
    IEmissionsRelatedDiagnosticServices CheckForIso15031Internal(IConnection connection);
    ICommunicationServices CheckForIso157652Internal(IConnection connection);
    ILogicalLinkControlServices CheckForIsoCanInternal(IConnection connection);
    ILogicalLinkControlServices CheckForIsoCanChildInternal(IConnection connection);

    IIso15765NetworkLayerSettings GetNetworkLayerSettings(IConnection connection);

    /// <summary>
    /// The two encrypted password bytes come back through out parameters; encryptionData is the
    /// additional input.
    /// </summary>
    void CalculateTea2EncryptedLoginInternal(byte passwordHigh, byte passwordLow, byte[] encryptionData, out byte encryptedPasswordHigh, out byte encryptedPasswordLow);

    IApciService GetApciCommunication(IConnection connection);

    /// <summary>
    /// The returned interface drives routing activation and authentication over TCP for this
    /// connection.
    /// </summary>
    IIso13400Tcp GetIso13400Tcp(IConnection connection);
  }
}
