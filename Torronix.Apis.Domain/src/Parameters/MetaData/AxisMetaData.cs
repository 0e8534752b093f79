/*
 * Describes an axis of a given length, tagged with an AxisType, whose elements follow nested
 * metadata. Equality and hashing both use length, axis type and element metadata, so equal
 * instances always produce the same hash.
 */
using System;
using System.Collections.Generic;

namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public class AxisMetaData : IMetaData
    {
        public int Length { get; }

        public AxisType Axis { get; }

        public IMetaData MetaData { get; }

        public AxisMetaData(int length, IMetaData metaData, AxisType axis)
        {
            this.Length = length;
            this.MetaData = metaData;
            this.Axis = axis;
        }

        public override bool Equals(object obj)
        {
            if (obj is AxisMetaData other)
            {
                // Element metadata is compared through its own Equals, so two axes match only if
                // their whole nested metadata trees match.
                return other.Axis == this.Axis && other.Length == this.Length && other.MetaData.Equals(this.MetaData);
            }
            return false;
        }
        
        public override int GetHashCode()
        {
            var hashCode = 1005094840;
            hashCode = hashCode * -1521134295 + this.Length.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<AxisType>.Default.GetHashCode(this.Axis);
            hashCode = hashCode * -1521134295 + EqualityComparer<IMetaData>.Default.GetHashCode(this.MetaData);
            return hashCode;
        }
    }
}
