/*
 * Sends an authentication request to a remote service through the gateway and returns the decoded
 * reply. The request is serialized with ToArray, base64-encoded and wrapped in a JSON object under
 * a data key. The data value of the JSON reply is decoded back with FromBase64.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.VocomAuthentication
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using ApciPlus.AuthService;
    using Logging;
    using ServicesGateway;
    using Newtonsoft.Json;

    internal class Vocom2AuthServiceAdapter : IAuthServiceAdapter
    {
        private const string RelativePath = "map/vocom/api";
        private readonly ILog log;
        private readonly IPingAccessGateway pingAccess;

        public Vocom2AuthServiceAdapter(ILog log, IPingAccessGateway pingAccess)
        {
            this.log = log;
            this.pingAccess = pingAccess;
        }

        /// <summary>
        /// Sends the data to the Authentication server
        /// </summary>
        public async Task<AuthRespMsg> Request(AuthReqMsg1 request)
        {
            var reqByteArray = Convert.ToBase64String(request.ToArray());
            // Plain string joining is enough here because base64 text holds no quote or backslash
            // characters that JSON would need to escape.
            var requestData = new PingAccessRequest(RelativePath, "{\"data\":\"" + reqByteArray + "\"}");
            try
            {
                // No cancellation token is passed, so the call runs until the gateway completes or
                // fails.
                var response = await pingAccess.PostAsync(requestData, default(System.Threading.CancellationToken));
                var jsonResponse = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(response.Content);
                // A reply without a data key throws KeyNotFoundException, which the catch below
                // logs. An empty or whitespace value makes the method return null.
                var dataResponse = jsonResponse["data"];
                return AuthExt.FromBase64(dataResponse);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                // Only the message is logged. The bare throw rethrows the original exception with
                // its stack trace.
                throw;
            }
        }
    }
}
