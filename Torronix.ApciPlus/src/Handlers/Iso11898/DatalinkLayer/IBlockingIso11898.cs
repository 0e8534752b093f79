/*
 * Declares one call taking an identifier, DLC byte and data, returning a RequestResult.
 */
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;

namespace Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer
{
    interface IBlockingIso11898
    {
        RequestResult BlockingRequestConfirm(Identifier identifier, byte dlc, byte[] data);
    }
}
