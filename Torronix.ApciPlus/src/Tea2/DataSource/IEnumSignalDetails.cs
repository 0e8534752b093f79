/*
 * Signal details for an enumeration: its numeric code, its caption and its values, on top of byte
 * count.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2.ValueRecord;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface IEnumSignalDetails : ISignalDetails
    {
        int EnumCode { get; }

        string EnumCaption { get; }

        IEnumerable<EnumValue> EnumValues { get; }

    }
}
