/*
 * Test request options held as a flags value, with single-flag and all-flags checks against a
 * mask.
 */
using System;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest
{
    public interface ITestProperties : IProperties
    {
        TestProperty Flags { get; set; }

        bool HasFlag(TestProperty propertyMask);

        bool HasAllFlags(TestProperty propertyMask);
    }

    [FlagsAttribute]
    public enum TestProperty
    {
        TranslatedTexts = 1,
        Definition = 4,
        Binding = 8,
        /// <summary>
        /// All is 1 | 4 | 8 = 13; bit value 2 has no member.
        /// </summary>
        All = (TranslatedTexts | Definition | Binding)
    }
}
