/*
 * Builds the JSON request for saving one software download operation. The base Request takes the
 * product and device id, and the BuildRequest override adds the session id and a nested
 * softwareDownload object.
 */
using Newtonsoft.Json.Linq;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductHistory.Requests
{
    internal class SoftwareDownloadRequest : Request
    {
        private readonly SoftwareDownload softwareDownload;
        private readonly string sessionId;

        public SoftwareDownloadRequest(SoftwareDownload softwareDownload, string sessionId, Domain.Products.Product product, string deviceId) : base(product, deviceId)
        {
            this.softwareDownload = softwareDownload;
            this.sessionId = sessionId;
        }

        protected override void BuildRequest(dynamic request)
        {
            request.sessionId = sessionId;
            request.softwareDownload = BuildSoftwareDownload();
        }

        private dynamic BuildSoftwareDownload()
        {
            dynamic jSoftwareDownload = new JObject();
            jSoftwareDownload.name = softwareDownload.Name;
            jSoftwareDownload.passed = softwareDownload.Passed;
            jSoftwareDownload.operation = softwareDownload.Operation;
            // The "O" round-trip format writes ISO 8601 text with fractional seconds, ending in Z
            // for UTC-kind values.
            jSoftwareDownload.startUtc = softwareDownload.StartUtc.ToString("O");
            jSoftwareDownload.endUtc = softwareDownload.EndUtc.ToString("O");
            // The array is created before the loop, so an empty Changes collection still
            // serializes as [].
            jSoftwareDownload.changes = new JArray();
            
            // Each changed node is serialized with the chassis id of the product held by the base
            // Request.
            foreach(Node change in softwareDownload.Changes)
                jSoftwareDownload.changes.Add(change.ToJsonObject(product.ProductId.ChassisId));
                
            return jSoftwareDownload;
        }
    }
}
