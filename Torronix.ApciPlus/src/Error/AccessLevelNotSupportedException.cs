/*
 * Reports a security access level that is not one of the defined SecurityAccessLevel values.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// Exception thrown when a requested security access level is not supported
    /// </summary>
    internal class AccessLevelNotSupportedException : Exception {
        internal AccessLevelNotSupportedException(byte securityLevel)
            : base(CreateMessage(securityLevel)) {
        }

        private static string CreateMessage(byte securityLevel) {
            return string.Format("Security access level {0} is not supported.", securityLevel);
        }
    }
}
