namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// A primitive record whose value is a point in time (PrimitiveValue holding a DateTime).
    /// </summary>
    public interface IDateTimeRecord : IPrimitiveRecord
    {
    }
}
