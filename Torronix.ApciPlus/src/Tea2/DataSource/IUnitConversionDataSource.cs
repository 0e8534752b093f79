/*
 * Disposable unit data source: converts a value between two units of one quantity, also yielding a
 * decimal-count delta, and lists units by quantity, all units, or alternatives for a measurement
 * locale.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface IUnitConversionDataSource : IDataSource, IDisposable
    {
        void ConvertToUnit(double value, byte quantityCode, byte unitCode, byte unitToCode, out double outValue, out short deltaNumberOfDecimals);
        List<IUnit> GetUnitsForPhysicalDimension(byte quantityCode);
        List<IUnit> GetAllUnits();
        List<IUnit> GetAlternativeUnitsByMeasurementSystem(byte unitCode, byte quantityCode, string measurementLocaleCode);
    }
}
