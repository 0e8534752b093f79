/*
 * Immutable metadata for one server file, built from the information service reply and used for
 * sizing and CRC32 checks.
 */
namespace Torronix.Apis.Fido
{

    public sealed class FileInfo
    {
        public FileInfo(string id, int size, uint crc32Checksum)
        {
            Id = id;
            Size = size;
            Crc32Checksum = crc32Checksum;
        }

        public string Id { get; }

        public int Size { get; }

        public uint Crc32Checksum { get; }

    }
}
