/*
 * Turns a parameter programming record and a session id into the body of a product history
 * request. The constructor passes the product and device id to the base class and keeps the record
 * and session id for later. BuildRequest writes the session id and a nested object from
 * BuildParameterProgramming, which copies the pass flag, name, both timestamps and the before and
 * after parameter lists.
 */
using Newtonsoft.Json.Linq;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductHistory.Requests
{
    internal class ParameterProgrammingRequest : Request
    {
        private readonly string sessionId;
        private readonly ParameterProgramming parameterProgramming;

        public ParameterProgrammingRequest(ParameterProgramming parameterProgramming, string sessionId, Product product, string deviceId)
            : base(product, deviceId)
        {
            this.sessionId = sessionId;
            this.parameterProgramming = parameterProgramming;
        }

        protected override void BuildRequest(dynamic request)
        {
            request.sessionId = sessionId;
            request.parameterProgramming = BuildParameterProgramming();
        }

        private dynamic BuildParameterProgramming()
        {
            dynamic parameterProgramming = new JObject();

            parameterProgramming.passed = this.parameterProgramming.Passed;
            parameterProgramming.name = this.parameterProgramming.Name;
            // The "O" format gives ISO 8601 round-trip text with seven fractional digits, so no
            // precision is lost.
            parameterProgramming.startUtc = this.parameterProgramming.StartUtc.ToString("O");
            parameterProgramming.endUtc = this.parameterProgramming.EndUtc.ToString("O");
            // Each array is created before its loop, so an empty parameter list still appears as
            // [] instead of being left out.
            parameterProgramming.before = new JArray();
            foreach (var parameter in this.parameterProgramming.BeforeParameters)
            {
                // Through dynamic, this Add call is bound at runtime to JArray.Add with the object
                // each parameter returns.
                parameterProgramming.before.Add(parameter.ToJsonObject());
            }

            parameterProgramming.after = new JArray();
            foreach (var parameter in this.parameterProgramming.AfterParameters)
            {
                parameterProgramming.after.Add(parameter.ToJsonObject());
            }

            return parameterProgramming;
        }
    }
}
