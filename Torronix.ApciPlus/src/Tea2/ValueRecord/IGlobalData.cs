/*
 * Shared lookups for a unit by unit and quantity code, and for an enum's caption and values by
 * enum code.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2.Entities;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    public interface IGlobalData
    {
        IUnit GetUnit(byte unitCode, byte quantityCode);

		string GetEnumCaption(int enumCode);

		List<EnumValue> GetEnumValues(int enumCode);
    }
}
