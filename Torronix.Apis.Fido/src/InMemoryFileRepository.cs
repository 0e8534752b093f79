/*
 * Keeps files as byte arrays in a dictionary keyed by id. It counts calls to every operation
 * except ListFiles, so a caller can check how the repository was used. WriteFile copies the whole
 * source stream and replaces any earlier entry. GetFile wraps the stored bytes in a new stream and
 * throws KeyNotFoundException for an unknown id. ListFiles always returns an empty list.
 */
using System.Collections.Generic;
using System.IO;

namespace Torronix.Apis.Fido
{

    public class InMemoryFileRepository : IFileRepository
    {
        public int ContainsFileCount { get; set; }
        public int GetFileCount { get; set; }
        public int DeleteFileCount { get; set; }
        public int WriteFileCount { get; set; }

        public bool ContainsFile(string fileId)
        {
            ContainsFileCount++;
            return cache.ContainsKey(fileId);
        }

        public Stream GetFile(string fileId)
        {
            GetFileCount++;
            return new MemoryStream(cache[fileId]);
        }

        public List<string> ListFiles()
        {
            return new List<string>();
        }

        public void DeleteFile(List<string> fileIds)
        {
            // Counts calls, not removed ids; unknown ids are ignored by Remove.
            DeleteFileCount++;
            foreach (var fileId in fileIds)
            {
                cache.Remove(fileId);
            }
        }

        public void WriteFile(string fileId, Stream file)
        {
            WriteFileCount++;
            using (var memoryStream = new MemoryStream())
            {
                file.CopyTo(memoryStream);
                cache[fileId] = memoryStream.ToArray();
            }
        }

        private readonly Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();
    }
}
