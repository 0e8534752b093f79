/*
 * A value type for J1939 faults that compares and hashes by SPN and FMI together.
 */
namespace Torronix.Apis.Domain.Faults
{
    /// <summary>
    /// A J1939 diagnostic trouble code: suspect parameter number and failure mode identifier.
    /// </summary>
    public class J1939FaultIdentifier : IFaultIdentifier
    {
        public byte Fmi { get; }
        public int Spn { get; }

        public J1939FaultIdentifier(byte fmi, int spn)
        {
            Fmi = fmi;
            Spn = spn;
        }

        public override bool Equals(object obj)
        {
            return obj is J1939FaultIdentifier other && Spn == other.Spn && Fmi == other.Fmi;
        }

        public override int GetHashCode()
        {
            // Uses the same two fields that Equals compares, so equal identifiers hash alike; SPN
            // 100 and FMI 3 give 3200 ^ 3 = 3203.
            return (Spn << 5) ^ Fmi;
        }

        public override string ToString()
        {
            return $"SPN {Spn}, FMI {Fmi}";
        }
    }
}
