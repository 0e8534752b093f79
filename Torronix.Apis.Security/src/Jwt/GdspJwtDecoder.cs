/*
 * Decoder that builds the user from the "username" claim alone; GetJti and GetKid throw
 * NotSupportedException. A missing claim makes ToString on null throw, and GetUserInfo wraps that
 * error.
 */
using System;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Logging;
using Torronix.Apis.Security.Users;

namespace Torronix.Apis.Security.Jwt
{
    public class GdspJwtDecoder : AbstractJwtDecoder
    {
        public GdspJwtDecoder(ILog logger) : base(logger)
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
                Username = payload["username"].ToString()
            };
        }
    }
}
