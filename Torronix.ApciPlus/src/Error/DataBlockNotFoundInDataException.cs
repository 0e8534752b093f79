/*
 * Reports that a data block, identified by its start address and its original size, was not found
 * in the data. The address is kept in RedundantStartAddress and the size in OriginalSize.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// The exception that is thrown when DataBlockOriginalSize not found
    /// </summary>
    public class DataBlockNotFoundInDataException : Exception {
        /// <summary>
        /// Gets or sets the missing start address.
        /// </summary>
        /// <value>The missing start address.</value>
        public uint RedundantStartAddress {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the original size.
        /// </summary>
        /// <value>The original size.</value>
        public long OriginalSize {
            get;
            private set;
        }

        internal DataBlockNotFoundInDataException(uint missingStartAddress, long originalSize)
            : base(CreateMessage(missingStartAddress, originalSize)) {
            RedundantStartAddress = missingStartAddress;
            OriginalSize = originalSize;
        }

        private static string CreateMessage(uint address, long originalSize) {
            // Both values print as eight lowercase hex digits, and only the address gets a 0x
            // prefix: address 0x1000 with size 512 reads "0x00001000 and original size 00000200".
            return string.Format("Data block original size with start address 0x{0:x8} and original size {1:x8} not found in data.", address, originalSize);
        }
    }
}
