// Stands in for the token signing of the app's backend and of the maker's sign-in service: HS256 JWTs signed with a key made at start.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
    public class Tokens
    {
        public const string BackendIssuer = "backend";
        public const string SignInIssuer = "sign-in";
        public const string UserIdItem = "user_id";

        private static readonly string Header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));

        private readonly byte[] key = RandomNumberGenerator.GetBytes(32);

        /// <summary>
        /// The id of the user whom the backend signed in last (accounts/login/torronix/): the one
        /// who then signs in at the sign-in service in the app's browser.
        /// </summary>
        public int? LastSignedInUserId { get; set; }

        /// <summary>
        /// Signs the claims with iss, iat, exp and a jti. The jti is drawn again until the payload's
        /// base64 holds no '+' or '/', so that the payload reads the same as base64url and as plain
        /// base64 (the app's JwtSecurityToken decodes plain base64).
        /// </summary>
        public string Issue(JsonObject claims, string issuer, TimeSpan lifetime)
        {
            var now = DateTimeOffset.UtcNow;
            claims["iss"] = issuer;
            claims["iat"] = now.ToUnixTimeSeconds();
            claims["exp"] = now.Add(lifetime).ToUnixTimeSeconds();
            string payload;
            do
            {
                claims["jti"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
                payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(claims.ToJsonString()));
            }
            while (payload.Contains('+') || payload.Contains('/'));

            var signed = Header + "." + payload.TrimEnd('=');
            return signed + "." + Sign(signed);
        }

        /// <summary>
        /// The claims of a token this server signed for the given issuer and that has not expired;
        /// null otherwise.
        /// </summary>
        public JsonObject Read(string jwt, string issuer)
        {
            var parts = (jwt ?? string.Empty).Split('.');
            if (parts.Length != 3)
            {
                return null;
            }

            var expected = Encoding.ASCII.GetBytes(Sign(parts[0] + "." + parts[1]));
            if (!CryptographicOperations.FixedTimeEquals(expected, Encoding.ASCII.GetBytes(parts[2])))
            {
                return null;
            }

            JsonObject claims;
            try
            {
                claims = JsonNode.Parse(FromBase64Url(parts[1])).AsObject();
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidOperationException)
            {
                return null;
            }

            if ((string)claims["iss"] != issuer || (long)claims["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                return null;
            }

            return claims;
        }

        /// <summary>The user id of an "Authorization: JWT &lt;token&gt;" header the backend signed; null otherwise.</summary>
        public int? BackendUserId(string authorization)
        {
            const string scheme = "JWT ";
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var claims = Read(authorization.Substring(scheme.Length).Trim(), BackendIssuer);
            return claims == null ? null : (int)claims["user_id"];
        }

        private string Sign(string signed)
        {
            return Base64Url(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(signed)));
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}
