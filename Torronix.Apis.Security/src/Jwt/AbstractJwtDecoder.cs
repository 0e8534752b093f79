/*
 * Reads claims from a JWT's payload. GetPayload decodes the middle segment through
 * JwtSecurityToken and parses it as JSON. GetExpiryTime then reads "exp", and GetUserInfo passes
 * the parsed object to the subclass's GetUser. Subclasses supply GetUser, GetJti and GetKid. Both
 * public readers log through the shared logger and rethrow any failure as
 * JwtTokenDecodingException with the cause as the inner exception, so callers catch one type for
 * every decode error.
 */
using System;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Logging;
using Torronix.Apis.Security.Exceptions;
using Torronix.Apis.Security.Users;

namespace Torronix.Apis.Security.Jwt

{
    public abstract class AbstractJwtDecoder : IJwtDecoder
    {
        protected readonly ILog logger;
        public abstract string GetJti(string jwt);
        public abstract string GetKid(string jwt);
        protected abstract User GetUser(JObject payload);

        protected AbstractJwtDecoder(ILog logger)
        {
            this.logger = logger;
        }

        private JObject GetPayload(string jwt)
        {
            try
            {
                var payloadObj = JObject.Parse(new JwtSecurityToken(jwt).Payload);
                if (payloadObj == null)
                {
                    throw new InvalidJwtTokenException("Unable to extract payload in JSON format from the JWT token.");
                }

                return payloadObj;
            }
            catch (Exception e)
            {
                logger.Error($"Unable to extract payload from JWT token. {e}");
                // Rethrowing with throw keeps the original stack trace. Both public callers log
                // this failure again and wrap it.
                throw;
            }
        }

        public long GetExpiryTime(string jwt)
        {
            try
            {
                JObject payload = GetPayload(jwt);
                // "exp" must hold an integer, e.g. 1700000000 parses to 1700000000. If the claim
                // is missing, the indexer returns null, ToString throws, and the catch below wraps
                // that error.
                var expiry = long.Parse(payload["exp"].ToString());
                return expiry;
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                // The token is not placed in the exception message, so it does not reach anywhere
                // the exception is logged.
                throw new JwtTokenDecodingException("Unable to extract expiry time from JWT. See inner exception for more details.", e);
            }
        }

        public User GetUserInfo(string jwt)
        {
            try
            {
                JObject payload = GetPayload(jwt);
                return GetUser(payload);
            }
            catch (Exception e)
            {
                logger.Error($"Unable to extract user information. {e}");
                throw new JwtTokenDecodingException("Unable to extract user information from JWT. See inner exception for more details.", e);
            }

        }
    }
}
