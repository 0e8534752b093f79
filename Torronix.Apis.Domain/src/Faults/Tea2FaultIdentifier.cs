/*
 * Identifies a TEA2 fault by type, identifier and FMI byte, with value equality over all three so
 * instances work as dictionary or set keys. Several Tea2FaultType names share a value, so the name
 * ToString prints for Type may be any of them.
 */
namespace Torronix.Apis.Domain.Faults
{
    public class Tea2FaultIdentifier : IFaultIdentifier
    {
        public Tea2FaultType Type { get; }
        public ushort Identifier { get; }
        public byte Fmi { get; }

        public Tea2FaultIdentifier(Tea2FaultType type, ushort identifier, byte fmi)
        {
            Type = type;
            Identifier = identifier;
            Fmi = fmi;
        }

        public override bool Equals(object obj)
        {
            if (obj is Tea2FaultIdentifier other)
            {
                return Type.Equals(other.Type) && Identifier.Equals(other.Identifier) && Fmi.Equals(other.Fmi);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // XOR of the three hashes keeps equal identifiers hashing equally, but values can
            // cancel out: type 0, identifier 1, FMI 0 and type 0, identifier 0, FMI 1 both hash to
            // 1.
            return Type.GetHashCode() ^ Identifier.GetHashCode() ^ Fmi.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Type} {Identifier}, FMI {Fmi}";
        }
    }
}
