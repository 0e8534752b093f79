/*
 * Two-state switch with Off as default value 0 and On as 1.
 */
namespace Torronix.ApciPlus.Rp1210
{
    public enum EchoMode
    {
        Off,
        On
    }
}
