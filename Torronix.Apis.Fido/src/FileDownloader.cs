/*
 * Downloads a set of files into a repository and reports overall progress as integer percentages
 * through an Rx sequence. It first asks IFido for each file's size and CRC32. A file whose
 * repository copy already has the right checksum is counted as done. Any other file is downloaded
 * chunk by chunk into a buffer of the declared size, checked against its CRC32 and written to the
 * repository. Progress comes from one running byte total shared across all files, and SubscribeOn
 * moves the work onto the default scheduler.
 */
using Torronix.Apis.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Torronix.Apis.Fido
{

    public class FileDownloader : IFileDownloader
    {
        public FileDownloader(IFileRepository fileRepository, IFido fidoClient, ILog log)
        {
            this.fileRepository = fileRepository ?? throw new ArgumentNullException(nameof(fileRepository));
            this.fidoClient = fidoClient ?? throw new ArgumentNullException(nameof(fidoClient));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        private readonly IFileRepository fileRepository;

        private readonly IFido fidoClient;

        private readonly ILog log;

        /// <summary>
        /// A null list throws at call time rather than through OnError. An empty list completes
        /// without any progress value or server call.
        /// </summary>
        public IObservable<int> DownloadFiles(List<string> fileIds)
        {
            if (fileIds == null)
            {
                throw new ArgumentNullException(nameof(fileIds));
            }

            return Observable.Create<int>(observer =>
            {
                // This is captured per subscription, so each new subscription starts as true.
                bool downloadCompleted = true;
                try
                {
                    if (!fileIds.Any())
                    {
                        observer.OnCompleted();
                        return Disposable.Empty;
                    }

                    var fileInfos = fidoClient.GetFileInformation(fileIds);
                    // If every size is 0, this sum is zero, and progress is reported as 100.
                    var totalDownloadSize = fileInfos.Select(fileInfo => fileInfo.Size).Sum();
                    // A one-element array gives the lambdas and PercentageProgress a single
                    // mutable total to share.
                    var totalBytesDownloaded = new[] {0};
                    // The cast truncates, so 50000 of 200000 bytes gives 25 and 1 of 3 gives 33.
                    int PercentageProgress() => totalDownloadSize == 0 ? 100 : (int) (totalBytesDownloaded[0] / (double) totalDownloadSize * 100);

                    log.Info($"Download started for files [{string.Join(", ", fileIds)}]");
                    foreach (var fileInfo in fileInfos)
                    {
                        var fileId = fileInfo.Id;

                        if (FileAlreadyCached(fileInfo))
                        {
                            // A cached file counts at its full declared size, so progress moves
                            // past it in one step.
                            totalBytesDownloaded[0] += fileInfo.Size;
                            var percentageProgress = PercentageProgress();
                            log.Info(
                                $"Skipped file {fileId} as it is already present in file repository. Total progress so far = {percentageProgress}%");
                            observer.OnNext(percentageProgress);
                        }
                        else
                        {
                            var downloadedFileSize = 0;
                            // Sized from the server's declared size. FidoClient caps its chunks at
                            // that size, so copying at the running offset stays in bounds. If
                            // fewer bytes arrive, the tail stays zero and is still included in the
                            // checksum.
                            var fileBuffer = new byte[fileInfo.Size];

                            log.Info($"Downloading file {fileId}...");
                            // With FidoClient, Subscribe returns only after this file has
                            // finished. Files are therefore handled one at a time, and
                            // downloadCompleted holds its final value when the loop ends.
                            fidoClient.DownloadFile(fileId, fileInfo.Size).Subscribe(
                                fileBytes =>
                                {
                                    fileBytes.CopyTo(fileBuffer, downloadedFileSize);

                                    totalBytesDownloaded[0] += fileBytes.Length;
                                    downloadedFileSize += fileBytes.Length;
                                    var percentageProgress = PercentageProgress();
                                    log.Trace($"File {fileId}: Downloaded {downloadedFileSize} of {fileInfo.Size} bytes. Total progress so far = {percentageProgress}%.");
                                    observer.OnNext(percentageProgress);
                                },
                                ex =>
                                {
                                    log.Error($"Fido client encountered an error when downloading file {fileId}. {ex}");
                                    observer.OnError(ex);
                                    // Marks the run as failed so that the completion after the
                                    // loop is not sent.
                                    downloadCompleted = false;
                                },
                                () =>
                                {
                                    // The checksum covers the whole buffer. On a match, the buffer
                                    // is written under the file id, replacing any stored copy
                                    // whose checksum did not match.
                                    var actualChecksum =
                                        Crc32Helper.ComputeChecksum(new MemoryStream(fileBuffer));
                                    if (actualChecksum != fileInfo.Crc32Checksum)
                                    {
                                        log.Error($"Downloaded file {fileId} was corrupt. CRC32 check failed. Expected = {fileInfo.Crc32Checksum}. Actual = {actualChecksum}");
                                        observer.OnError(new FileDownloadCorruptException(
                                            $"Downloaded file {fileId} was corrupt. CRC32 check failed.",
                                            fileInfo.Crc32Checksum, actualChecksum));
                                        downloadCompleted = false;
                                    }
                                    else
                                    {
                                        fileRepository.WriteFile(fileId, new MemoryStream(fileBuffer));
                                        log.Info($"File {fileId} successfully downloaded and cached. Downloaded file size = {downloadedFileSize}.");
                                    }
                                });
                        }
                    }

                    // Sent only when no file reported an error or a checksum mismatch.
                    if (downloadCompleted)
                    {
                        log.Info($"Download complete for files [{string.Join(", ", fileIds)}].");
                        observer.OnCompleted();
                    }
                }
                catch (Exception e)
                {
                    // Catches failures thrown directly here, such as from GetFileInformation or
                    // repository calls.
                    log.Error($"An error occured while downloading files. {e}");
                    observer.OnError(e);
                }

                return Disposable.Empty;
            }).SubscribeOn(Scheduler.Default);
        }

        /// <summary>
        /// True only when the repository holds the id and the stored bytes have the expected CRC32;
        /// the stream is disposed after the check.
        /// </summary>
        private bool FileAlreadyCached(FileInfo fileInfo)
        {
            if (!fileRepository.ContainsFile(fileInfo.Id))
            {
                return false;
            }

            using (var file = fileRepository.GetFile(fileInfo.Id))
            {
                return Crc32Helper.ComputeChecksum(file) == fileInfo.Crc32Checksum;
            }
        }
    }
}
