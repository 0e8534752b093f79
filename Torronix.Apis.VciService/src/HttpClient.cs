/*
 * Wraps System.Net.Http.HttpClient behind IHttpClient for PUT and POST requests; each call makes
 * its own client and disposes it after the awaited response returns. The constructor turns off the
 * process-wide Expect: 100-continue handshake.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Torronix.Apis.VciService.Interfaces;

namespace Torronix.Apis.VciService
{
    public class HttpClient : IHttpClient
    {
        public HttpClient()
        {
            System.Net.ServicePointManager.Expect100Continue = false;
        }

        public async Task<HttpResponseMessage> PutAsync(Uri uri, string content)
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                // Asks the server to close the connection after the response, matching the
                // short-lived client.
                httpClient.DefaultRequestHeaders.Add("Connection", "close");

                return await httpClient.PutAsync(uri, new StringContent(content));
            }
        }

        public async Task<HttpResponseMessage> PutAsync(Uri uri, Stream content)
        {
            // Wraps the stream and delegates to the HttpContent overload, so both share the
            // Connection: close header.
            return await PutAsync(uri, new StreamContent(content));
        }

        public async Task<HttpResponseMessage> PutAsync(Uri uri, HttpContent content)
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Connection", "close");

                return await httpClient.PutAsync(uri, content);
            }
        }

        public async Task<HttpResponseMessage> PostAsync(Uri uri, string content) 
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Connection", "close");

                return await httpClient.PostAsync(uri, new StringContent(content));
            }
        }

        public async Task<HttpResponseMessage> PostAsync(string address, string operation)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var uri = new Uri($"http://{address}/");
                var content = new StringContent(operation, Encoding.ASCII, "text/plain");
                return await client.PostAsync(uri, content);
            }
        }
    }
}
