/*
 * Describes a matrix parameter by its element metadata and an optional axis parameter name, with
 * no length of its own. Equality and the hash use just those two fields.
 */
using System;
using System.Collections.Generic;

namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public class MatrixMetaData : IMetaData
    {
        public string AxisParameter { get; }
        public IMetaData MetaData { get; }

        /// <summary>
        /// axisParameter defaults to null; a matrix with a named axis never equals one without,
        /// since the names are compared with string equality.
        /// </summary>
        public MatrixMetaData(IMetaData metaData, string axisParameter = null)
        {
            this.MetaData = metaData;
            this.AxisParameter = axisParameter;
        }

        public override bool Equals(object obj)
        {
            if (obj is MatrixMetaData other )
            {
                return other.AxisParameter == this.AxisParameter && other.MetaData.Equals(this.MetaData);
            }
            return false;
        }
        
        public override int GetHashCode()
        {
            var hashCode = -639041357;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.AxisParameter);
            hashCode = hashCode * -1521134295 + EqualityComparer<IMetaData>.Default.GetHashCode(this.MetaData);
            return hashCode;
        }
    }
}
