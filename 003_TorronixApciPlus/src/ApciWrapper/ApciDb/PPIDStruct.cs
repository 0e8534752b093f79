using System.Runtime.InteropServices;

namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// A proprietary PID as the APCI database describes it: its number (page and number within
    /// the page) and its format (0 and 2 numeric, 1 text).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class PPIDStruct
    {
        public short sPPIDNumber;
        public byte bFormat;
    }
}
