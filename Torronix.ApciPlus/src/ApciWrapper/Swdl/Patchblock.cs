/*
 * Holds an Eeprom together with a byte block and its length.
 */
namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class Patchblock
    {
        public Eeprom m_EEPROM;
        public byte[] puchBlock;
        public int lBlockLength;
    }
}
