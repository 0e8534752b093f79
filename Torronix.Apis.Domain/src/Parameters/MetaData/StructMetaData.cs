/*
 * Describes a structured parameter as member names mapped to their metadata. Equality sorts both
 * dictionaries by key and compares the pairs in order, so insertion order doesn't matter and each
 * member compares through its own Equals.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public class StructMetaData : IMetaData
    {
        public IReadOnlyDictionary<string, IMetaData> MetaData { get; }

        public StructMetaData(IReadOnlyDictionary<string, IMetaData> metaData)
        {
            MetaData = metaData;
        }

        public override bool Equals(object obj)
        {
            return obj is StructMetaData other &&
                other.MetaData.OrderBy(kv => kv.Key).SequenceEqual(MetaData.OrderBy(pair => pair.Key));
        }

        public override int GetHashCode()
        {
            return ContentHash.ByKey(-871779264, MetaData);
        }
    }
}
