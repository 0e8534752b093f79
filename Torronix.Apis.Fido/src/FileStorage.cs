/*
 * Keeps each file as an ordinary file named by its id in the current user's Documents folder, or
 * in the working directory when no folder path is returned. Every operation resolves paths through
 * GetFilePath. That method builds the full path and rejects any id that would land outside the
 * storage directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torronix.Apis.Fido
{

    public class FileStorage : IFileRepository
    {
        private readonly string storageDirectory;

        public FileStorage()
        {
            storageDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public bool ContainsFile(string fileId)
        {
            return File.Exists(GetFilePath(fileId));
        }

        /// <summary>
        /// The caller owns the returned read-only stream; a missing id throws
        /// FileNotFoundException.
        /// </summary>
        public Stream GetFile(string fileId)
        {
            if (!ContainsFile(fileId))
            {
                throw new FileNotFoundException($"File {fileId} not found in repository.");
            }

            return File.Open(GetFilePath(fileId), FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Returns only the names of files directly in the storage directory.
        /// </summary>
        public List<string> ListFiles()
        {
            return Directory.GetFiles(string.IsNullOrEmpty(storageDirectory) ? "." : storageDirectory)
                .Select(Path.GetFileName).ToList();
        }

        /// <summary>
        /// Ids that have no stored file are skipped.
        /// </summary>
        public void DeleteFile(List<string> fileIds)
        {
            foreach (var fileId in fileIds)
            {
                if (ContainsFile(fileId))
                {
                    File.Delete(GetFilePath(fileId));
                }
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. The source is copied from its current
        /// position in 64 KiB blocks until Read returns 0, and it is not disposed here.
        /// </summary>
        public void WriteFile(string fileId, Stream file)
        {
            using (var destinationStream =
                new BinaryWriter(File.Open(GetFilePath(fileId), FileMode.Create, FileAccess.ReadWrite)))
            {
                var buffer = new byte[64 * 1024];

                do
                {
                    var bytesRead = file.Read(buffer, 0, buffer.Length);

                    if (bytesRead == 0)
                    {
                        break;
                    }

                    var currentBytes = new byte[bytesRead];
                    Array.Copy(buffer, currentBytes, currentBytes.Length);

                    destinationStream.Write(currentBytes);
                } while (true);
            }
        }

        /// <summary>
        /// Resolves the id against the base path and requires the result to start with the base
        /// plus a trailing separator. With base /data/docs, the id ../x resolves to /data/x and is
        /// rejected, and the separator stops /data/docs2/x passing as inside. The comparison is
        /// ordinal, so it is case-sensitive.
        /// </summary>
        private string GetFilePath(string fileId)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(storageDirectory) ? "." : storageDirectory);
            var filePath = Path.GetFullPath(Path.Combine(basePath, fileId));
            var basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;

            if (!filePath.StartsWith(basePrefix, StringComparison.Ordinal))
            {
                throw new ArgumentException($"File {fileId} is outside of the repository directory.", nameof(fileId));
            }

            return filePath;
        }
    }
}
