/*
 * Tests the file downloader against ServedFiles, a fake file service that reports each file's size
 * and CRC from its table and serves the bytes in two chunks. The downloader is expected to check
 * the downloaded bytes against the advertised CRC-32, store them in an in-memory repository and
 * report percent progress. A file already stored is not fetched again and a corrupted one is
 * refused. The same download observable can be subscribed again after a failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using BeldaRen.Tests.Helpers;
using Torronix.Apis.Fido;
using Xunit;
using FileInfo = Torronix.Apis.Fido.FileInfo;

namespace BeldaRen.Tests.Foundation
{
    public class FidoTests
    {
        private class ServedFiles : IFido
        {
            /// <summary>
            /// Each entry holds the CRC to advertise and the bytes to serve; a CRC that does not
            /// fit the bytes simulates a corrupted download.
            /// </summary>
            public readonly Dictionary<string, (uint Crc, byte[] Bytes)> Files = new Dictionary<string, (uint, byte[])>();
            public int Downloads;

            public List<FileInfo> GetFileInformation(List<string> fileIds) =>
                fileIds.Select(id => new FileInfo(id, Files[id].Bytes.Length, Files[id].Crc)).ToList();

            public IObservable<byte[]> DownloadFile(string fileId, int fileSize)
            {
                // Counts calls so a test can tell whether a stored file was fetched again.
                Downloads++;
                var bytes = Files[fileId].Bytes;
                // Two chunks, the first three bytes and the rest, emitted synchronously on the
                // immediate scheduler.
                return new[] { bytes.Take(3).ToArray(), bytes.Skip(3).ToArray() }.ToObservable(ImmediateScheduler.Instance);
            }
        }

        private static uint Crc(string text) => Crc32.HashToUInt32(Encoding.ASCII.GetBytes(text));

        [Fact]
        public void DownloadedFilesAreCheckedStoredAndNotFetchedTwice()
        {
            var fido = new ServedFiles();
            fido.Files["sw-1"] = (Crc("software"), Encoding.ASCII.GetBytes("software"));
            var repository = new InMemoryFileRepository();
            var downloader = new FileDownloader(repository, fido, new TestLog());

            var progress = downloader.DownloadFiles(new List<string> { "sw-1" }).ToList().Wait();
            downloader.DownloadFiles(new List<string> { "sw-1" }).ToList().Wait();

            // The eight bytes arrive as three and then five, so 37 matches 3 of 8 bytes (37.5
            // percent) with the fraction dropped, followed by 100.
            Assert.Equal(new[] { 37, 100 }, progress);
            Assert.Equal("software", new StreamReader(repository.GetFile("sw-1")).ReadToEnd());
            Assert.Equal(1, fido.Downloads);
        }

        [Fact]
        public void ACorruptedDownloadIsRefusedAndNotStored()
        {
            var fido = new ServedFiles();
            // "softwarf" differs from "software" in its last byte, so its CRC-32 does not match
            // the advertised one.
            fido.Files["sw-2"] = (Crc("software"), Encoding.ASCII.GetBytes("softwarf"));
            var repository = new InMemoryFileRepository();

            var error = Assert.Throws<FileDownloadCorruptException>(() =>
                new FileDownloader(repository, fido, new TestLog()).DownloadFiles(new List<string> { "sw-2" }).ToList().Wait());

            Assert.Contains("CRC32", error.Message);
            Assert.False(repository.ContainsFile("sw-2"));
        }

        [Fact]
        public void ADownloadSubscribedAgainAfterAFailureCompletes()
        {
            var fido = new ServedFiles();
            fido.Files["sw-3"] = (Crc("software"), Encoding.ASCII.GetBytes("softwarf"));
            var repository = new InMemoryFileRepository();
            var download = new FileDownloader(repository, fido, new TestLog()).DownloadFiles(new List<string> { "sw-3" });
            Assert.Throws<FileDownloadCorruptException>(() => download.ToList().Wait());

            // The served bytes are put right before subscribing again, so completion shows the
            // second subscription downloads afresh. The timeout keeps a hung subscription from
            // stalling the test.
            fido.Files["sw-3"] = (Crc("software"), Encoding.ASCII.GetBytes("software"));
            var progress = download.ToList().Timeout(TimeSpan.FromSeconds(10)).Wait();

            Assert.Equal(new[] { 37, 100 }, progress);
            Assert.True(repository.ContainsFile("sw-3"));
        }
    }
}
