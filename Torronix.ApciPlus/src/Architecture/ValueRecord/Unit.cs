/*
 * A unit of measurement with its caption, physical dimension and the data to convert its values
 * from and to SI (see IUnit). Units are equal when they have the same id in the same database.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    [Serializable]
    public class Unit : IUnit
    {
        /// <summary>
        /// The caption text, read directly where its caption reference is exported.
        /// </summary>
        internal readonly ITextPropertyValue caption;

        /// <summary>
        /// A unit without conversion: its values are already in SI (factor 1, offset 0).
        /// </summary>
        /// <param name="id">Global identifier of the unit.</param>
        /// <param name="caption">Caption text of the unit.</param>
        /// <param name="physicalDimension">The dimension the unit measures.</param>
        /// <param name="isApciDbUnit">Whether the unit belongs to APCIDB, the Tea2 database.</param>
        public Unit(string id, ITextPropertyValue caption, IPhysicalDimension physicalDimension, bool isApciDbUnit)
        {
            Id = id;
            this.caption = caption;
            PhysicalDimension = physicalDimension;
            IsApciDbUnit = isApciDbUnit;
            FactorSIToUnit = 1;
        }

        public bool IsApciDbUnit { get; }

        public string Caption => caption?.ToString(false);

        public IPhysicalDimension PhysicalDimension { get; }

        public double FactorSIToUnit { get; }

        public double OffsetSIToUnit { get; }

        public int DeltaNumberOfDecimals { get; }

        public bool InvertCalculationSIToUnit { get; }

        public string Id { get; }

        /// <summary>
        /// APCIDB is the database of the Tea2 architecture.
        /// </summary>
        public bool IsTea2 => IsApciDbUnit;

        public bool Equals(IUnit other)
        {
            return other != null && other.Id == Id && other.IsApciDbUnit == IsApciDbUnit;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IUnit);
        }

        public override int GetHashCode()
        {
            return (Id ?? string.Empty).GetHashCode() ^ IsApciDbUnit.GetHashCode();
        }

        public override string ToString()
        {
            return Caption;
        }
    }
}
