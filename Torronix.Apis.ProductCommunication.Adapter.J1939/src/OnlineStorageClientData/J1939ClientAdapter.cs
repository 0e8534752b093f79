/*
 * Sends a J1939 request to the online diagnostic metadata service through the PingAccess gateway
 * and wraps the reply. SendAndRetrieve validates the request and serializes all of it as JSON. It
 * posts that JSON to the relative path "gql/diagnostic-metadata", deserializes the response
 * content as a TransferObject and builds a J1939Response from its Data.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.ApciOnline.Contracts;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models;
using Torronix.Apis.ServicesGateway;
using Torronix.ApciPlus.ApciOnlineStorage;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.OnlineStorageClientData
{
    internal class J1939ClientAdapter : IJ1939ClientAdapter
    {
        /// <summary>
        /// The J1939 diagnostic metadata datatype relative path.
        /// </summary>
        private const string DiagnosticMetadataRelativePath = "gql/diagnostic-metadata";
        private readonly ILog log;
        private readonly IPingAccessGateway pingAccessGateway;

        public J1939ClientAdapter(ILog log, IPingAccessGateway pingAccessGateway)
        {
            // Both dependencies are required; a null argument fails at construction rather than on
            // the first send.
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.pingAccessGateway = pingAccessGateway ?? throw new ArgumentNullException(nameof(pingAccessGateway));
        }

        public async Task<IJ1939Response> SendAndRetrieve(IJ1939Request request)
        {
            // A null request or null Bytes throws ContractException before any network call is
            // made.
            VerifyInput(request);

            var pingAccessRequest = GetPingAccessRequest(request);
            var pingAccessResponse = await pingAccessGateway.PostAsync(pingAccessRequest).ConfigureAwait(false);

            // The reply body is expected to be a JSON TransferObject; only its Data is passed on.
            var transferObject = JsonConvert.DeserializeObject<TransferObject>(pingAccessResponse.Content);
            return new J1939Response(transferObject.Data);
        }

        private static PingAccessRequest GetPingAccessRequest(IJ1939Request request)
        {
            // The whole request object becomes the POST body, so every public property it
            // serializes is sent.
            var content = JsonConvert.SerializeObject(request);

            return new PingAccessRequest(DiagnosticMetadataRelativePath, content);
        }

        private void VerifyInput(IJ1939Request request)
        {
            if (request == null)
            {
                throw new ContractException("request is not set.");
            }

            if (request.Bytes == null)
            {
                throw new ContractException("Bytes is not set.");
            }
        }
    }
}
