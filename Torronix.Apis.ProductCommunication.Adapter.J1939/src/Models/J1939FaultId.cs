namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Fault identity made of FMI and SPN. Two ids are equal when both values match, so the same
    /// code read twice counts as one fault.
    /// </summary>
    internal class J1939FaultId : IJ1939FaultId
    {
        public J1939FaultId(byte fmi, int spn)
        {
            Fmi = fmi;
            Identifier = spn;
        }

        public byte Fmi { get; }

        public int Identifier { get; }

        public override bool Equals(object obj)
        {
            return obj is J1939FaultId other && Fmi == other.Fmi && Identifier == other.Identifier;
        }

        public override int GetHashCode()
        {
            // The SPN takes at most 19 bits, so shifting it past the 5 FMI bits keeps every pair
            // distinct.
            return (Identifier << 5) | Fmi;
        }

        public override string ToString()
        {
            return $"SPN {Identifier}, FMI {Fmi}";
        }
    }
}
