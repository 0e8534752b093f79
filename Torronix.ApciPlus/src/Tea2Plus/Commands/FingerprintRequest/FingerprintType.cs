/*
 * Names three fingerprint kinds; ApplicationSoftware is the zero value and so the default.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands.FingerprintRequest
{
    using System;

    [Flags]
    public enum FingerprintType
    {
        ApplicationSoftware = 0,
        ApplicationData = 1,
        BootSoftware = 2
    }
}
