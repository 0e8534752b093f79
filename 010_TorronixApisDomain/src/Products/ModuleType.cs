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

        Hw = 15,
        BootSw = 16,

        // Names the app reads the same module types by.
        HardwarePart = MainHW,
        HardwareSubPart = SubHW,
        Software = MSW,
        AppSoftware = MSW,
        CalibrationData = CSW,
        DataPackage = Data
    }
}
