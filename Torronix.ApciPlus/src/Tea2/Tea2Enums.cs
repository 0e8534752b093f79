/*
 * Holds Tea2 option enums for fault reading, fingerprints, node captions, programming bus speed
 * and download steps; FaultProperty and NodeProperties are bit flags meant to be combined.
 */
namespace Torronix.ApciPlus.Tea2
{
    using System;

    /// <summary>
    /// Internal and separate from the public BinaryOperator in the Conditions namespace; only Equal
    /// and NotEqual exist here.
    /// </summary>
    internal enum BinaryOperator
    {
        Equal,
        NotEqual
    }

    [Flags]
    public enum FaultProperty
    {
        WantTimes = 0x1,
        TranslatedTexts = 0x2,
        RegularFaultCodes = 0x4,
        ExtendedFaultCodes = 0x8,
        /// <summary>
        /// Reads the faults that each ECU keeps in its fault table.
        /// </summary>
        UseFaultTable = 0x10,
        /// <summary>
        /// Stops the ECUs' broadcast messages while the faults are read, and lets them go on
        /// afterwards.
        /// </summary>
        DisableNetworkManagementMessages = 0x20
    }

    public enum FaultType
    {
        PID,
        SID,
        PPID,
        PSID
    }

    public enum FingerprintType
    {
        EEPROM,
        OnVehicleTest,
        OffVehicleTest,
        Calibration,
        Ecu,
        FixedProgrammingSession
    }

    public enum GroupOrProductId
    {
        Group,
        ProductId
    }

    [Flags]
    public enum NodeProperties
    {
        NoCaptions = 0x0,
        MidCaption = 0x1,
        PartCaptions = 0x2,
        /// <summary>
        /// AllCaptions is 0x3, the OR of 0x1 and 0x2, and leaves out SubAssemblies (0x4).
        /// </summary>
        AllCaptions = MidCaption | PartCaptions,
        SubAssemblies = 0x4,
        NoProperties = NoCaptions,
        /// <summary>
        /// The MID and the identification the ECU reports for it (make, model, serial number,
        /// part numbers of hardware, software and data sets).
        /// </summary>
        BaseProperties = 0x8,
        /// <summary>
        /// The components of the ECU: the sub-assemblies and the sub-software (CSW) part numbers.
        /// </summary>
        Components = 0x10,
        /// <summary>
        /// The ECU's parameters.
        /// </summary>
        Parameters = 0x20
    }

    public enum ProgrammingBusSpeed
    {
        /// <summary>
        /// DontCare is 0 and therefore the default. The baud-rate members are numbered 1 to 6 by
        /// position, so their integer value is not the rate: APCI_BAUDRATE_9600 is 1.
        /// </summary>
        DontCare,
        APCI_BAUDRATE_9600,
        APCI_BAUDRATE_14400,
        APCI_BAUDRATE_19200,
        APCI_BAUDRATE_38400,
        APCI_BAUDRATE_57600,
        APCI_BAUDRATE_115200
    }

    public enum SoftwareDownloadStep
    {
        PreProgrammingStep,
        ProgrammingStep,
        PostProgrammingStep
    }

    public enum StepType
    {
        APCI_STEP_PREPARATION,
        APCI_STEP_WRITING_DSW,
        APCI_STEP_COMPLETING_DSW,
        APCI_STEP_FLASH_ERASE_MSW,
        APCI_STEP_WRITING_MSW,
        APCI_STEP_COMPLETING_MSW,
        APCI_STEP_FLASH_ERASE_CSW,
        APCI_STEP_WRITING_CSW,
        APCI_STEP_COMPLETING_CSW,
        APCI_STEP_RESTARTING_MSW,
        APCI_STEP_WRITING_DST
    }
}
