/*
 * Declares enumerations that StringEnumConverter serializes by name, so renaming a member changes
 * the JSON written and read. Only OperationChangesType is a bit set, and the others hold one value
 * at a time.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    using System;

    using Newtonsoft.Json;

    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ModuleType
    {
        /// <summary>
        /// As the first member, Invalid is 0 and is therefore the value of any unset ModuleType.
        /// </summary>
        Invalid,

        MainHw,

        SubHw,

        Pbl,

        Sbl,

        Msw,

        Downloader,

        Csw,

        Data,

        DataPatch,

        DataSet1,

        DataSet2,

        SubSw,

        SubDataSet,

        SubCsw,

        Hw,

        BootSw,
    }
    
    [Flags]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OperationChangesType
    {
        /// <summary>
        /// Single bits 0x1 to 0x8 let any mix of the four change kinds combine.
        /// </summary>
        Nodes = 0x1,

        Variants = 0x2,

        Parameters = 0x4,
        
        SNotes = 0x8,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProgrammingBusSpeed
    {
        Unknown,

        BaudRate250Kbps,

        BaudRate500Kbps,

        BaudRate1000Kbps
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SeverityType
    {
        Information,

        Warning,

        Error,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SwLockStatusType
    {
        SoftLockNone,
        HardLockNone,
        HardLockDelivered,
        HardLockConfirmed,
        HardLockOrdered
    }
}
