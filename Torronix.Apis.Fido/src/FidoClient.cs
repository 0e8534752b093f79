/*
 * Talks to the file server using SOAP over HTTP, with two operations. One looks up the id, size
 * and CRC32 of several files. The other streams one file as an Rx sequence of byte chunks. Both
 * send through SendRetriableHttpRequest, which builds a new request from a factory on each of up
 * to three attempts. A download opens a response stream and skips the multipart headers up to the
 * binary part. It then reads 64 KiB blocks; a failed read reopens the stream at the offset reached
 * so far. All async results are awaited by blocking on Result.
 */
using Torronix.Apis.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

namespace Torronix.Apis.Fido
{
    public class FidoClient : IFido
    {
        public FidoClient(string fidoServerUrl, ILog log)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.fidoServerUrl = fidoServerUrl ?? throw new ArgumentNullException(nameof(fidoServerUrl));
        }

        /// <summary>
        /// Limits both the attempts for a whole HTTP request and, separately, the attempts for each
        /// block read during a download.
        /// </summary>
        private const int MaxAttempts = 3;

        /// <summary>
        /// Ten seconds in milliseconds. It is used as the download HttpClient timeout and as the
        /// read timeout of response streams that support one; the metadata request keeps
        /// HttpClient's default timeout.
        /// </summary>
        private const int Timeout = 10 * 1000;

        private readonly ILog log;

        private readonly string fidoServerUrl;

        /// <summary>
        /// Builds the metadata POST whose body lists every requested id; the SOAPAction header
        /// selects the operation on the information service.
        /// </summary>
        private HttpRequestMessage GetInformationServiceRequest(List<string> fileIds)
        {
            var request = new HttpRequestMessage(HttpMethod.Post,
                fidoServerUrl + "/TorronixIt.Fido.Server.InformationService.svc");
            request.Content = new StringContent(new InformationServiceRequest(fileIds).ToString());
            request.Content.Headers.Add("SOAPAction",
                "http://fido.example/fido/InformationContract/GetDownloadDetails");
            request.Content.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("text/xml");
            return request;
        }

        private HttpRequestMessage GetDownloadRequest(string fileId, int resumeByte)
        {
            // One instance supplies both the body and the boundary, so the boundary in
            // Content-Type matches the one written into the body.
            var downloadRequest = new DownloadFileRequest(fileId, resumeByte);
            var request = new HttpRequestMessage(HttpMethod.Post, fidoServerUrl + "/TorronixIt.Fido.Server.DownloadService.svc");
            request.Content = new StringContent(downloadRequest.ToString());
            request.Content.Headers.Add("SOAPAction", "http://fido.example/fido/DownloadContract/DownloadFile");
            // StringContent brings its own default Content-Type. Removing it first leaves a single
            // header, and adding the new one without validation sends the multipart value exactly
            // as composed.
            request.Content.Headers.Remove("Content-Type");
            request.Content.Headers.TryAddWithoutValidation("Content-Type", 
                "multipart/related; type=\"application/xop+xml\";" +
                "start=\"<http://tempuri.org/0>\"" +
                $";boundary=\"{downloadRequest.Separator}\"" +
                ";start-info=\"text/xml\"");
            return request;
        }

        /// <summary>
        /// Takes a factory because an HttpRequestMessage cannot be sent twice, so each attempt
        /// builds a new one with a fresh timestamp and authentication key. A non-success status
        /// becomes a FidoClientException carrying the response body, and it counts as a failed
        /// attempt just like a transport error. After the last failed attempt, the last exception
        /// is rethrown.
        /// </summary>
        private HttpResponseMessage SendRetriableHttpRequest(HttpClient httpClient, Func<HttpRequestMessage> request,
            HttpCompletionOption option = HttpCompletionOption.ResponseContentRead)
        {
            Exception exception = null;
            for (var attempt = 0; attempt < MaxAttempts; attempt++)
            {
                try
                {
                    var message = request();
                    log.Trace($"Send HTTP request. Attempt #{attempt + 1}. Request {message}.");
                    // With ResponseHeadersRead the call returns once headers arrive and the body
                    // can be streamed; the default option buffers the whole body first.
                    var httpResponseMessage = httpClient.SendAsync(message, option).Result;

                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        return httpResponseMessage;
                    }

                    var responseContent = httpResponseMessage.Content.ReadAsStringAsync().Result;
                    throw new FidoClientException("ErrorContent", responseContent);
                }
                catch (Exception e)
                {
                    log.Error($"Error occurred when sending HTTP request. {e}");
                    exception = e;
                }
            }

            if (exception != null)
            {
                throw exception;
            }

