/*
 * Wraps a 64-bit enumeration number and renders it as {enumVal: number}, the same key
 * BitfieldValue uses for each segment; equality and hash follow that number.
 */
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.Domain.Parameters.Values
{
  public class EnumValue : IValue
  {
    public long Value { get; }

    public EnumValue(long value)
    {
      this.Value = value;
    }

    public JObject ToJsonObject()
    {
      dynamic jObj = new JObject();
      jObj.enumVal = this.Value;
      return jObj;
    }

    public override bool Equals(object obj)
    {
      return obj is EnumValue other
             && this.Value == other.Value;
    }

    public override int GetHashCode()
    {
      return -1937169414 + this.Value.GetHashCode();
    }
  }
}
