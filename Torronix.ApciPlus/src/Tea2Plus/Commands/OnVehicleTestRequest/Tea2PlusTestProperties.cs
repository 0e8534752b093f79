/*
 * Wraps a TestProperty flag set for an on-vehicle test request. HasFlag is true when any bit of
 * the mask is set, and HasAllFlags only when every bit is. An empty mask gives false and true
 * respectively.
 */
using System;
using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest;

namespace Torronix.ApciPlus.Tea2Plus.Commands.OnVehicleTestRequest
{
    public class Tea2PlusTestProperties : ITestProperties
    {
        public Tea2PlusTestProperties()
        {
        }

        public Tea2PlusTestProperties(TestProperty flags)
        {
            Flags = flags;
        }

        public TestProperty Flags { get; set; }

        public bool HasFlag(TestProperty propertyMask)
        {
            return (Flags & propertyMask) > 0;
        }

        public bool HasAllFlags(TestProperty propertyMask)
        {
            return (Flags & propertyMask) == propertyMask;
        }
    }
}
