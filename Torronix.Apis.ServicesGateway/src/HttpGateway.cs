/*
 * Sends JSON GET and POST requests through a new HttpClient for each call, adds the caller's
 * headers plus a default Accept of application/json, and returns the response body as text. Status
 * failures come from EnsureSuccessfulStatusCodeAsync. A TaskCanceledException that the caller's
 * token did not cause is treated as a timeout and rethrown as BackendNotRespondingException. The
 * optional timeout is fixed at construction and applied to every client.
 */
using Torronix.Apis.ServicesGateway.Exceptions;
using Torronix.Apis.ServicesGateway.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Torronix.Apis.ServicesGateway
{
    internal class HttpGateway : IHttpGateway
    {
        /// <summary>
        /// Null leaves each HttpClient at its own default of 100 seconds.
        /// </summary>
        private readonly TimeSpan? timeout;
        private const string MediaTypeHeaderKey = "Accept";
        private const string MediaTypeJson = "application/json";

        internal HttpGateway() { }

        internal HttpGateway(TimeSpan timeout)
        {
            this.timeout = timeout;
        }

        public async Task<HttpResponse> SendPostAsync(string url, string body, CancellationToken token = default)
        {
            // A new empty dictionary is passed because GetHttpClient writes the Accept header into
            // it.
            return await SendPostAsync(url, body, new Dictionary<string, string>(), token);
        }

        public async Task<HttpResponse> SendGetAsync(string url, CancellationToken token = default)
        {
            return await SendGetAsync(url, new Dictionary<string, string>(), token);
        }

        public async Task<HttpResponse> SendPostAsync(string url, string body, IDictionary<string, string> additionalHeaders, CancellationToken token = default)
        {
            // Fails fast before any client is built if the caller has already cancelled.
            token.ThrowIfCancellationRequested();

            // The client is disposed after each request, including when an exception is thrown.
            using (var client = GetHttpClient(additionalHeaders))
            {
                try
                {
                    var response = await client.PostAsync(url, ContentConvert(body), token);
                    await response.EnsureSuccessfulStatusCodeAsync();
                    return new HttpResponse(await response.Content.ReadAsStringAsync());
                }
                catch (TaskCanceledException ex)
                {
                    // The caller's token is not cancelled, so the cancellation came from the
                    // HttpClient timeout.
                    if (!token.IsCancellationRequested)
                    {
                        throw new BackendNotRespondingException($"POST request to url {url} timed out: {ex}");
                    }

                    // Cancellation by the caller propagates unchanged.
                    throw;
                }
            }
        }

        public async Task<HttpResponse> SendGetAsync(string url, IDictionary<string, string> additionalHeaders, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            
            using(var client = GetHttpClient(additionalHeaders))
            {
                try
                {
                    var response = await client.GetAsync(url, token);
                    await response.EnsureSuccessfulStatusCodeAsync();
                    return new HttpResponse(await response.Content.ReadAsStringAsync());
                }
                catch (TaskCanceledException ex)
                {
                    if (!token.IsCancellationRequested)
                    {
                        throw new BackendNotRespondingException($"GET request to url {url} timed out: {ex}");
                    }

                    throw;
                }
            }
        }

        private HttpClient GetHttpClient(IDictionary<string, string> headers)
        {
            var client = new HttpClient();
            if (timeout.HasValue)
            {
                client.Timeout = timeout.Value;
            }

            // This changes the caller's dictionary: an Accept header the caller supplies wins;
            // otherwise application/json is added to it.
            if (!headers.ContainsKey(MediaTypeHeaderKey))
            {
                headers[MediaTypeHeaderKey] = MediaTypeJson;
            }

            foreach (var header in headers)
            {
                client.DefaultRequestHeaders.Add(header.Key, header.Value);
            }
            

            return client;
        }

        private static StringContent ContentConvert(string body)
        {
            // The body is sent as UTF-8 with Content-Type application/json; charset=utf-8.
            return new StringContent(body, Encoding.UTF8, MediaTypeJson);
        }
    }
}
