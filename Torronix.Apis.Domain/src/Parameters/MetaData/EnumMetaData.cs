/*
 * Describes an enumeration parameter as a map from numeric values to names. Equality sorts both
 * maps by value and compares the pairs, so a different name for the same value makes two instances
 * unequal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public class EnumMetaData : IMetaData
    {
        public IReadOnlyDictionary<long, string> Elements { get; }

        public EnumMetaData(IReadOnlyDictionary<long, string> elements)
        {
            this.Elements = elements;
        }

        public override bool Equals(object obj)
        {
            if (obj is EnumMetaData other)
            {
                return other.Elements.OrderBy(k => k.Key).SequenceEqual(this.Elements.OrderBy(k => k.Key));
            }
            return false;
        }

        public override int GetHashCode()
        {
            return ContentHash.ByKey(1573927372, Elements);
        }
    }
}
