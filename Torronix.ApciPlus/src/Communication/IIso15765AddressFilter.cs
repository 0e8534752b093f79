/*
 * ISO 15765 address filter that combines an addressing mode, a CAN identifier filter and a filter
 * on the extension byte.
 */
using System;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;

namespace Torronix.ApciPlus.Communication
{
    public interface IIso15765AddressFilter : IMessageFilter
    {        
        // CAN Identifier related filter settings
        Iso15765Addressing Addressing { get; set; }
        IIso11898CanIdentifierFilter CanFilter { get; set; }
        ByteFilter ExtensionFilter { get; set; }
        
        /// <summary>
        /// The extension argument is nullable, so an identifier can be tested without an extension
        /// byte.
        /// </summary>
        bool Pass(Identifier canId, Byte? extension);
    }
}
