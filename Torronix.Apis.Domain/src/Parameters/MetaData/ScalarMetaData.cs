/*
 * Describes a numeric parameter: a data type name, decimal count, minimum and maximum, unit, and
 * two conversion strings between internal and physical form, all stored as given. Equals and
 * GetHashCode cover the same seven fields, so instances built from the same arguments are
 * interchangeable as keys.
 */
using System;
using System.Collections.Generic;

namespace Torronix.Apis.Domain.Parameters.MetaData
{
    /// <summary>
    /// T is limited to value types that compare, equate and format, such as int or double.
    /// </summary>
    public class ScalarMetaData<T> : IMetaData
        where T : struct, IComparable, IComparable<T>, IEquatable<T>, IFormattable
    {
        public string DataType { get; }
        public int NumberOfDecimals { get; }

        public T MinValue { get; }
        public T MaxValue { get; }

        public string Unit { get; }

        public string InternalToPhys { get; }
        public string PhysToInternal { get; }

        public ScalarMetaData(
            string dataType,
            int numberOfDecimals,
            T minValue,
            T maxValue,
            string unit,
            string internalToPhys,
            string physToInternal
            )
        {
            DataType = dataType;
            NumberOfDecimals = numberOfDecimals;
            MinValue = minValue;
            MaxValue = maxValue;
            Unit = unit;
            InternalToPhys = internalToPhys;
            PhysToInternal = physToInternal;
        }

        /// <summary>
        /// The type pattern needs the same T, so a ScalarMetaData&lt;int&gt; never equals a
        /// ScalarMetaData&lt;double&gt; even when the numbers match. Strings compare ordinally and
        /// are case sensitive, and null equals null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ScalarMetaData<T> otherMetaData)
            {
                return
                    DataType == otherMetaData.DataType &&
                    NumberOfDecimals == otherMetaData.NumberOfDecimals &&
                    EqualityComparer<T>.Default.Equals(MinValue, otherMetaData.MinValue) &&
                    EqualityComparer<T>.Default.Equals(MaxValue, otherMetaData.MaxValue) &&
                    Unit == otherMetaData.Unit &&
                    InternalToPhys == otherMetaData.InternalToPhys &&
                    PhysToInternal == otherMetaData.PhysToInternal;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running hash by a constant and adds the next field's hash,
            // letting overflow wrap. Null strings hash as 0 through EqualityComparer, so null
            // units don't throw.
            var hashCode = -904149691;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DataType);
            hashCode = hashCode * -1521134295 + NumberOfDecimals.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(MinValue);
            hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(MaxValue);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Unit);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(InternalToPhys);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PhysToInternal);
            return hashCode;
        }
    }
}
