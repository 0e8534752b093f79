/*
 * Gateway exception without a status code, raised on backend timeouts or 503 replies.
 */
namespace Torronix.Apis.ServicesGateway.Exceptions
{
    public class BackendNotRespondingException : HttpGatewayException
    {
        public BackendNotRespondingException(string message) : base(message)
        {
        }
    }
}
