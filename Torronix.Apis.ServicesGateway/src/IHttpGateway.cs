using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torronix.Apis.ServicesGateway
{
    /// <summary>
    /// Gateway for generic callouts to Torronix IT systems.
    /// </summary>
    public interface IHttpGateway
    {
        /// <summary>
        /// Executes an asynchronous HTTP POST request to the <see cref="url"/> provided, using additionalHeaders (including a security token)
        /// </summary>
        /// <param name="url">URL to make the call to</param>
        /// <param name="body">A string containing the body of the POST.</param>
        /// <param name="additionalHeaders">A list of key/value-pairs containing any headers to be added to the request</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A task object that represents an asynchronous POST operation in the form of an <see paramref="HttpResponse"/></returns>
        Task<HttpResponse> SendPostAsync(string url, string body, IDictionary<string, string> additionalHeaders, CancellationToken token = default);

        /// <summary>
        /// Executes an asynchronous HTTP POST request to the <see cref="url"/> provided, using no additional headers
        /// </summary>
        /// <param name="url">URL to make the call to</param>
        /// <param name="body">A string containing the body of the POST.</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A task object that represents an asynchronous POST operation in the form of an <see paramref="HttpResponse"/></returns>
        Task<HttpResponse> SendPostAsync(string url, string body, CancellationToken token = default);

        /// <summary>
        /// Executes an asynchronous HTTP GET request to the <see cref="url"/> provided, using no additional headers
        /// </summary>
        /// <param name="url">URL to make the call to</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A task object that represents an asynchronous GET operation in the form of an <see paramref="HttpResponse"/></returns>
        Task<HttpResponse> SendGetAsync(string url, CancellationToken token = default);

        /// <summary>
        /// Executes an asynchronous HTTP GET request to the <see cref="url"/> provided, using additionalHeaders (including a security token)
        /// </summary>
        /// <param name="url">URL to make the call to</param>
        /// <param name="additionalHeaders">A list of key/value-pairs containing any headers to be added to the request</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A task object that represents an asynchronous GET operation in the form of an <see paramref="HttpResponse"/></returns>
        Task<HttpResponse> SendGetAsync(string url, IDictionary<string, string> additionalHeaders, CancellationToken token = default);
    }
}
