/*
 * Talks to a remote update service and to a device to fetch and install firmware packages.
 * GetUpdateInfo and DownloadPackage POST JSON to two endpoints built from one base URL.
 * DownloadPackage streams the package into a fixed file in the user's Documents folder and reports
 * percent progress. InstallPackage and its Task-based twin upload that same file to a device over
 * HTTP, tell the device to run the update and then reboot it, and delete the file once all of that
 * succeeds. Because of this, a download has to finish before either install method can find the
 * file. Failures surface as VciUpdateException, except that an Unauthorized reply from the service
 * becomes a SecurityException in the query and download paths.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torronix.Apis.Logging;
using Torronix.Apis.VciService.Exceptions;
using Torronix.Apis.VciService.Interfaces;
using Torronix.Apis.VciService.Model;

namespace Torronix.Apis.VciService
{
    /// <inheritdoc />
    public class VciUpdateService : IVciUpdateService
    {
        private const string ProtocolHttp = "http://";
        private const string LocalPackageFilename = "vci-package.zip";
        private const string HeaderPackageSize = "package-size";
        /// <summary>
        /// Applies only to service calls made through RequestResponse. Device calls go through the
        /// injected client and its own settings.
        /// </summary>
        private const int VciServiceTimeoutMs = 10000; // ms

        private readonly ILog log;
        private readonly string documentsFolder;
        private readonly string getUpdateInfoUrl;
        private readonly string downloadPackageUrl;
        /// <summary>
        /// Used only for device transfers. Service requests create their own HttpClient in
        /// RequestResponse.
        /// </summary>
        private readonly IHttpClient httpClient;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="secureUrlMap">The map secure URL.</param>
        /// <param name="log">Logger implementation.</param>
        /// <param name="httpClient">Http client implementation.</param>
        public VciUpdateService(string secureUrlMap, ILog log, IHttpClient httpClient)
        {
            // Cleanup traling slash first, if there is one
            secureUrlMap = (secureUrlMap ?? string.Empty).TrimEnd('/');
            // A null or all-slash argument has already become empty at this point, so it throws
            // here just like a blank one.
            if (string.IsNullOrWhiteSpace(secureUrlMap))
            {
                throw new ArgumentNullException(nameof(secureUrlMap));
            }

            // Check if the mapping is included in the url
            if (!secureUrlMap.EndsWith("/map", StringComparison.OrdinalIgnoreCase))
            {
                // A base ending in "/api/" first loses the slash and then becomes ".../api/map",
                // which gives ".../api/map/getupdateinfo" and ".../api/map/downloadpackage".
                secureUrlMap += "/map";
            }

            getUpdateInfoUrl = secureUrlMap + "/getupdateinfo";
            downloadPackageUrl = secureUrlMap + "/downloadpackage";

            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));

            // Shared location of the downloaded package, which both the download and the install
            // paths resolve through GetPackageFilePath.
            documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <inheritdoc />
        public UpdateInfo GetUpdateInfo(string token, string serialNumber, int deviceVariant, string packageVersion)
        {
            try
            {
                var response = RequestResponse(getUpdateInfoUrl, VciServiceTimeoutMs, HttpCompletionOption.ResponseContentRead, token, serialNumber, deviceVariant, packageVersion);
                // With ResponseContentRead the body is already buffered, so reading it here does
                // not depend on the connection.
                return JsonConvert.DeserializeObject<UpdateInfo>(response.Content.ReadAsStringAsync().Result);
            }
            catch (SecurityException e)
            {
                log.Error("Error when trying to retrieve update information. " + e.Message);
                // Kept as a SecurityException so callers can tell an Unauthorized reply apart from
                // every other failure.
                throw new SecurityException("Error when trying to retrieve update information. " + e.Message, e);
            }
            catch (Exception e)
            {
                log.Error("Error when trying to retrieve update information. " + e.Message);
                // The message carries the innermost exception's text, so a failure wrapped by
                // .Result reports its real cause.
                throw new VciUpdateException("Error when trying to retrieve update information. " + GetInitialException(e).Message, e);
            }
        }

        /// <summary>
        /// The possible states during install process.
        /// </summary>
        public enum InstallProgress
        {
            /// <summary>
            /// InstallPackage emits these in this order, one per step, just before that step
            /// starts.
            /// </summary>
            Transferring, RunningUpdate, Rebooting
        };

        /// <inheritdoc />
        public IObservable<int> DownloadPackage(string token, string serialNumber, int deviceVariant)
        {
            // All the work runs synchronously inside the subscribe call, and every subscription
            // downloads again. Returning Disposable.Empty means disposing the subscription cannot
            // stop a download that is running.
            return Observable.Create<int>(observer =>
            {
                string localPackageFilePath = null;
                HttpResponseMessage httpResponseMessage = null;
                Stream stream = null;
                try
                {
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                    // streamed instead of being held in memory.
                    httpResponseMessage = RequestResponse(downloadPackageUrl, VciServiceTimeoutMs, HttpCompletionOption.ResponseHeadersRead, token, serialNumber, deviceVariant, null);
                    stream = httpResponseMessage.Content.ReadAsStreamAsync().Result;
                    // GetValues throws if the header is absent, and the catch below turns that
                    // into a VciUpdateException too. Text that is present but not a number is
                    // caught by TryParse.
                    if (!long.TryParse(httpResponseMessage.Headers.GetValues(HeaderPackageSize).FirstOrDefault(), out var expectedByteSize))
                    {
                        throw new VciUpdateException("Missing or invalid response header [" + HeaderPackageSize + "]");
                    }

                    // Try to delete any existing local package file
                    localPackageFilePath = GetPackageFilePath(LocalPackageFilename, true);

                    // Starting at -1 lets an initial 0% be reported.
                    var oldProgressPct = -1;
                    var bytesRead = 0L;
                    using (var fileStream = new FileStream(localPackageFilePath, FileMode.Append))
                    {
                        var buffer = new byte[65536];
                        while (true)
                        {
                            int count = 0;
                            try
                            {
                                count = stream.Read(buffer, 0, buffer.Length);
                            }
                            catch (Exception e)
                            {
                                throw new VciUpdateException("Could not read from response stream. " + e.Message);
                            }
                            bytesRead += count;
                            // For example, 32768 of 65536 bytes gives 50. The value is clamped
                            // later, in TryNotifyProgressPct.
                            var newProgressPct = (int)((double)bytesRead / expectedByteSize * 100d);
                            log.Trace($"Downloading package. Chunk: {count}. Total: {bytesRead}/{expectedByteSize} ({newProgressPct}%)");
                            // Stops at end of stream (count 0), or as soon as more bytes than
                            // announced have arrived. In that second case the last chunk is not
                            // written, and the size check below fails.
                            if (count == 0 || bytesRead > expectedByteSize)
                            {
                                TryNotifyProgressPct(observer, newProgressPct, oldProgressPct);
                                break;
                            }

                            var chunk = new byte[count];
                            Array.Copy(buffer, chunk, chunk.Length);
                            // Writes only the count bytes filled by this read, never the whole 64
                            // KiB buffer.
                            fileStream.Write(chunk, 0, chunk.Length);

                            // Progress goes out after each chunk is on disk, and only when the
                            // percentage has risen.
                            TryNotifyProgressPct(observer, newProgressPct, oldProgressPct);
                            oldProgressPct = newProgressPct;
                        }
                    }

                    // Check that we did read the correct amount of bytes
                    if (bytesRead != expectedByteSize)
                    {
                        throw new VciUpdateException($"File size mismatch (Bytes read {bytesRead}, server size: {expectedByteSize})");
                    }

                    observer.OnCompleted();
                }
                catch (SecurityException e)
                {
                    // Removes a partial file so a later install cannot pick it up. The path may
                    // still be null if the failure came before it was set, and
                    // TryDeletePackageFile then does nothing.
                    TryDeletePackageFile(localPackageFilePath);
                    log.Error("Error when trying to download package. " + e.Message);
                    observer.OnError(new SecurityException("Error when trying to download package. " + e.Message, e));
                }
                catch (Exception e)
                {
                    TryDeletePackageFile(localPackageFilePath);
                    log.Error("Error when trying to download package. " + e.Message);
                    observer.OnError(new VciUpdateException("Error when trying to download package. " + GetInitialException(e).Message, e));
                }
                finally
                {
                    // The response stream and message are disposed on success and on failure
                    // alike.
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                    if (httpResponseMessage != null)
                    {
                        httpResponseMessage.Dispose();
                    }
                }

                return Disposable.Empty;
            });
        }

        /// <inheritdoc />
        public IObservable<InstallProgress> InstallPackage(string deviceIpAddress)
        {
            return Observable.Create<InstallProgress>(observer =>
            {
                try
                {
                    // The device is addressed over plain HTTP by the given IP or host. A random
                    // name is used for the uploaded file and is passed again in the RunUpdate
                    // command.
                    var deviceBaseUri = new Uri(ProtocolHttp + deviceIpAddress);
                    var destinationFileName = Path.GetRandomFileName();

                    var packageFilePath = GetPackageFilePath(LocalPackageFilename, false);
                    // Fails before any progress is emitted if no downloaded package is present.
                    if (!File.Exists(packageFilePath))
                    {
                        throw new VciUpdateException("Not found (" + packageFilePath + ")");
                    }

                    observer.OnNext(InstallProgress.Transferring);

                    HttpResponseMessage responseMessage;
                    using (var fileStream = new FileStream(packageFilePath, FileMode.Open))
                    {
                        // Runs the async call on a thread-pool thread and blocks until it
                        // finishes. Wait wraps any failure in an AggregateException, whose root
                        // message GetInitialException pulls out below.
                        var putResult = Task.Run(() => httpClient.PutAsync(new Uri(deviceBaseUri, destinationFileName), fileStream));
                        putResult.Wait();
                        responseMessage = putResult.Result;
                        log.Trace($"Transferring package to device completed. Status code: {(int) responseMessage.StatusCode} ({responseMessage.StatusCode})");
                        // The upload counts as successful only on 201 Created. Any other status
                        // stops the sequence before RunUpdate is sent.
                        if (responseMessage.StatusCode != HttpStatusCode.Created)
                        {
                            throw new VciUpdateException($"Transferring package to device failed. Status code: {(int) responseMessage.StatusCode} ({responseMessage.StatusCode})");
                        }
                    }

                    observer.OnNext(InstallProgress.RunningUpdate);

                    // The command body names the file uploaded just before, so the upload and this
                    // call must use the same destinationFileName.
                    var runUpdateResult = Task.Run(() => httpClient.PostAsync(deviceBaseUri, "RunUpdate " + destinationFileName));
                    runUpdateResult.Wait();
                    responseMessage = runUpdateResult.Result;
                    log.Trace($"Run update completed. Status code: {(int) responseMessage.StatusCode} ({responseMessage.StatusCode})");
                    // Each command step accepts only 200 OK, and a failure here skips the reboot.
                    if (responseMessage.StatusCode != HttpStatusCode.OK)
                    {
                        throw new VciUpdateException($"Run update failed. Status code: {(int) responseMessage.StatusCode} ({responseMessage.StatusCode})");
                    }

                    observer.OnNext(InstallProgress.Rebooting);

                    var rebootResult = Task.Run(() => httpClient.PostAsync(deviceBaseUri, "Reboot"));
                    rebootResult.Wait();
                    responseMessage = rebootResult.Result;
                    log.Trace($"Reboot completed. Status code: {(int) responseMessage.StatusCode} ({responseMessage.StatusCode})");
                    if (responseMessage.StatusCode != HttpStatusCode.OK)
                    {
                        throw new VciUpdateException($"Reboot failed. Status code: {(int) responseMessage.StatusCode} ({responseMessage.StatusCode})");
                    }

                    // Done! Delete the package file
                    TryDeletePackageFile(packageFilePath);

                    observer.OnCompleted();
                }
                catch (Exception e)
                {
                    log.Error("Error when installing package. " + e.Message);
                    // Every failure, including a SecurityException, is reported as a
                    // VciUpdateException through OnError, and the catch block throws nothing.
                    observer.OnError(new VciUpdateException("Error when installing package. " + GetInitialException(e).Message, e));
                }

                return Disposable.Empty;
            });
        }

        /// <inheritdoc />
        public async Task<bool> InstallPackageTask(string deviceIpAddress)
        {
            try
            {
                // Same upload, RunUpdate and Reboot sequence and status checks as InstallPackage,
                // but awaited and without progress events. It either returns true or throws, never
                // false.
                var deviceBaseUri = new Uri(ProtocolHttp + deviceIpAddress);
                var destinationFileName = Path.GetRandomFileName();

                var packageFilePath = GetPackageFilePath(LocalPackageFilename, false);
                if (!File.Exists(packageFilePath))
                {
                    throw new VciUpdateException("Not found (" + packageFilePath + ")");
                }

                HttpResponseMessage responseMessage;
                using (var fileStream = new FileStream(packageFilePath, FileMode.Open))
                {
                    responseMessage = await httpClient.PutAsync(new Uri(deviceBaseUri, destinationFileName), fileStream);
                    log.Trace($"Transferring package to device completed. Status code: {(int)responseMessage.StatusCode} ({responseMessage.StatusCode})");
                    if (responseMessage.StatusCode != HttpStatusCode.Created)
                    {
                        throw new VciUpdateException($"Transferring package to device failed. Status code: {(int)responseMessage.StatusCode} ({responseMessage.StatusCode})");
                    }
                }

                responseMessage = await httpClient.PostAsync(deviceBaseUri, "RunUpdate " + destinationFileName);
                log.Trace($"Run update completed. Status code: {(int)responseMessage.StatusCode} ({responseMessage.StatusCode})");
                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    throw new VciUpdateException($"Run update failed. Status code: {(int)responseMessage.StatusCode} ({responseMessage.StatusCode})");
                }

                responseMessage = await httpClient.PostAsync(deviceBaseUri, "Reboot");
                log.Trace($"Reboot completed. Status code: {(int)responseMessage.StatusCode} ({responseMessage.StatusCode})");
                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    throw new VciUpdateException($"Reboot failed. Status code: {(int)responseMessage.StatusCode} ({responseMessage.StatusCode})");
                }

                // Done! Delete the package file
                TryDeletePackageFile(packageFilePath);

                return true;
            }
            catch (Exception e)
            {
                log.Error("Error when installing package. " + e.Message);
                throw new VciUpdateException("Error when installing package. " + GetInitialException(e).Message, e);
            }
        }

        private HttpResponseMessage RequestResponse(string url, int timeout, HttpCompletionOption httpCompletionOption, string token, string serialNumber, int deviceVariant, string packageVersion)
        {
            // A fresh client per request carries the timeout. The returned response is still
            // usable by the caller, which is responsible for disposing it.
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);
                var httpRequestMessage = CreateHttpRequestMessage(url, token, serialNumber, deviceVariant, packageVersion);
                // Blocks on the send. A timeout or network error reaches the caller wrapped in an
                // AggregateException.
                var responseMessage = httpClient.SendAsync(httpRequestMessage, httpCompletionOption).Result;
                // Only 200 OK is returned. Every other status ends in an exception of one of three
                // kinds.
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    return responseMessage;
                }

                if (responseMessage.StatusCode == HttpStatusCode.InternalServerError)
                {
                    // A 500 reply is expected to carry a JSON object whose "message" entry becomes
                    // the exception text.
                    var result = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseMessage.Content.ReadAsStringAsync().Result);
                    throw new VciUpdateException($"{result["message"]}");
                }

                if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new SecurityException("Unauthorized");
                }

                // Any status not handled above becomes a plain Exception, which callers then wrap
                // in VciUpdateException.
                throw new Exception($"Status code: {(int) responseMessage.StatusCode} ({responseMessage.StatusCode})");
            }
        }

        private HttpRequestMessage CreateHttpRequestMessage(string url, string token, string serialNumber, int deviceVariant, string packageVersion)
        {
            // Builds the JSON body with blank optional fields left out. For example, serial "123",
            // variant 2 and no version give {"serialNumber":"123","deviceVariant":2}.
            dynamic expandoObject = new ExpandoObject();
            if (!string.IsNullOrWhiteSpace(serialNumber))
            {
                expandoObject.serialNumber = serialNumber;
            }
            expandoObject.deviceVariant = deviceVariant;
            if (!string.IsNullOrWhiteSpace(packageVersion))
            {
                expandoObject.packageVersion = packageVersion;
            }
            // The cast makes Json.NET serialize the expando's dynamic members as ordinary object
            // properties.
            var content = JsonConvert.SerializeObject((IDictionary<string, object>) expandoObject);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(content, Encoding.UTF8, "application/json")
            };
            // A blank token sends the request without an Authorization header.
            if (!string.IsNullOrWhiteSpace(token))
            {
                httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            return httpRequestMessage;
        }

        private void TryNotifyProgressPct(IObserver<int> observer, int newProgressPct, int oldProgressPct)
        {
            // Caps overshoot at 100. Emitting only values greater than oldProgressPct keeps the
            // reported percentages strictly increasing, with no repeats.
            newProgressPct = newProgressPct > 100 ? 100 : newProgressPct;
            if (newProgressPct > oldProgressPct)
            {
                observer.OnNext(newProgressPct);
            }
        }

        private string GetPackageFilePath(string fileName, bool deleteExisting)
        {
            // Always the same file name in the Documents folder, so a new download replaces the
            // previous one.
            var filePath = Path.Combine(documentsFolder, fileName);
            if (deleteExisting)
            {
                TryDeletePackageFile(filePath);
            }
            return filePath;
        }

        private void TryDeletePackageFile(string filePath)
        {
            // Null paths come from download failures that happened before the file path was
            // resolved.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    log.Trace("Deleted existing package file (" + filePath + ")");
                }
            }
            catch (Exception e)
            {
                // Errors are logged rather than rethrown, so cleanup never hides the original
                // failure or aborts a successful install.
                log.Warn("Error when trying to delete existing package. " + e.Message);
            }
        }

        private Exception GetInitialException(Exception exception)
        {
            var initialException = exception;
            // Walks to the deepest inner exception. For example, an AggregateException from
            // .Result wrapping a TaskCanceledException yields the cancellation message.
            while (initialException.InnerException != null)
            {
                initialException = initialException.InnerException;
            }
            return initialException;
        }
    }
}
