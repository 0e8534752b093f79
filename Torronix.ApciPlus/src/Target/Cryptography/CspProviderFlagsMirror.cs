using System;

namespace Torronix.ApciPlus.Target.Cryptography
{
    /// <summary>
    /// Mirrors System.Security.Cryptography.CspProviderFlags value for value, so the two can be
    /// cast into each other.
    /// </summary>
    [Flags]
    public enum CspProviderFlagsMirror
    {
        NoFlags = 0,
        UseMachineKeyStore = 1,
        UseDefaultKeyContainer = 2,
        UseNonExportableKey = 4,
        UseExistingKey = 8,
        UseArchivableKey = 16,
        UseUserProtectedKey = 32,
        NoPrompt = 64,
        CreateEphemeralKey = 128
    }
}
