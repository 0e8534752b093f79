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
    }
}
