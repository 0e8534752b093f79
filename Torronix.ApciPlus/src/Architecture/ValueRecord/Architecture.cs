/*
 * Bit flags for the two architectures; the value 3 sets both.
 */
using System;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    [Flags]
    internal enum Architecture
    {
        Tea2 = 0x1,
        Tea2Plus = 0x2
    }
}
