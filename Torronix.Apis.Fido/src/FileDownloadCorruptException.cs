/*
 * Signals a CRC32 mismatch after a download; both checksums appear only in the message text.
 */
using System;

namespace Torronix.Apis.Fido
{

    public class FileDownloadCorruptException : Exception
    {
        public FileDownloadCorruptException(string message, uint expectedChecksum, uint actualChecksum) : base(
            $"{message} Expected checksum = {expectedChecksum}. Actual checksum = {actualChecksum}.")
        {
        }
    }
}
