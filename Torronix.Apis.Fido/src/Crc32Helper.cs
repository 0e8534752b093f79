using System.IO;
using System.IO.Hashing;

namespace Torronix.Apis.Fido
{
    /// <summary>
    /// CRC-32 (IEEE 802.3) of a stream's remaining bytes, as the Fido server reports it for a file.
    /// </summary>
    internal static class Crc32Helper
    {
        public static uint ComputeChecksum(Stream stream)
        {
            var crc = new Crc32();
            crc.Append(stream);
            return crc.GetCurrentHashAsUInt32();
        }
    }
}
