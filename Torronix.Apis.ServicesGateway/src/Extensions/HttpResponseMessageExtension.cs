/*
 * Turns a non-success HTTP response into a typed exception after reading its error body, so
 * callers of HttpGateway see gateway-specific exceptions rather than a bare status code.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Torronix.Apis.Security.Exceptions;
using Torronix.Apis.ServicesGateway.Exceptions;

namespace Torronix.Apis.ServicesGateway.Extensions
{
    public static class HttpResponseMessageExtension
    {
        public static async Task EnsureSuccessfulStatusCodeAsync(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // The body is read first so it can be placed in the exception messages; the 401 case
            // drops it.
            var errorDescription = await response.Content.ReadAsStringAsync();

            response.Content?.Dispose();

            switch (response.StatusCode)
            {
                case HttpStatusCode.ServiceUnavailable:
                    throw new BackendNotRespondingException("Client timeout occurred when communicating with backend: " + errorDescription);
                case HttpStatusCode.Unauthorized:
                    // PostAsync in PingAccessGateway catches this to refresh the token and retry
                    // once.
                    throw new InvalidJwtTokenException("Your access token is expired or invalid.");
                case HttpStatusCode.GatewayTimeout:
                    throw new BackendInfrastructureException("There was a problem communicating with a backend service: " + errorDescription, HttpStatusCode.GatewayTimeout);
                default:
                    // For example, a 404 yields the message "NotFound <body>".
                    throw new HttpGatewayException(response.StatusCode, errorDescription);
            }
        }
    }
}
