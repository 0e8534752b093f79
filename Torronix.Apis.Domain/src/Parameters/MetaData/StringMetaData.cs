/*
 * Describes a string parameter by encoding name and data size, with value equality over both.
 * Encoding is compared ordinally, so "UTF-8" and "utf-8" differ.
 */
using System;
using System.Collections.Generic;

namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public class StringMetaData : IMetaData
    {
        public String Encoding { get; }
        public int DataSize { get; }

        public StringMetaData(int dataSize, String encoding)
        {
            DataSize = dataSize;
            Encoding = encoding;
        }

        public override bool Equals(object obj)
        {
            return obj is StringMetaData other && Encoding == other.Encoding && DataSize == other.DataSize;
        }

        public override int GetHashCode()
        {
            // Same multiply-and-add scheme as the scalar metadata; a null Encoding contributes 0.
            var hashCode = 979200524;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Encoding);
            hashCode = hashCode * -1521134295 + DataSize.GetHashCode();
            return hashCode;
        }
    }
}
