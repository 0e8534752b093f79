/*
 * Compares dotted version numbers such as "0.39.16.0" part by part.
 */
using System;

namespace Torronix.ApciPlus.Utilities
{
    internal static class VersionChecker
    {
        /// <summary>
        /// True when actualVersion is the same as or later than expectedVersion, for example
        /// "0.40.1.0" against "0.39.16.0". Text that is not a version number throws.
        /// </summary>
        internal static bool VerifyVersionsAtleast(string actualVersion, string expectedVersion)
        {
            return new Version(actualVersion) >= new Version(expectedVersion);
        }
    }
}
