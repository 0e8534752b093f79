using System.Runtime.InteropServices;

namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// Test information of a node from the APCI database. bBuffer carries the test passwords in
    /// the coded form that the test handler unpacks from its first 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class TestInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public byte[] bBuffer;
    }
}
