namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// A primitive value record holding a boolean value.
    /// </summary>
    public interface IBoolRecord : IPrimitiveRecord
    {
    }
}
