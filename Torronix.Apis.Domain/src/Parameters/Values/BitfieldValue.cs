/*
 * Holds named bit segments in a read-only dictionary and renders them as a JSON object with a
 * single bitField array. Equality ignores dictionary enumeration order by sorting both sides by
 * key before comparing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.Domain.Parameters.Values
{
  public class BitfieldValue : IValue
  {
    public IReadOnlyDictionary<string, BitSegment> Value { get; }

    public BitfieldValue(IReadOnlyDictionary<string, BitSegment> value)
    {
      this.Value = value;
    }

    /// <summary>
    /// Each entry becomes {name:{identifier:key}, value:{enumVal:segment number}}, in dictionary
    /// enumeration order; an empty dictionary yields an empty bitField array.
    /// </summary>
    public JObject ToJsonObject()
    {
      dynamic jObj = new JObject();
      JArray bitField = new JArray();
      foreach (var entry in this.Value)
      {
        dynamic obj = new JObject();
        obj.name = new JObject();
        obj.name["identifier"] = entry.Key;
        obj.value = new JObject();
        obj.value["enumVal"] = entry.Value.Value;
        bitField.Add(obj);
      }
      jObj.bitField = bitField;
      return jObj;
    }

    public override bool Equals(object obj)
    {
      if (!(obj is BitfieldValue other)) return false;

      // Sorted pairs must match by key and by BitSegment value equality.
      return other.Value
                  .OrderBy(kv => kv.Key)
                  .SequenceEqual(this.Value
                                     .OrderBy(pair => pair.Key));
    }

    public override int GetHashCode()
    {
      return ContentHash.ByKey(-1937169414, Value);
    }
  }
}
