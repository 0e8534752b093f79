/*
 * Data source for units and physical dimensions looked up by global ID. It returns the units of a
 * dimension, alternative units within a measurement system, and every unit and measurement system.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.ValueRecord;


namespace Torronix.ApciPlus.Tea2Plus
{
    public interface IUnitDataSource : IDataSource
    {
        List<IUnit> GetUnitsFromPhysicalDimension(IPhysicalDimension pd);
        List<IUnit> GetUnitsFromPhysicalDimension(string globalId);
        IUnit GetUnit(string globalId);
        IPhysicalDimension GetPhysicalDimension(string glogbalId);
        List<IUnit> GetAlternativeUnitsByMeasurementSystem(string globalId, string measurmentSystemGlobalId);
        List<IMeasurementSystem> GetMeasurementSystems();
        List<IUnit> GetAllUnits();
    }
}
