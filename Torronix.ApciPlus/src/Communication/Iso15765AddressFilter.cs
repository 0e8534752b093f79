/*
 * ISO 15765 address filter: a CAN identifier filter for the addressing scheme, and for schemes
 * that carry an address extension byte, a filter on that byte. Without an extension filter the
 * extension byte is not looked at.
 */
using System;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Filter on the CAN identifier and the address extension of ISO 15765 messages.
    /// </summary>
    public class Iso15765AddressFilter : IIso15765AddressFilter
    {
        public Iso15765AddressFilter(Iso15765Addressing addressing, IIso11898CanIdentifierFilter canFilter)
            : this(addressing, canFilter, null)
        {
        }

        public Iso15765AddressFilter(Iso15765Addressing addressing, IIso11898CanIdentifierFilter canFilter, ByteFilter extensionFilter)
        {
            this.Addressing = addressing;
            this.CanFilter = canFilter;
            this.ExtensionFilter = extensionFilter;
        }

        public Iso15765Addressing Addressing { get; set; }

        public IIso11898CanIdentifierFilter CanFilter { get; set; }

        public ByteFilter ExtensionFilter { get; set; }

        public bool Pass(Identifier canId, Byte? extension)
        {
            if (!this.CanFilter.Pass(canId))
            {
                return false;
            }

            if (this.ExtensionFilter == null)
            {
                return true;
            }

            // A scheme with an extension filter needs the extension byte.
            return extension.HasValue && this.ExtensionFilter.Pass(extension.Value);
        }

        public void Apply(IMessageFilterApplicator applicator)
        {
            applicator.ApplyFilter(this);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} {2}", this.Addressing, this.CanFilter, this.ExtensionFilter);
        }
    }
}
