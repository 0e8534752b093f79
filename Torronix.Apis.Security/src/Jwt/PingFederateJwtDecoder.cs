/*
 * Decoder that builds the user from the "userName" and "UserId" claims, matched case-sensitively.
 * GetJti and GetKid throw NotSupportedException. If either claim is missing, ToString on null
 * throws, and GetUserInfo wraps that error.
 */
using System;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Logging;
using Torronix.Apis.Security.Users;

namespace Torronix.Apis.Security.Jwt
{
    public class PingFederateJwtDecoder : AbstractJwtDecoder
    {
        public PingFederateJwtDecoder(ILog logger) : base(logger)
        {

        }

        public override string GetJti(string jwt)
        {
            throw new NotSupportedException();
        }

        public override string GetKid(string jwt)
        {
            throw new NotSupportedException();
        }

        protected override User GetUser(JObject payload)
        {
            return new User
            {
                Username = payload["userName"].ToString(),
                UserId = payload["UserId"].ToString()
            };
        }
    }
}
