/*
 * Declares the kinds of module a product is made of, each with a fixed number, plus alias names
 * that resolve to those same numbers.
 */
namespace Torronix.Apis.Domain.Products
{
    /// <summary>
    /// Numbers are explicit so they stay stable; zero marks an unset or unknown module.
    /// </summary>
    public enum ModuleType
    {
        Invalid = 0,
        MainHW = 1,
        SubHW = 2,
        PBL = 3,
        SBL = 4,
        MSW = 5,
        Downloader = 6,
        CSW = 7,
        Data = 8,
        DataPatch = 9,
        DataSet1 = 10,
        DataSet2 = 11,
        SubSW = 12,
        SubDataSet = 13,
        SubCSW = 14,

        /// <summary>
        /// The second block continues from SubCSW = 14 without gaps, so every number from 0 to 35
        /// has a name.
        /// </summary>
        Hw = 15,
        BootSw = 16,
        Tea2 = 17,
        Tea2Plus = 18,
        MSWATEU = 19,
        MSWATLA = 20,
        Rsp = 21,
        Vecu = 22,
        Cpc3 = 23,
        Coding = 24,
        ESD = 25,
        MechanicalHardware = 26,
        ElectricalHardware = 27,
        APC = 28,
        CEID = 29,
        IEB = 30,
        IECU = 31,
        USL = 32,
        UTAC = 33,
        IDEC = 34,
        FCU = 35,

        // Names the app reads the same module types by.
        Undefined = Invalid,
        /// <summary>
        /// Default(ModuleType) compares equal to Invalid, Undefined and Unknown alike.
        /// </summary>
        Unknown = Invalid,
        /// <summary>
        /// Six aliases share MainHW's number 1. Converting such a value back to text may return any
        /// name that shares it.
        /// </summary>
        Hardware = MainHW,
        Core = MainHW,
        ECU = MainHW,
        R = MainHW,
        Msw = MSW,
        MicroSoft = MSW,
        NativeApplication = MSW,
        ModuleDataSet = DataSet1,
        ConfigurationDataSet = DataSet2,
        VECU = Vecu,
        HardwarePart = MainHW,
        HardwareSubPart = SubHW,
        Software = MSW,
        AppSoftware = MSW,
        CalibrationData = CSW,
        DataPackage = Data
    }
}
