/*
 * Gives the generic DoIP header negative-acknowledge codes their byte values, 0x00 to 0x04.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// DoIP specific NACK error values.
    /// </summary>
    internal enum GenericDoipHeaderNackCode
    {
        IncorrectPatternFormat      = 0x00,
        UnknownPayloadType          = 0x01,
        MessageTooLarge             = 0x02,
        OutOfMemory                 = 0x03,
        InvalidPayloadLength        = 0x04,
    }
}
