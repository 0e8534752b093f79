/*
 * Wraps a J1939FaultProperties flag value and answers bit queries on it: how many bits are set,
 * whether all bits of a mask are set, and whether any overlap.
 */
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939FaultRequestProperties : IFaultProperties
    {
        public J1939FaultRequestProperties(J1939FaultProperties flags)
        {
            Flags = flags;
        }

        public int Count
        {
            get
            {
                var result = 0;

                var j1939FaultPropertyValue = 0x01;

                // Tests each of the 32 bit positions in turn with a shifting one-bit mask; for
                // example, Flags 0b1011 gives a count of 3.
                for (var i = 0; i < 32; i++)
                {
                    if (((int)Flags & j1939FaultPropertyValue) != 0) result++;
                    j1939FaultPropertyValue <<= 1;
                }

                return result;
            }
        }

        public J1939FaultProperties Flags { get; }

        public bool HasAllFlags(J1939FaultProperties propertyMask)
        {
            return (Flags & propertyMask) == propertyMask;
        }

        /// <summary>
        /// Unlike HasAllFlags, this is true on any overlap with a positive result. For example,
        /// Flags 0b0010 with mask 0b0110 gives true here but false from HasAllFlags.
        /// </summary>
        public bool HasFlag(J1939FaultProperties propertyMask)
        {
            return ((int)Flags & (int)propertyMask) > 0;
        }
    }
}
