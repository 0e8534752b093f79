/*
 * CAN identifier filter that holds a mask and a pattern, and tests one identifier with Pass.
 */
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;

namespace Torronix.ApciPlus.Communication
{
    public interface IIso11898CanIdentifierFilter : IMessageFilter
    {
        Identifier Mask { get; set; }
        Identifier Pattern { get; set; }

        bool Pass(Identifier identifier);
    }
}
