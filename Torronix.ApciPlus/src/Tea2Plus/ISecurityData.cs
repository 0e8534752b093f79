/*
 * Access level and access data record, with a key calculated from a seed.
 */
namespace Torronix.ApciPlus.Tea2Plus
{
    public interface ISecurityData
    {
        byte AccessLevel { get; }
        byte[] AccessDataRecord { get; }
        byte[] CalculateKey(byte[] seed);
    }
}
