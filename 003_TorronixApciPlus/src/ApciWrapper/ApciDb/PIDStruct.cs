using System.Runtime.InteropServices;

namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// A J1587 PID as the APCI database describes it: its number and its format (0 and 2
    /// numeric, 1 text).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class PIDStruct
    {
        public short sPIDNumber;
        public byte bFormat;
    }
}
