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
        SAEJ1939 = 4,

        // Names the adapters and programming states use for the same protocols.
        Tea2Plus = ISO15765,
        Iso15765 = ISO15765,
        Iso = ISO15765,
        Tea2 = SAEJ1587,
        J1587 = SAEJ1587,
        J1939 = SAEJ1939,

        // Names the scheduler's requests pick their builders by: the UDS nodes and the TEA2 nodes.
        DoipJ1708J1587 = ISO15765,
        J1708 = SAEJ1587,
        DoipJ1939 = SAEJ1587,
        ISOCAN = SAEJ1587
    }
}
