namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// Functions of the APCI database that an ApcidbException names. Stored as an Int16 when the
    /// exception is serialized.
    /// </summary>
    public enum ApciDbFunctions : short
    {
    }
}
