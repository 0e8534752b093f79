/*
 * Filters CAN identifiers by mask and pattern. An identifier passes when it has the same format
 * (11 or 29 bits) as the pattern and its bits selected by the mask equal the pattern's bits.
 */
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// CAN identifier filter made of a mask and a pattern.
    /// </summary>
    public class Iso11898CanIdentifierFilter : IIso11898CanIdentifierFilter
    {
        public Iso11898CanIdentifierFilter(Identifier mask, Identifier pattern)
        {
            this.Mask = mask;
            this.Pattern = pattern;
        }

        public Identifier Mask { get; set; }

        public Identifier Pattern { get; set; }

        public bool Pass(Identifier identifier)
        {
            if (identifier.ExtensionFlag != this.Pattern.ExtensionFlag)
            {
                return false;
            }

            return (identifier.Value & this.Mask.Value) == (this.Pattern.Value & this.Mask.Value);
        }

        public void Apply(IMessageFilterApplicator applicator)
        {
            applicator.ApplyFilter(this);
        }

        public override string ToString()
        {
            return string.Format("Mask={0} Pattern={1}", this.Mask, this.Pattern);
        }
    }
}
