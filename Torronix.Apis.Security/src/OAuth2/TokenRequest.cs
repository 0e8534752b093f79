/*
 * Holds OAuth2 token request parameters, starting with client_id and client_secret, and serializes
 * them as a query string. Subclasses add their grant parameters to the shared dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Security.OAuth2
{
    public abstract class TokenRequest
    {
        protected readonly Dictionary<string, string> parameters;

        protected TokenRequest(string clientId, string clientSecret)
        {
            parameters = new Dictionary<string, string>
            {
                {"client_id", clientId},
                {"client_secret", clientSecret}
            };
        }

        public string ToQueryString()
        {
            // Values are percent-escaped but keys are not; for example, "a b" becomes a%20b. A
            // null value makes EscapeDataString throw.
            return string.Join("&", parameters.Select(pair => pair.Key + "=" + System.Uri.EscapeDataString(pair.Value)));
        }

    }
}
