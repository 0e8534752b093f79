namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// One diagnostic trouble code as SAE J1939-73 packs it in four bytes: a 19-bit SPN, a 5-bit
    /// FMI and a 7-bit occurrence count.
    /// </summary>
    public interface IJ1939Dtc
    {
        int Spn { get; }

        byte Fmi { get; }

        byte Counter { get; }
    }
}
