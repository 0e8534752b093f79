/*
 * Sends a diagnostic request payload to the online service through the gateway and returns the
 * reply bytes. SendAndRetrieve checks the request and wraps its metadata and bytes in a JSON
 * envelope through GetRequest. It returns a cached response for a payload it has seen before;
 * otherwise it posts to the fixed relative path and caches the decoded reply. HandleExceptions
 * turns HTTP 400 gateway failures that name a known server exception into ApciOnlineException or
 * ContractException, and every other failure is logged and rethrown unchanged.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torronix.Apis.Cache;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.ApciOnline.Contracts;
using Torronix.Apis.ServicesGateway;
using Torronix.Apis.ServicesGateway.Exceptions;
using Torronix.ApciPlus.ApciOnlineStorage;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.ApciOnline
{
    /// <summary>
    /// ProductId can be set after construction through IProductIdentifiable and is read on every
    /// request, so a change affects later calls.
    /// </summary>
    public class ClientAdapter : IClientAdapter, IProductIdentifiable
    {
        private const string RelativePath = "map/apcionline/api/apci/queryasync";
        private readonly ILog log;
        private readonly IPingAccessGateway pingAccess;
        /// <summary>
        /// Optional; when null, every call goes to the gateway and nothing is stored.
        /// </summary>
        private readonly ICache cache;
        public ProductId ProductId { get; set; }

        public ClientAdapter(ILog log, IPingAccessGateway pingAccess, ICache cache = null, ProductId productId = null)
        {
            this.log = log;
            this.pingAccess = pingAccess;
            this.cache = cache;
            ProductId = productId;
        }

        /// <summary>
        /// Validation runs inside the try, so its ContractException is also logged as unhandled
        /// before it propagates. The finally trace runs on every exit, cache hits included, so it
        /// reads a request that may be null through null-conditional access.
        /// </summary>
        public async Task<IResponse> SendAndRetrieve(IRequest request)
        {
            try
            {
                VerifyInput(request);
                log.Debug($"Client adapter call to ApciOnline with correlationId of: {request?.MetaData?.CorrelationId}");
                log.Trace($"[{LoggingRules.HAND_IN_TO_APCIONLINE_API}] APCIOnline SendAndRetrieve {request?.MetaData?.CorrelationId}");
                var payloadBytes = request.Payload.Bytes;
                // The key is the payload text alone, so requests with the same bytes but different
                // metadata or correlation id share one cache entry.
                var cacheKey = Encoding.UTF8.GetString(payloadBytes, 0, payloadBytes.Length);

                var pingAccessRequest = GetRequest(request);

                var response = cache?.GetItem<IResponse>(cacheKey);
                if (response != null)
                {
                    return response;
                }

                var pingAccessResponse = await pingAccess.PostAsync(pingAccessRequest).ConfigureAwait(false);

                // The reply uses the same envelope shape; only its Data becomes the response, and
                // its metadata feeds just the log line.
                var apciOnlineResponse = JsonConvert.DeserializeObject<TransferObject>(pingAccessResponse.Content);
                var result = new Response { Bytes = apciOnlineResponse.Data };

                log.Debug($"Client adapter received a response from ApciOnline with correlationId of: {apciOnlineResponse?.MetaData?.CorrelationId}");
                cache?.AddItem<IResponse>(cacheKey, result);

                return result;
            }
            catch (Exception exception)
            {
                // If HandleExceptions recognizes the error it throws a typed exception from here;
                // otherwise control falls through and the original exception is rethrown.
                if (exception is PingAccessGatewayException pingAccessGatewayException)
                {
                    HandleExceptions(pingAccessGatewayException);
                }

                log.Error($"An unhandled exception was thrown. {exception}");
                throw;
            }
            finally
            {
                log.Trace($"[{LoggingRules.HAND_OUT_FROM_APCIONLINE_API}] APCIOnline SendAndRetrieve {request?.MetaData?.CorrelationId}");
            }
        }

        private PingAccessRequest GetRequest(IRequest request)
        {
            // Copies correlation id, versions, locale and architecture, and adds the adapter's
            // product id only when one is set.
            var transportMetaData = new TransportMetaData(request.MetaData);
            if (ProductId != null)
            {
                transportMetaData.ProductId = ProductId;
            }
            else
            {
                log.Debug("ProductId is null in ClientAdapter SendAndRetrieve");
            }
            // Json.NET writes the byte array as a base64 string inside the envelope.
            var payload = JsonConvert.SerializeObject(new TransferObject(transportMetaData, request.Payload.Bytes));
            return new PingAccessRequest(RelativePath, payload);
        }

        private void HandleExceptions(PingAccessGatewayException exception)
        {
            // Returns without throwing unless the inner exception is an HttpGatewayException with
            // status 400.
            if (!(exception.InnerException is HttpGatewayException httpGateWayException) || (httpGateWayException.StatusCode != HttpStatusCode.BadRequest))
                return;

            var httpError = httpGateWayException.Message;
            // Group 2 captures the text after "InnerException": { up to the first closing brace;
            // that object is replaced by null in the body and logged on its own under a new
            // reference id, which the thrown message cites.
            var innerException = Regex.Match(httpError, "\"(InnerException)\":[ ]*{(( |[^ \\}])*)");

            var additionalInformation = string.Empty;
            if (innerException.Success)
            {
                var serializedInnerServerException = innerException.Groups[2].Value;
                httpError = httpError.Replace("{" + innerException.Groups[2].Value + "}", "null");

                var referenceId = Guid.NewGuid();
                additionalInformation = $"Additional information is available as serialized exception with reference id: {referenceId}";

                log.Error($"Exception reference id: {referenceId} | Serialized Inner Server Exception: {serializedInnerServerException}");
            }

            //get to the json object
            var startIndex = httpError.IndexOf("{", StringComparison.Ordinal);
            // Text before the first brace is dropped so only the JSON body remains; with no brace
            // nothing is thrown here.
            if (startIndex < 0)
                return;
            httpError = httpError.Substring(startIndex, httpError.Length - startIndex);

            if (MatchesKnownException(httpError, "ApciOnlineException"))
            {
                // The body is read as a serialized exception and rebuilt as a plain Exception that
                // becomes the inner exception.
                var apciOnlineException = JsonConvert.DeserializeObject<Exception>(httpError);

                log.Error($"An exception was thrown on the ApciOnline Server when communicating to APCI services. {httpGateWayException}");

                throw new ApciOnlineException("ApciOnlineException was thrown. See inner exception for details. " + additionalInformation, apciOnlineException);
            }
            if (MatchesKnownException(httpError, "ContractException"))
            {
                var contractException = JsonConvert.DeserializeObject<Exception>(httpError);

                log.Error($"The server side rejected the used contract for communication. {httpGateWayException}");

                throw new ContractException("ContractException was thrown. See inner exception for details. " + additionalInformation, contractException);
            }
        }

        /// <summary>
        /// Checks run in this order, so a null request is reported before its metadata, and a blank
        /// or whitespace correlation id is rejected last.
        /// </summary>
        private void VerifyInput(IRequest request)
        {
            if (request == null)
            {
                throw new ContractException("request is not set.");
            }
            if (request.MetaData == null)
            {
                throw new ContractException("MetaData is not set.");
            }
            if (request.Payload == null)
            {
                throw new ContractException("Payload is not set.");
            }
            if (request.Payload.Bytes == null)
            {
                throw new ContractException("Bytes array is not set.");
            }
            if (string.IsNullOrWhiteSpace(request.MetaData.CorrelationId))
            {
                throw new ContractException("CorrelationId is not set.");
            }
        }

        /// <summary>
        /// Takes the ClassName value and requires it to end with a dot plus the name. Example:
        /// "Server.Errors.ContractException" matches ContractException, while a bare
        /// "ContractException" does not.
        /// </summary>
        private static bool MatchesKnownException(string json, string name)
        {
            var className = Regex.Match(json, "\"(ClassName)\":[ ]*\"((\\\" |[^ \"])*)\"");
            return className.Groups.Count >= 3 && className.Groups[2].Value.EndsWith("." + name);
        }
    }
}
