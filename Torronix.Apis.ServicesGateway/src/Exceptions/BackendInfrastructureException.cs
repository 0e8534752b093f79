/*
 * Status-carrying gateway exception thrown when a backend replies 504 Gateway Timeout.
 */
using System.Net;

namespace Torronix.Apis.ServicesGateway.Exceptions
{
    public class BackendInfrastructureException : HttpGatewayException
    {
        public BackendInfrastructureException(string message, HttpStatusCode httpStatusCode) : base(httpStatusCode, message)
        {
        }
    }
}
