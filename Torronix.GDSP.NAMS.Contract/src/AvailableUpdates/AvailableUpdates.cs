/*
 * Each IUpdate reports its category as an UpdateFilterType. That type is a flags enum in which
 * every member is one distinct bit, so categories combine with bitwise OR and serialize as
 * comma-separated names.
 */
namespace Torronix.GDSP.NAMS.Contract.AvailableUpdates
{
    using System;

    using Newtonsoft.Json;

    using Newtonsoft.Json.Converters;

    public interface IUpdate
    {
        UpdateFilterType UpdateFilter { get; }
    }

    [Flags]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UpdateFilterType
    {
        Campaign = 1 << 0,

        DisplayLanguage = 1 << 1,

        HwReplacement = 1 << 2,

        AccessoryKit = 1 << 3,

        ServiceKit = 1 << 4,

        AdministrativeServiceKit = 1 << 5,

        CampaignKit = 1 << 6,

        Parameter = 1 << 7,

        SoftwareReplacementCurrentSoftware = 1 << 8,

        SoftwareReplacementGeneral = 1 << 9,

        SoftwareReplacementRemoteGeneral = 1 << 10,

        SoftwareReplacementRemoteLimited = 1 << 11,

        /// <summary>
        /// The top bit is 1 &lt;&lt; 12 = 4096, so all thirteen flags combined equal 8191.
        /// </summary>
        SoftwareReplacementRemoteCapable = 1 << 12,
    }
}
