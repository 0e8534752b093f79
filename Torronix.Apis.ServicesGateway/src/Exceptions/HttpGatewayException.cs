using System.Net;
using System.Net.Http;

namespace Torronix.Apis.ServicesGateway.Exceptions
{
    /// <summary>
    /// A wrapper class for HttpRequestException
    /// </summary>
    public class HttpGatewayException : HttpRequestException
    {
        /// <summary>
        /// Gets the status code
        /// </summary>
        /// <value>The status code of the HTTP error response, if any</value>
        public HttpStatusCode? StatusCode { get; }

        /// <summary>
        /// Gets error content
        /// </summary>
        /// <value>A string containing the error description</value>
        public string Content { get; }

        /// <summary>
        /// A default <see cref="HttpGatewayException"/> constructor
        /// </summary>
        /// <param name="statusCode">An instance of <see cref="HttpStatusCode"/> class containing the status code of the HTTP error response. </param>
        /// <param name="content">The message error text</param>
        public HttpGatewayException(HttpStatusCode statusCode, string content)
            : base($"{statusCode} {content}")
        {
            // The exception message is the status name followed by the content, e.g. "NotFound
            // missing".
            StatusCode = statusCode;
            Content = content;
        }

        /// <summary>
        /// An exception that is thrown when something goes wrong with an HTTP response that doesn't provide a status code
        /// </summary>
        /// <param name="content">The message error text</param>
        public HttpGatewayException(string content)
            : base(content)
        {
            Content = content;
        }

        /// <summary>
        /// Returns a string that represents the current exception.
        /// </summary>
        /// <returns>
        /// A string that represents the current exception.
        /// </returns>
        public override string ToString()
        {
            // Instances built from the message-only constructor have no status to show.
            if (!StatusCode.HasValue)
            {
                return base.ToString();
            }

            return $"HTTP Status Code: [{StatusCode}] {base.ToString()}";
        }
    }
}
