/*
 * Read-only operations live in IFileRepositoryReader, and IFileRepository extends it with write
 * and delete, so a consumer can be limited to reading.
 */
using System.Collections.Generic;
using System.IO;

namespace Torronix.Apis.Fido
{

    public interface IFileRepository : IFileRepositoryReader
    {
        void DeleteFile(List<string> fileIds);
        void WriteFile(string fileId, Stream file);
    }

    public interface IFileRepositoryReader
    {
        bool ContainsFile(string fileId);
        Stream GetFile(string fileId);
        List<string> ListFiles();
    }
}
