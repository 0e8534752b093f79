/*
 * A plain message with header checks only, so the factory can read a payload type before choosing
 * a typed message.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    internal class GenericMessage : DoipMessageBase
    {
        public GenericMessage(byte[] bytes, uint startIndex, uint length)
            : base(bytes, startIndex, length)
        {
        }
    }
}
