/*
 * Reports a data record that does not fit the data identifier it was requested for. The message
 * ends with the requested identifier.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// Exception thrown when the data of a data identifier is invalid
    /// </summary>
    public class DidDataException : Exception {
        internal DidDataException(ushort dataIdentifier, byte[] data, int offset, string message)
            : base(string.Format("{0} DID 0x{1:X4}", message, dataIdentifier)) {
        }
    }
}
