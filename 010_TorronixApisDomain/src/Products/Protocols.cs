namespace Torronix.Apis.Domain.Products
{
    /// <summary>
    /// Values are powers of two, 1, 2 and 4, though the enum is not marked as flags.
    /// </summary>
    public enum Protocols
    {
        NotDefined = 0,
        ISO15765 = 1,
        SAEJ1587 = 2,
        SAEJ1939 = 4
    }
}
