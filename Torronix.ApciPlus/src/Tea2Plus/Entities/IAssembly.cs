/*
 * An assembly part number with the hardware part numbers associated with it.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IAssembly
    {
        String Partnumber { get; }
        IEnumerable<String> HardwarePartnumbers { get; }
    }
}
