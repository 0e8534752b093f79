using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.ServicesGateway.Exceptions;

namespace Torronix.Apis.ServicesGateway
{
    /// <summary>
    /// Gateway for callouts to PingAccess.
    /// Used for generic logging REST services and may be used for other REST endpoints called through PingAccess.
    /// </summary>
    public interface IPingAccessGateway
    {
        /// <summary>
        /// Executes an asynchronous HTTP GET request based on the <see paramref="request"/> provided by PingAccessGateway consumers
        /// </summary>
        /// <param name="request">The PingAccess request entity to execute</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A task object that represents an asynchronous GET operation with the result of the <see cref="PingAccessResponse"/></returns>
        /// <exception cref="PingAccessGatewayException"></exception>
        Task<PingAccessResponse> GetAsync(PingAccessRequest request, CancellationToken token = default);
        /// <summary>
        /// Executes an asynchronous HTTP POST request based on the <see paramref="request"/> provided by PingAccessGateway consumers
        /// </summary>
        /// <param name="request">The PingAccess request entity to execute</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A task object that represents an asynchronous POST operation with the result of the <see cref="PingAccessResponse"/></returns>
        /// <exception cref="PingAccessGatewayException"></exception>
        Task<PingAccessResponse> PostAsync(PingAccessRequest request, CancellationToken token = default);
        /// <summary>
        /// Executes an asynchronous HTTP POST request based on the <see paramref="request"/> provided by PingAccessGateway consumers and containing the specified headers from the <see paramref="extraHeaders"/> dictionary
        /// </summary>
        /// <param name="request">The PingAccess request entity to execute</param>
        /// <param name="extraHeaders">A list of key/value-pairs containing any headers to be added to the request</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A task object that represents an asynchronous POST operation with the result of the <see cref="PingAccessResponse"/></returns>
        /// <exception cref="PingAccessGatewayException"></exception>
        Task<PingAccessResponse> PostAsync(PingAccessRequest request, Dictionary<string, string> extraHeaders,
            CancellationToken token = default);
    }
}
