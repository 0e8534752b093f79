/*
 * Builds the JSON text of a product history request from a header, a product identifier and fields
 * that each subclass adds. ToJson creates the root object, sets header and productId, then calls
 * the BuildRequest hook before serializing. The product and device id are fixed at construction
 * and reused on every call.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductHistory.Requests
{
    internal abstract class Request
    {
        protected readonly Product product;

        private readonly string deviceId;

        internal Request(Product product, string deviceId)
        {
            this.product = product;
            this.deviceId = deviceId;
        }

        public string ToJson()
        {
            dynamic request = new JObject();

            request.header = BuildHeader();
            request.productId = BuildProductId();
            // Runs after header and productId are set, so a subclass can read or overwrite them.
            BuildRequest(request);

            return JsonConvert.SerializeObject(request);
        }

        protected abstract void BuildRequest(dynamic request);

        protected dynamic BuildProductId()
        {
            dynamic productId = new JObject();

            productId.vin = product.ProductId.Vin;
            // The nested object must exist before its members are assigned, because a missing
            // property reads as null.
            productId.chassisId = new JObject();
            productId.chassisId.chassisSeries = product.ProductId.ChassisId.ChassisSeries;
            productId.chassisId.chassisNumber = product.ProductId.ChassisId.ChassisNumber;

            return productId;
        }

        protected dynamic BuildHeader()
        {
            dynamic header = new JObject();

            header.machineId = deviceId;
            header.caller = "mobilett";
            header.callerVersion = "2.5";
            // Every ToJson call makes three new GUIDs, so one instance never repeats these ids.
            header.transactionId = Guid.NewGuid().ToString();
            header.messageId = Guid.NewGuid().ToString();
            header.correlationId = Guid.NewGuid().ToString();
            header.clientId = "000000";
            header.cultureInfoDefinition = CultureInfo.CurrentCulture.Name;
            // The "O" round-trip format gives an ISO 8601 UTC timestamp.
            header.timestampUtc = DateTime.UtcNow.ToString("O");

            return header;
        }
    }
}
