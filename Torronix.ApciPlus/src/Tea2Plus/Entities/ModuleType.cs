namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    /// <summary>
    /// Specifies the type of module.
    /// </summary>
    public enum ModuleType
    {
        /// <summary>
        /// Invalid
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// main HW module
        /// </summary>
        MainHW,
        /// <summary>
        /// sub HW module
        /// </summary>
        SubHW,
        /// <summary>
        /// programmable boot loader
        /// </summary>
        PBL,
        /// <summary>
        /// service boot loader
        /// </summary>
        SBL,
        /// <summary>
        /// main software
        /// </summary>
        MSW,
        /// <summary>
        /// calibration software
        /// </summary>
        CSW,
        /// <summary>
        /// data set
        /// </summary>
        Data,
        /// <summary>
        /// data set patch
        /// </summary>
        DataPatch,
        /// <summary>
        /// software of the system HMI
        /// </summary>
        SystemHmiSoftware,
        /// <summary>
        /// data of the system HMI
        /// </summary>
        SystemHmiData,
        /// <summary>
        /// core (main) hardware or software of a component
        /// </summary>
        Core,
        /// <summary>
        /// coding data
        /// </summary>
        Coding,
        /// <summary>
        /// ESD data
        /// </summary>
        ESD,
        /// <summary>
        /// micro software
        /// </summary>
        MicroSoft,
        /// <summary>
        /// mechanical hardware
        /// </summary>
        MechanicalHardware,
        /// <summary>
        /// electrical hardware
        /// </summary>
        ElectricalHardware,
        /// <summary>
        /// software
        /// </summary>
        Software,

        /// <summary>
        /// Other name of PBL.
        /// </summary>
        PrimaryBootLoader = PBL,
        /// <summary>
        /// Other name of SBL.
        /// </summary>
        SecondaryBootLoader = SBL,
        /// <summary>
        /// Other name of MSW.
        /// </summary>
        ApplicationSoftware = MSW,
        /// <summary>
        /// Other name of Data.
        /// </summary>
        ApplicationData = Data,
    }
}
