/*
 * Holds an ordered list of nested values and renders each through its own ToJsonObject into a
 * matrix array, so matrices can nest. Equality requires the same elements in the same order, each
 * compared by its own Equals.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.Domain.Parameters.Values
{
  public class MatrixValue : IValue
  {
    public IReadOnlyList<IValue> Value { get; }

    public MatrixValue(IReadOnlyList<IValue> value)
    {
      this.Value = value;
    }

    public JObject ToJsonObject()
    {
      dynamic jObj = new JObject();
      JArray matrix = new JArray();
      foreach (var entry in this.Value)
      {
        matrix.Add(entry.ToJsonObject());
      }
      jObj.matrix = matrix;
      return jObj;
    }

    public override bool Equals(object obj)
    {
      return obj is MatrixValue other
             && other.Value.SequenceEqual(this.Value);
    }

    public override int GetHashCode()
    {
      return ContentHash.Ordered(-1937169414, this.Value);
    }
  }
}
