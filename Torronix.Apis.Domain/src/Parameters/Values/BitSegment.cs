/*
 * Immutable wrapper for one integer whose equality and hash depend only on that integer, so
 * segments with the same number match.
 */
namespace Torronix.Apis.Domain.Parameters.Values
{
  public class BitSegment
  {
    public int Value { get; }

    public BitSegment(int value)
    {
      this.Value = value;
    }

    public override bool Equals(object obj)
    {
      return obj is BitSegment other
             && this.Value == other.Value;
    }

    public override int GetHashCode()
    {
      return -1937169414 + this.Value.GetHashCode();
    }
  }
}
