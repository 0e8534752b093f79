/*
 * Defines the ISO 14229 (UDS) vocabulary and service contracts. Enums give the numeric values for
 * service identifiers, sub-functions, data identifiers, negative response codes, and DTC status
 * and severity bits. One interface per service declares that service's Request overloads, and each
 * extends IServiceBase; since Request returns nothing, a caller learns the outcome through the
 * ReqConfirm and Confirm events. IIso14229 gathers the service interfaces as properties, offers an
 * indexer by ServiceIdentifier and creates generic services for other identifier pairs. The
 * ReadDTCInformation namespace holds small structs that pair a Dtc with its status, severity,
 * counter or snapshot number.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    /// <summary>
    /// Each response member is its request value plus 0x40, for example DiagnosticSessionControl
    /// 0x10 gives 0x50 and ReadDataByIdentifier 0x22 gives 0x62; the enum is int-backed, but the
    /// largest value, LinkControlResponse at 0x87 + 0x40 = 0xC7, still fits in a byte.
    /// </summary>
    public enum ServiceIdentifier : int
    {
        // application-layer:
        AccessTimingParameter = 0x83,
        ClearDiagnosticInformation = 0x14,
        CommunicationControl = 0x28,
        ControlDTCSetting = 0x85,
        DiagnosticSessionControl = 0x10,
        DynamicallyDefineDataIdentifier = 0x2c,
        ECUReset = 0x11,
        InputOutputControlByIdentifier = 0x2f,
        LinkControl = 0x87,
        ReadDataByIdentifier = 0x22,
        ReadDataByPeriodicIdentifier = 0x2A,
        ReadDTCInformation = 0x19,
        ReadMemoryByAddress = 0x23,
        ReadScalingDataByIdentifier = 0x24,
        RequestDownload = 0x34,
        RequestFileTransfer = 0x38,
        RequestTransferExit = 0x37,
        RequestUpload = 0x35,
        ResponseOnEvent = 0x86,
        RoutineControl = 0x31,
        SecuredDataTransmission = 0x84,
        SecurityAccess = 0x27,
        TesterPresent = 0x3E,
        TransferData = 0x36,
        WriteDataByIdentifier = 0x2E,
        WriteMemoryByAddress = 0x3D,

        /* application-layer response */
        AccessTimingParameterResponse = AccessTimingParameter + 0x40,
        ClearDiagnosticInformationResponse = ClearDiagnosticInformation + 0x40,
        CommunicationControlResponse = CommunicationControl + 0x40,
        ControlDTCSettingResponse = ControlDTCSetting + 0x40,
        DiagnosticSessionControlResponse = DiagnosticSessionControl + 0x40,
        DynamicallyDefineDataIdentifierResponse = DynamicallyDefineDataIdentifier + 0x40,
        ECUResetResponse = ECUReset + 0x40,
        InputOutputControlByIdentifierResponse = InputOutputControlByIdentifier + 0x40,
        LinkControlResponse = LinkControl + 0x40,
        ReadDataByIdentifierResponse = ReadDataByIdentifier + 0x40,
        ReadDataByPeriodicIdentifierResponse = ReadDataByPeriodicIdentifier + 0x40,
        ReadDTCInformationResponse = ReadDTCInformation + 0x40,
        ReadMemoryByAddressResponse = ReadMemoryByAddress + 0x40,
        ReadScalingDataByIdentifierResponse = ReadScalingDataByIdentifier + 0x40,
        RequestDownloadResponse = RequestDownload + 0x40,
        RequestFileTransferResponse = RequestFileTransfer + 0x40,
        RequestTransferExitResponse = RequestTransferExit + 0x40,
        RequestUploadResponse = RequestUpload + 0x40,
        ResponseOnEventResponse = ResponseOnEvent + 0x40,
        RoutineControlResponse = RoutineControl + 0x40,
        SecuredDataTransmissionResponse = SecuredDataTransmission + 0x40,
        SecurityAccessResponse = SecurityAccess + 0x40,
        TesterPresentResponse = TesterPresent + 0x40,
        TransferDataResponse = TransferData + 0x40,
        WriteDataByIdentifierResponse = WriteDataByIdentifier + 0x40,
        WriteMemoryByAddressResponse = WriteMemoryByAddress + 0x40,
        /// <summary>
        /// Not derived by adding 0x40; it has the same number, 0x7F, as
        /// NegativeResponseCode.ServiceNotSupportedInActiveSession, so a raw 0x7F has to be read
        /// against the enum that matches its position in the message.
        /// </summary>
        NegativeResponseserviceIdentifier = 0x7F
    }
    public enum SessionType : int
    {
        DefaultSession = 0x01,
        ProgrammingSession = 0x02,
        ExtendedDiagnosticSession = 0x03
    }
    public enum NegativeResponseCode : int
    {
        /// <summary>
        /// Zero makes this the default value of the enum, so an uninitialised NegativeResponseCode
        /// field reads as PositiveResponse rather than as any reject code.
        /// </summary>
        PositiveResponse = 0x00,
        GeneralReject = 0x10,
        ServiceNotSupported = 0x11,
        SubFunctionNotSuported = 0x12,
        IncorrectMessageLengthOrInvalidFormat = 0x13,
        ResponseTooLong = 0x14,
        BusyRepeatRequest = 0x21,
        ConditionsNotCorrect = 0x22,
        RequestSequenceError = 0x24,
        FailurePreventsExecutionOfRequestedAction = 0x26,
        RequestOutOfRange = 0x31,
        SecurityAccessDenied = 0x33,
        InvalidKey = 0x35,
        ExceededNumberOfAttempts = 0x36,
        RequiredTimeDelayNotExpired = 0x37,
        UploadDownloadNotAccepted = 0x70,
        TransferDataSuspended = 0x71,
        GeneralProgrammingError = 0x72,
        WrongBlockSequenceCounter = 0x73,
        /// <summary>
        /// Unlike the other codes, in UDS 0x78 means the final response is still to follow, not
        /// that the request failed.
        /// </summary>
        RequestCorrectlyReceivedMessagePending = 0x78,
        SubFunctionNotSupportedInActiveSession = 0x7E,
        ServiceNotSupportedInActiveSession = 0x7F,
    }

    /// <summary>
    /// Values are 16-bit identifiers; vehicleMode shares 0x1100 with
    /// MandatorySnapshotDid.VehicleMode, so casting between the two enums keeps the number.
    /// </summary>
    public enum DataIdentifier : int
    {
        // Parameter id
        vehicleMode = 0x1100,
        vehiclePowerState = 0x0101,
        chassisIdentification = 0x0100,
        pblApprovalRequestSeed = 0x0102,
        pblApprovalSendKey = 0x0103,
        bootSoftwareIdentification = 0xF180,
        applicationSoftwareIdentification = 0xF181,
        applicationDataIdentification = 0xF182,
        bootSoftwareFingerprint = 0xF183,
        applicationSoftwareFingerprint = 0xF184,
        applicationDataFingerprint = 0xF185,
        activeDiagnosticSession = 0xF186,
        ecuSerialNumber = 0xF18C,
        VIN = 0xF190,
        vehicleManufacturerECUHardwareNumber = 0xF191,
        systemNameOrEngineTypeDataIdentification = 0xF197
    }
    public enum MandatorySnapshotDid : int
    {
        // Due to the SNAPSHOT_DID
        VehicleMode = 0x1100,
        OutdoorTemperature = 0x1102,
        Odometer = 0x1104
    }
    public enum ECUResetSubfunction : int
    {
        /// <summary>
        /// Only HardReset is explicit, and the rest count up from it: KeyOffOnReset = 2, SoftReset
        /// = 3, EnableRapidPowerShutDown = 4 and DisableRapidPowerShutDown = 5; inserting a member
        /// shifts every value after it.
        /// </summary>
        HardReset = 1,
        KeyOffOnReset,
        SoftReset,
        EnableRapidPowerShutDown,
        DisableRapidPowerShutDown
    }
    /// <summary>
    /// Has one member for each of the two indication events that IReadDataByPeriodicIdentifier
    /// declares; being internal, it cannot appear in the public signatures of this assembly.
    /// </summary>
    internal enum PeriodicIndicationType : int
    {
        USDTIndication,
        UUDTIndication,
    }
    public enum DynamicallyDefineDataIdentifierSubFunction : int
    {
        defineByIdentifier = 0x01,
        defineByMemoryAddress = 0x02,
        clearDynamicallyDefinedDataIdentifier = 0x03
    }

    public enum ReadDTCSubfunction : int
    {
        /// <summary>
        /// Values are positional from 0x01, so reportSupportedDTC = 0x0A,
        /// reportDTCFaultDetectionCounter = 0x14 and reportDTCWithPermanentStatus = 0x15; adding or
        /// reordering members changes the sub-function numbers.
        /// </summary>
        reportNumberOfDTCByStatusMask = 0x01,
        reportDTCByStatusMask,
        reportDTCSnapshotIdentification,
        reportDTCSnapshotRecordByDTCNumber,
        reportDTCSnapshotRecordByRecordNumber,
        reportDTCExtendedDataRecordByDTCNumber,
        reportNumberOfDTCBySeverityMaskRecord,
        reportDTCBySeverityMaskRecord,
        reportSeverityInformationOfDTC,
        reportSupportedDTC,
        reportFirstTestFailedDTC,
        reportFirstConfirmedDTC,
        reportMostRecentTestFailedDTC,
        reportMostRecentConfirmedDTC,
        reportMirrorMemoryDTCByStatusMask,
        reportMirrorMemoryDTCExtendedDataRecordByDTCNumber,
        reportNumberOfMirrorMemoryDTCByStatusMask,
        reportNumberOfEmissionsRelatedOBDDTCByStatusMask,
        reportEmissionsRelatedOBDDTCByStatusMask,
        reportDTCFaultDetectionCounter,
        reportDTCWithPermanentStatus
    }
    public enum DTCSettingType : int
    {
        /// <summary>
        /// Off is implicit and equals 0x02.
        /// </summary>
        On = 0x01,
        Off
    }
    public enum CommunicationControlSubFunction : int
    {
        /// <summary>
        /// Unlike the neighbouring enums, this one starts at 0: enableRxAndTx is 0 and
        /// disableRxAndTx is 3.
        /// </summary>
        enableRxAndTx,
        enableRxAndDisableTx,
        disableRxAndEnableTx,
        disableRxAndTx
    }

    /// <summary>
    /// The low nibble holds the message-type bits and the high nibble a subnet number, so
    /// NormalCommunicationMessage | Subnet2 = 0x21. Subnets are numbers, not separate bits, so
    /// Subnet1 | Subnet2 gives 0x30, the value of Subnet3. NodeAndAllSubnets is zero, and
    /// HasFlag(NodeAndAllSubnets) is true for every value.
    /// </summary>
    [Flags]
    public enum CommunicationTypeParameter : int
    {
        NormalCommunicationMessage = 0x01,
        NetworkManagementCommunicationMessage = 0x02,

        NodeAndAllSubnets = 0x00,
        Subnet1 = 0x01 << 4,
        Subnet2 = 0x02 << 4,
        Subnet3 = 0x03 << 4,
        Subnet4 = 0x04 << 4,
        Subnet5 = 0x05 << 4,
        Subnet6 = 0x06 << 4,
        Subnet7 = 0x07 << 4,
        Subnet8 = 0x08 << 4,
        Subnet9 = 0x09 << 4,
        SubnetA = 0x0A << 4,
        SubnetB = 0x0B << 4,
        SubnetC = 0x0C << 4,
        SubnetD = 0x0D << 4,
        SubnetE = 0x0E << 4,
        OnReceivedSubnetOnly = 0x0F << 4
    }

    /// <summary>
    /// No base type is given, so it defaults to int like the others; stopRoutine = 2 and
    /// requestRoutineResults = 3.
    /// </summary>
    public enum RoutineControlType
    {
        startRoutine = 0x01,
        stopRoutine,
        requestRoutineResults
    }

    public enum StorageState : int
    {
        doNotStoreEvent = 0x00,
        /// <summary>
        /// Bit 0x40 lies outside EventType's range of 0x00 to 0x07, so the two can be ORed without
        /// overlap, for example storeEvent with onTimerInterrupt gives 0x42.
        /// </summary>
        storeEvent = 0x40
    }

    public enum EventType : int
    {
        stopResponseOnEvent = 0x00,
        onDTCStatusChange = 0x01,
        onTimerInterrupt = 0x02,
        onChangeOfDataIdentifier = 0x03,
        reportActivatedEvents = 0x04,
        startResponseOnEvent = 0x05,
        clearResponseOnEvent = 0x06,
        onComparisonOfValues = 0x07
    }

    public enum TransmissionMode : int
    {
        sendAtSlowRate = 0x01,
        sendAtMediumRate = 0x02,
        sendAtFastRate = 0x03,
        stopSending = 0x04
    }

    public enum LinkControlType : int
    {
        verifyBaudrateTransitionWithFixedBaudrate = 0x01,
        verifyBaudrateTransitionWithSpecificBaudrate = 0x02,
        transitionBaudrate = 0x03
    }

    /// <summary>
    /// Baudrate identifier
    /// baudrate x = x*1000 (e.g. 250kBaud = 250K i.e 250000 Baud)
    /// </summary>
    public enum BaudrateIdentifier
    {
        /// <summary>
        /// The PC rates count up from 0x01, so PC115200 = 0x05; the CAN rates restart at 0x10,
        /// which leaves 0x06 to 0x0F without a member.
        /// </summary>
        PC9600 = 0x01,
        PC19200,
        PC38400,
        PC57600,
        PC115200,

        CAN125000 = 0x10,
        CAN250000 = 0x11,
        CAN500000 = 0x12,
        CAN1000000 = 0x13
    }

    /// <summary>
    /// Values are implicit, 0 to 3, and only name a format; they carry no protocol byte.
    /// </summary>
    public enum DtcFormat : int
    {
        Iso15031_6,
        Iso14229_1,
        SaeJ1939_73,
        Iso11992_4
    }

    /// <summary>
    /// Only the top three bits are used, so combinations such as MaintenanceOnly | CheckImediately
    /// = 0xA0 stay within a byte, and zero means no severity.
    /// </summary>
    [Flags]
    public enum DtcSeverity : int
    {
        NoSeverityAvailable = 0x00,
        MaintenanceOnly = 0x20,
        CheckAtNextHalt = 0x40,
        CheckImediately = 0x80
    }

    /// <summary>
    /// Each of the eight bits has its own member, and All = 0xFF sets them all; a status byte of
    /// 0x09, for example, reads as TestFailed | ConfirmedDtc.
    /// </summary>
    [Flags]
    public enum DtcStatusByte : int
    {
        None = 0x00,
        TestFailed = 0x01,
        TestFailedThisOperationCycle = 0x02,
        PendingDtc = 0x04,
        ConfirmedDtc = 0x08,
        TestNotCompletedSinceLastClear = 0x10,
        TestFailedSinceLastClear = 0x20,
        TestNotCompletedThisOperationCycle = 0x40,
        WarningIndicatorRequested = 0x80,
        All = 0xFF
    }

    public enum InputOutputControl : int
    {
        returnControlToEcu = 0x00,
        resetToDefault = 0x01,
        freezeCurrentState = 0x02,
        shortTermAdjustment = 0x03
    }

    public enum ModeOfOperation : int
    {
        IsoSaeReserved = 0x00,
        AddFile = 0x01,
        DeleteFile = 0x02,
        ReplaceFile = 0x03,
        ReadFile = 0x04,
        ReadDir = 0x05
    }

    /// <summary>
    /// Values are implicit from 0, so Pending = 9; reordering members changes any stored value.
    /// </summary>
    public enum Status : int
    {
        Active,
        Inactive,
        Unidentified,
        VerifiedOK,
        Undefined,
        Healed,
        InactiveHealed,
        ActiveInactiveHealed,
        ActiveInactiveHealedPendingConfirmedMalfunctionIndicator,
        Pending
    }

    /// <summary>
    /// Like every per-service interface here, it pairs a plain Request with one that also takes an
    /// Action. Neither returns a result, so outcomes arrive only through the ReqConfirm and Confirm
    /// events of IServiceBase.
    /// </summary>
    public interface IClearDiagnosticInformation : IServiceBase
    {
        void Request(ClearDiagnosticInformation.RequestParams request);
        void Request(ClearDiagnosticInformation.RequestParams request, Action beforeSendingRequest);
    }

    public interface ICommunicationControl : IServiceBase
    {
        void Request(CommunicationControl.RequestParams request);
        void Request(CommunicationControl.RequestParams request, Action beforeSendingRequest);
    }

    public interface IControlDTCSetting : IServiceBase
    {
        void Request(ControlDTCSetting.RequestParams request);
        void Request(ControlDTCSetting.RequestParams request, Action beforeSendingRequest);
    }

    public interface IDiagnosticSessionControl : IServiceBase
    {
        void Request(DiagnosticSessionControl.RequestParams request);
        void Request(DiagnosticSessionControl.RequestParams request, Action beforeSendingRequest);
        /// <summary>
        /// These timing overloads take a non-nullable TimingParameters, whereas
        /// IReadDataByIdentifier and IReadMemoryByAddress declare TimingParameters? for the same
        /// role.
        /// </summary>
        void Request(DiagnosticSessionControl.RequestParams request, TimingParameters timingParameters);
        void Request(DiagnosticSessionControl.RequestParams request, TimingParameters timingParameters, Action beforeSendingRequest);
    }

    public interface IDynamicallyDefineDataIdentifier : IServiceBase
    {
        void Request(DynamicallyDefineDataIdentifier.BaseDynamicDidRequestParams request);
        void Request(DynamicallyDefineDataIdentifier.BaseDynamicDidRequestParams request, Action beforeSendingRequest);
    }

    public interface IEcuReset : IServiceBase
    {
        void Request(ECUReset.RequestParams request);
        void Request(ECUReset.RequestParams request, Action beforeSendingRequest);
        /// <summary>
        /// Here the timing argument comes after the Action, the reverse of
        /// IDiagnosticSessionControl's order; IRoutineControl and ITesterPresent follow this order
        /// as well, so argument order must match the interface being called.
        /// </summary>
        void Request(ECUReset.RequestParams request, Action beforeSendingRequest, TimingParameters timingParameters);
    }

    public interface IGenericService : IServiceBase
    {
        void Request(GenericService.RequestParams request);
        void Request(GenericService.RequestParams request, Action beforeSendingRequest);
    }

    public interface IInputOutputControlByIdentifier : IServiceBase
    {
        void Request(InputOutputControlByIdentifier.RequestParams request);
        void Request(InputOutputControlByIdentifier.RequestParams request, Action beforeSendingRequest);
    }

    /// <summary>
    /// Exposes each service through a get-only property, and also through the indexer, which
    /// returns only the IServiceBase view.
    /// </summary>
    public interface IIso14229
    {
        IDiagnosticSessionControl DiagnosticSessionControl { get; }
        IEcuReset EcuReset { get; }
        IReadDataByIdentifier ReadDataByIdentifier { get; }
        IRequestDownload RequestDownload { get; }
        IRequestFileTransfer RequestFileTransfer { get; }
        ITransferData TransferData { get; }
        IRequestTransferExit RequestTransferExit { get; }
        IReadDTCInformation ReadDTCInformation { get; }
        IClearDiagnosticInformation ClearDiagnosticInformation { get; }
        IDynamicallyDefineDataIdentifier DynamicallyDefineDataIdentifier { get; }
        IInputOutputControlByIdentifier InputOutputControlByIdentifier { get; }
        ILinkControl LinkControl { get; }
        ISecurityAccess SecurityAccess { get; }
        IRoutineControl RoutineControl { get; }
        IReadMemoryByAddress ReadMemoryByAddress { get; }
        IWriteMemoryByAddress WriteMemoryByAddress { get; }
        IWriteDataByIdentifier WriteDataByIdentifier { get; }
        ITesterPresent TesterPresent { get; }
        IControlDTCSetting ControlDTCSetting { get; }
        ICommunicationControl CommunicationControl { get; }
        IReadDataByPeriodicIdentifier ReadDataByPeriodicIdentifier { get; }

        /// <summary>
        /// Takes both the request and the response identifier bytes, so the response byte is
        /// supplied by the caller rather than derived; for the standard pairs in ServiceIdentifier
        /// it would be the request plus 0x40, and existing is reported through the out parameter.
        /// </summary>
        IGenericService CreateGenericService(byte serviceIdentifier, byte responseServiceIdentifier, out bool existing);

        IServiceBase this[ServiceIdentifier si] { get; }
    }

    public interface ILinkControl : IServiceBase
    {
        void Request(LinkControl.RequestParams request);
        void Request(LinkControl.RequestParams request, Action beforeSendingRequest);
    }

    public interface IReadDTCInformation : IServiceBase
    {
        void Request(ReadDTCInformation.RequestParams request);
        void Request(ReadDTCInformation.RequestParams request, Action beforeSendingRequest);
    }

    public interface IReadDataByIdentifier : IServiceBase
    {
        void Request(ReadDataByIdentifier.RequestParams request);
        void Request(ReadDataByIdentifier.RequestParams request, Action beforeSendingRequest);
        void Request(ReadDataByIdentifier.RequestParams request, TimingParameters? timingParameters);
        void Request(ReadDataByIdentifier.RequestParams request, TimingParameters? timingParameters, Action beforeSendingRequest);
    }

    public interface IReadDataByPeriodicIdentifier : IServiceBase
    {
        void Request(ReadDataByPeriodicIdentifier.RequestParams request);
        void Request(ReadDataByPeriodicIdentifier.RequestParams request, Action beforeSendingRequest);

        /// <summary>
        /// Periodic data is reported through these two events in addition to the Confirm events
        /// inherited from IServiceBase.
        /// </summary>
        event ReadDataByPeriodicIdentifier.USDTIndicationDelegate USDTIndication;
        event ReadDataByPeriodicIdentifier.UUDTIndicationDelegate UUDTIndication;

        /// <summary>
        /// Unlike the other members, this has a setter, so the CAN link access it holds
        /// (IsConnected and L_Data) can be replaced after the service object exists.
        /// </summary>
        ILogicalLinkControlServices Iso11898DatalinkLayerServices { get; set; }
    }

    public interface IReadMemoryByAddress : IServiceBase
    {
        void Request(ReadMemoryByAddress.RequestParams request);
        void Request(ReadMemoryByAddress.RequestParams request, Action beforeSendingRequest);
        void Request(ReadMemoryByAddress.RequestParams request, TimingParameters? timingParameters);
        void Request(ReadMemoryByAddress.RequestParams request, TimingParameters? timingParameters, Action beforeSendingRequest);
    }

    public interface IRequestDownload : IServiceBase
    {
        void Request(RequestDownload.RequestParams request);
        void Request(RequestDownload.RequestParams request, Action beforeSendingRequest);
    }

    public interface IRequestFileTransfer : IServiceBase
    {
        void Request(RequestFileTransfer.RequestParams request);
        void Request(RequestFileTransfer.RequestParams request, Action beforeSendingRequest);
    }

    public interface IRequestTransferExit : IServiceBase
    {
        void Request(RequestTransferExit.RequestParams request);
        void Request(RequestTransferExit.RequestParams request, Action beforeSendingRequest);
    }

    public interface IRequestUpload : IServiceBase
    {
        /// <summary>
        /// This service declares only the single overload, with no Action variant.
        /// </summary>
        void Request(RequestUpload.RequestParams request);
    }

    public interface IRoutineControl : IServiceBase
    {
        void Request(RoutineControl.RequestParams request);
        void Request(RoutineControl.RequestParams request, Action beforeSendingRequest);
        void Request(RoutineControl.RequestParams parameters, Action beforeSendingRequest, TimingParameters timing);
    }

    public interface ISecurityAccess : IServiceBase
    {
        void Request(SecurityAccess.RequestParams request);
        void Request(SecurityAccess.RequestParams request, Action beforeSendingRequest);
    }

    public interface ITesterPresent : IServiceBase
    {
        void Request(TesterPresent.RequestParams parameters);
        void Request(TesterPresent.RequestParams request, Action beforeSendingRequest);
        void Request(TesterPresent.RequestParams request, Action beforeSendingRequest, TimingParameters timingParameters);
    }

    public interface ITransferData : IServiceBase
    {
        void Request(TransferData.RequestParams request);
        void Request(TransferData.RequestParams request, Action beforeSendingRequest);
    }

    public interface IWriteDataByIdentifier : IServiceBase
    {
        void Request(WriteDataByIdentifier.RequestParams request);
        void Request(WriteDataByIdentifier.RequestParams request, Action beforeSendingRequest);
    }

    public interface IWriteMemoryByAddress : IServiceBase
    {
        void Request(WriteMemoryByAddress.RequestParams request);
        void Request(WriteMemoryByAddress.RequestParams request, Action beforeSendingRequest);
    }

    namespace ReadDTCInformation
    {
        /// <summary>
        /// These are structs with public fields, so assignment copies them, and changing a field on
        /// a copy leaves the original untouched.
        /// </summary>
        public struct DTCAndSnapshotRecordNumber
        {
            public Dtc DTC;
            public byte DTCSnapshotRecordNumber;
        }

        public struct DTCandCounter
        {
            public Dtc DTC;
            public byte DTCFaultDetectionCounter;
        }

        public struct DTCandSeverity
        {
            public DtcSeverity DTCSeverity;
            public byte DTCFunctionalUnit;
            public Dtc DTC;
            /// <summary>
            /// Defaults to DtcStatusByte.None, 0, when the struct is created without setting it;
            /// the same holds for statusOfDtc in DTCandStatus.
            /// </summary>
            public DtcStatusByte statusOfDTC;
        }

        public struct DTCandStatus
        {
            public Dtc DTC;
            public DtcStatusByte statusOfDtc;
        }
    }
}
