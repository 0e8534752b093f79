/*
 * Reports that no original data-block size is recorded for a given start address, and keeps that
 * address for the caller.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// The exception that is thrown when DataBlockOriginalSize not found
    /// </summary>
    public class DataBlockOriginalSizeNotFoundException : Exception {
        /// <summary>
        /// Gets or sets the missing start address.
        /// </summary>
        /// <value>The missing start address.</value>
        public uint MissingStartAddress {
            get;
            private set;
        }

        internal DataBlockOriginalSizeNotFoundException(uint missingStartAddress)
            : base(CreateMessage(missingStartAddress)) {
            MissingStartAddress = missingStartAddress;
        }

        private static string CreateMessage(uint address) {
            // The address is shown as eight lowercase hex digits, so 0x1A00 appears as
            // "0x00001a00".
            return string.Format("Data block original size with start address 0x{0:x8} not found.", address);
        }
    }
}
