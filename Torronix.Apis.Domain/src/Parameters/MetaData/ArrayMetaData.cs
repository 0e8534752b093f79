/*
 * Describes a fixed-length array parameter. Its element metadata nests as another IMetaData, so
 * arrays of arrays or of axes form a tree, and an optional axis parameter name may be attached.
 * Equality and hashing both cover length, axis name and element metadata, so instances work by
 * value as dictionary keys.
 */
using System;
using System.Collections.Generic;

namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public class ArrayMetaData : IMetaData
    {
        public int Length { get; }

        public string AxisParameter { get; }

        public IMetaData MetaData { get; }

        /// <summary>
        /// axisParameter defaults to null, meaning no named axis, and two nulls compare equal in
        /// Equals.
        /// </summary>
        public ArrayMetaData(int length, IMetaData metaData, string axisParameter = null)
        {
            this.Length = length;
            this.MetaData = metaData;
            this.AxisParameter = axisParameter;
        }

        public override bool Equals(object obj)
        {
            if (obj is ArrayMetaData other)
            {
                return other.AxisParameter == this.AxisParameter && other.Length == this.Length && other.MetaData.Equals(this.MetaData);
            }
            return false;
        }
        
        public override int GetHashCode()
        {
            var hashCode = 1005094840;
            hashCode = hashCode * -1521134295 + this.Length.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.AxisParameter);
            hashCode = hashCode * -1521134295 + EqualityComparer<IMetaData>.Default.GetHashCode(this.MetaData);
            return hashCode;
        }
    }
}