            throw new FidoClientException("Unable to retrieve HTTP response after several retries.", "No response from server");
        }

        /// <summary>
        /// Uses an HttpClient that is disposed after the reply has been parsed. Any failure,
        /// including a parse error, is logged with the requested ids and rethrown unchanged.
        /// </summary>
        public List<FileInfo> GetFileInformation(List<string> fileIds)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var httpResponseMessage = SendRetriableHttpRequest(httpClient,
                        () => GetInformationServiceRequest(fileIds));

                    return new InformationServiceResponse(httpResponseMessage.Content.ReadAsStringAsync().Result)
                        .Files;
                }
            }
            catch (Exception e)
            {
                log.Error($"Error occured when retrieving file information for files [{string.Join(", ", fileIds)}]. {e}");
                throw;
            }
        }

        public IObservable<byte[]> DownloadFile(string fileId, int fileSize)
        {
            // Nothing is sent until subscription. The whole download then runs on the subscribing
            // thread before Subscribe returns, ending in either OnCompleted or OnError, and the
            // emitted chunks never add up to more than fileSize.
            return Observable.Create<byte[]>(observer =>
            {
                Stream stream = null;
                try
                {
                    var httpClient = new HttpClient {Timeout = TimeSpan.FromMilliseconds(Timeout)};
                    using (httpClient)
                    {
                        // This counter is both the progress so far and the resume offset used
                        // whenever the stream has to be reopened.
                        var downloadedSize = 0;
                        var buffer = new byte[64 * 1024];
                        stream = GetDownloadStream(downloadedSize, fileId, httpClient);
                        do
                        {
                            Exception exception = null;
                            int bytesRead = 0;
                            // Retry 
                            for (int attempt = 0; attempt < MaxAttempts; attempt++)
                            {
                                try
                                {
                                    log.Trace($"{downloadedSize} bytes of {fileSize} downloaded for file {fileId}. Reading next block of bytes from network stream... Attempt {attempt + 1}.");
                                    bytesRead = stream.Read(buffer, 0, buffer.Length);
                                    exception = null;
                                    break;
                                }
                                catch (Exception e)
                                {
                                    log.Error($"Error when reading from download stream. {e}");
                                    exception = e;
                                    // After a failed read, the stream is reopened at the current
                                    // offset and the read is tried again. The failed stream is
                                    // disposed first.
                                    stream?.Dispose();
                                    stream = GetDownloadStream(downloadedSize, fileId, httpClient);
                                    log.Trace($"Download stream resumed from byte {downloadedSize}.");
                                }
                            }

                            // Non-null only when every attempt for this block failed; the outer
                            // catch turns it into OnError.
                            if (exception != null)
                            {
                                throw exception;
                            }

                            downloadedSize += bytesRead;

                            var fileBytes = new byte[bytesRead];
                            // Trims the final block so the total stops at fileSize. For example,
                            // with fileSize 100000 and 65536-byte reads, the second read takes
                            // downloadedSize to 131072, so only 65536 - 31072 = 34464 bytes are
                            // emitted.
                            if (downloadedSize > fileSize)
                            {
                                fileBytes = new byte[bytesRead - (downloadedSize - fileSize)];
                            }

                            // A zero-byte read means the stream ended; the loop stops and the
                            // sequence still completes, even if fewer than fileSize bytes arrived.
                            if (bytesRead == 0)
                            {
                                break;
                            }

                            Array.Copy(buffer, fileBytes, fileBytes.Length);
                            observer.OnNext(fileBytes);

                        } while (downloadedSize < fileSize);
                    }

                    observer.OnCompleted();
                }
                catch (Exception e)
                {
                    log.Error($"Error occured when downloading file {fileId}. {e}");
                    observer.OnError(e);
                }
                finally
                {
                    // Disposes whichever stream is current, including one reopened by the retry
                    // loop.
                    stream?.Dispose();
                }

                // The work has already finished by this point, so the returned disposable has
                // nothing left to cancel.
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Requests the file from resumeByte and returns the response stream positioned at the
        /// first byte of file data; the caller owns that stream. If the marker is never found, both
        /// the stream and the response are disposed before the error is rethrown.
        /// </summary>
        private Stream GetDownloadStream(int resumeByte, string fileId, HttpClient httpClient)
        {
            var httpResponseMessage = SendRetriableHttpRequest(httpClient, 
                () => GetDownloadRequest(fileId, resumeByte), HttpCompletionOption.ResponseHeadersRead);

            var stream = httpResponseMessage.Content.ReadAsStreamAsync().Result;
            if (stream.CanTimeout)
            {
                stream.ReadTimeout = Timeout;
            }

            try
            {
                MoveStreamPositionToBinaryData(stream);
            }
            catch
            {
                stream.Dispose();
                httpResponseMessage.Dispose();
                throw;
            }

            return stream;
        }

        /// <summary>
        /// Reads one byte at a time, keeping every byte, until the kept bytes end with the 42-byte
        /// part header line that introduces the binary payload. This leaves the stream right after
        /// the blank line. If the stream ends first, it throws EndOfStreamException.
        /// </summary>
        private static void MoveStreamPositionToBinaryData(Stream stream)
        {
            var binaryMarker = "Content-Type: application/octet-stream\r\n\r\n".ToCharArray()
                .Select(c => (byte)c).ToList();

            var bytes = new List<byte>();

            while (!EndsWithBinaryMarker(bytes, binaryMarker))
            {
                var nextByte = stream.ReadByte();
                if (nextByte == -1)
                {
                    throw new EndOfStreamException("Binary data marker not found in download stream.");
                }

                bytes.Add((byte)nextByte);
            }
        }

        private static bool EndsWithBinaryMarker(IReadOnlyList<byte> bytes, IReadOnlyList<byte> binaryMarker)
        {
            if (bytes.Count < binaryMarker.Count)
            {
                return false;
            }

            // Compares the last marker.Count bytes with the marker. With 50 bytes and a 42-byte
            // marker, bytes[8..49] are checked against marker[0..41], because ix 8 maps to 8 - 50
            // + 42 = 0.
            for (int ix = bytes.Count - binaryMarker.Count; ix < bytes.Count; ix++)
            {
                if (bytes[ix] != binaryMarker[ix - bytes.Count + binaryMarker.Count])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
