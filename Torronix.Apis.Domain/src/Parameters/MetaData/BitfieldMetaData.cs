/*
 * Describes a bitfield parameter as named segments, each a BitSegmentMetaData. Equality sorts by
 * name and compares each name with its segment, which in turn compares its own variations, start
 * bit and length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public class BitfieldMetaData : IMetaData
    {
        public IReadOnlyDictionary<string, BitSegmentMetaData> Elements { get; }

        public BitfieldMetaData(IReadOnlyDictionary<string, BitSegmentMetaData> elements)
        {
            Elements = elements;
        }

        public override bool Equals(object obj)
        {
            if (obj is BitfieldMetaData other)
            {
                return other.Elements.OrderBy(x => x.Key).SequenceEqual(this.Elements.OrderBy(x => x.Key));
            }
            return false;
        }

        public override int GetHashCode()
        {
            return ContentHash.ByKey(1573927372, Elements);
        }
    }
}
