/*
 * Wraps a Boolean and renders it as a JSON object with a single bool property; equality and hash
 * follow the wrapped flag.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.Domain.Parameters.Values
{
  public class BoolValue : IValue
  {
    public Boolean Value { get; }

    public BoolValue(Boolean value)
    {
      this.Value = value;
    }

    public JObject ToJsonObject()
    {
      dynamic jObj = new JObject();
      // The indexer sets the property name bool directly.
      jObj["bool"] = this.Value;
      return jObj;
    }

    public override bool Equals(object obj)
    {
      return obj is BoolValue other
             && this.Value == other.Value;
    }

    public override int GetHashCode()
    {
      return -1937169414 + this.Value.GetHashCode();
    }
  }
}
