/*
 * Holds raw bytes and renders them under a blob key as text; equality compares contents byte by
 * byte rather than array identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.Domain.Parameters.Values
{
  public class BlobValue : IValue
  {
    public Byte[] Value { get; }

    public BlobValue(Byte[] value)
    {
      this.Value = value;
    }

    public JObject ToJsonObject()
    {
      dynamic jObj = new JObject();
      // Bytes are decoded as UTF-8, so invalid sequences become replacement characters, and a null
      // array throws here.
      jObj.blob = Encoding.UTF8.GetString(this.Value, 0, this.Value.Length);
      return jObj;
    }

    public override bool Equals(object obj)
    {
      return obj is BlobValue other
             && (ReferenceEquals(this.Value, other.Value)
                 || (this.Value != null && other.Value != null && this.Value.SequenceEqual(other.Value)));
    }

    public override int GetHashCode()
    {
      return ContentHash.Ordered(-1937169414, Value);
    }
  }
}
