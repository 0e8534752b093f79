/*
 * Links a test code to its Msw, Rid, byte order, access level and estimated time.
 */
namespace Torronix.ApciPlus.Architecture
{
    public interface ITestBinding
    {
        string Msw { get; }
        string TestCode { get; }
        ushort Rid { get; }
        bool IsBigEndian { get; }
        byte AccessLevel { get; }
        ulong EstimatedTime { get; }
    }
}
