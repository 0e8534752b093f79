/*
 * Results of a file transfer: one entry per file of the specification, carrying the error when
 * that file's transfer failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands.FileTransfer;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    /// <summary>
    /// Pairs one file of the transfer with its outcome; Error stays null when that file went
    /// through.
    /// </summary>
    public class FileTransferEntityResult : IFileTransferEntityResult
    {
        public FileTransferEntityResult(IFileTransferEntity fileTransferEntity, Exception error)
        {
            FileTransferEntity = fileTransferEntity;
            Error = error;
        }

        public IFileTransferEntity FileTransferEntity { get; }

        public Exception Error { get; }

        public override string ToString()
        {
            // Shows the entity's text followed by ": OK" for a file without error, else by the
            // error's message.
            return string.Format("{0}: {1}", FileTransferEntity, Error == null ? "OK" : Error.Message);
        }
    }

    public class FileTransferResults : IFileTransferResults, IEnumerable<IFileTransferEntityResult>
    {
        private readonly List<IFileTransferEntityResult> results;

        public FileTransferResults(IEnumerable<IFileTransferEntityResult> results)
        {
            // A null sequence gives an empty result instead of an exception, so Count is then 0
            // and HasErrors is false.
            this.results = new List<IFileTransferEntityResult>(results ?? Enumerable.Empty<IFileTransferEntityResult>());
        }

        public int Count => results.Count;

        public IFileTransferEntityResult this[int index] => results[index];

        /// <summary>
        /// True as soon as any one file failed; false for an empty result.
        /// </summary>
        public bool HasErrors => results.Any(r => r.Error != null);

        public IEnumerator<IFileTransferEntityResult> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
