/*
 * Declares the shared contracts of the communication stack. These are connection settings, suspend
 * and resume, adapter and smartcable queries, and the enums and delegates they use. It also holds
 * the base service contracts: an IService sends with Request, and its answers come back through
 * the ReqConfirm and Confirm events of IServiceBase. For the CAN data link, IL_Data sends frames
 * with Request or RequestConfirm and delivers received frames through its Indication event, and
 * ILogicalLinkControlServices pairs an IL_Data with a connected flag.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;

namespace Torronix.ApciPlus.Communication
{
    public interface ISaeJ1587MidFilter : IMessageFilter
    {
        /// <summary>
        /// Get-only, yet it returns a List, so callers can still add, remove or clear the bytes the
        /// filter holds.
        /// </summary>
        List<byte> Mids { get; }

        bool Pass(byte other);
    }

    public interface ISettings
    {
        string Name { get; }

        void ApplySettings(IConnection connection);
        /// <summary>
        /// Returns object, so callers must cast the clone back to the concrete settings type.
        /// </summary>
        object Clone();
    }

    public interface ISmartcableInfo
    {
        string BootVersion { get; }
        string SoftwareVersion { get; }
        string SerialNumber { get; }
        string HardwareRevision { get; }
        string ProductionDate { get; }
        string PartNumber { get; }
    }

    public interface ISuspendable
    {
        object SyncRoot { get; }
        bool Suspended { get; }
        ConnectionState State { get; }

        void Suspend(IConnection connection);
        bool Resume();
        void ResumeAndApplySettings();

        /// <summary>
        /// Raised with a SuspendEventType, which has just two values, Suspended and Resumed.
        /// </summary>
        event SuspendEvent Changing;
    }

    public interface ITorronixAdapter
    {
        /// <summary>
        /// Each method's connection parameter defaults to null, so all six can be called with no
        /// argument; what null selects is up to the implementer.
        /// </summary>
        AdapterType GetAdapterType(IConnection connection = null);
        string GetPartnumber(IConnection connection = null);
        string GetSerialNumber(IConnection connection = null);
        string GetNickname(IConnection connection = null);
        bool IsSmartcablePresent(IConnection connection = null);
        ISmartcableInfo GetSmartcableInfo(IConnection connection = null);
    }

    public enum IpVersion : int
    {
        V4,
        V6
    }

    public enum Iso15765Addressing : int
    {
        /// <summary>
        /// Values are implicit, from 0 here to 7 for Iso15765_3_NormalAddressing_29bits, so
        /// reordering members changes any value stored as an int.
        /// </summary>
        Iso15765_2_NormalFixedAddressing_29bits,
        Iso15765_2_NormalAddressing_29bits,
        Iso15765_2_NormalAddressing_11bits,
        Iso15765_2_ExtendedAddressing_29bits,
        Iso15765_2_ExtendedAddressing_11bits,
        Iso15765_2_MixedAddressing_29bits,
        Iso15765_2_MixedAddressing_11bits,
        Iso15765_3_NormalAddressing_29bits
    }

    public delegate void SettingsAppliedDelegate(IConnection connection);
    public delegate void SuspendEvent(SuspendEventType arg);

    public enum SuspendEventType : int
    {
        Suspended,
        Resumed
    }

    public enum WirelessState : int
    {
        No,
        Yes,
        NotConnected,
        NotSupported
    }
}

namespace Torronix.ApciPlus.Communication.ApplicationLayerBase
{
    public enum Result : int
    {
        Positive,
        Negative
    }

    public delegate void ReqConfirmDelegate(ReqConfirmParams parameters);
    public delegate void ConfirmDelegate(BaseConfirmParams parameters);

    public interface IServiceBase
    {
        event ReqConfirmDelegate ReqConfirm;
        event ConfirmDelegate Confirm;

        byte SI { get; }
    }

    public interface IService : IServiceBase
    {
        void Request(BaseRequestParams request, TimingParameters? timingParameters);
        void Request(BaseRequestParams request, TimingParameters? timingParameters, System.Action beforeSendingRequest);
    }
}

namespace Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer
{
    public interface IL_Data
    {
        void Request(Identifier identifier, byte dlc, byte[] data);

        event L_Data.ConfirmDelegate Confirm;
        event L_Data.IndicationDelegate Indication;

        /// <summary>
        /// Request returns nothing, which leaves the Confirm event as its declared outcome; this
        /// overload instead hands a RequestResult straight back to the caller.
        /// </summary>
        RequestResult RequestConfirm(Identifier identifier, byte dlc, byte[] data);
    }

    public interface ILogicalLinkControlServices
    {
        bool IsConnected { get; }
        IL_Data L_Data { get; }
    }

    public static class L_Data
    {
        public delegate void ConfirmDelegate(Identifier identifier, TransferStatus transferStatus, System.Exception exception);
        public delegate void IndicationDelegate(Identifier identifier, byte dlc, byte[] data, uint timeStamp);
    }

    public enum TransferStatus : int
    {
        Complete,
        NotComplete
    }
}
