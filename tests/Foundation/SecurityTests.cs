/*
 * Tests the token decoder, the OAuth2 request bodies and the two configuration objects without any
 * network. Tokens are built in memory by the Jwt helper and then decoded for their user and
 * expiry. Malformed tokens must surface as JwtTokenDecodingException, with the underlying
 * exception kept as its inner exception.
 */
using System;
using System.Text;
using BeldaRen.Tests.Helpers;
using Torronix.Apis.Configuration;
using Torronix.Apis.Security.Exceptions;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.OAuth2;
using Xunit;

namespace BeldaRen.Tests.Foundation
{
    public class SecurityTests
    {
        /// <summary>
        /// Builds a three-part token from a fixed header segment, the payload in base64 with its
        /// padding trimmed, and the literal text sig. Because the padding is trimmed, these tests
        /// also need the decoder to accept unpadded segments.
        /// </summary>
        private static string Jwt(string payload) =>
            "eyJhbGciOiJub25lIn0." + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=') + ".sig";

        [Fact]
        public void PingFederateTokenIsDecodedToItsUserAndExpiry()
        {
            var decoder = new PingFederateJwtDecoder(new TestLog());
            // exp is Unix time in seconds, and GetExpiryTime must return it unchanged as a long.
            var jwt = Jwt("{\"userName\":\"mechanic\",\"UserId\":\"42\",\"exp\":1900000000}");

            var user = decoder.GetUserInfo(jwt);

            Assert.Equal("mechanic", user.Username);
            Assert.Equal("42", user.UserId);
            Assert.Equal(1900000000L, decoder.GetExpiryTime(jwt));
        }

        [Fact]
        public void TokensInBase64UrlAreDecoded()
        {
            var decoder = new PingFederateJwtDecoder(new TestLog());
            // This payload's base64 holds a '/', which base64url writes as '_'.
            var jwt = Jwt("{\"userName\":\"Chloë Brontë\",\"UserId\":\"42\",\"exp\":1900000000}").Replace('+', '-').Replace('/', '_');

            // The accented name and the expiry must both survive the - and _ substitutions, so
            // decoding has to map base64url back before reading the UTF-8 bytes.
            Assert.Equal("Chloë Brontë", decoder.GetUserInfo(jwt).Username);
            Assert.Equal(1900000000L, decoder.GetExpiryTime(jwt));
        }

        [Fact]
        public void TokensWithoutClaimsOrDotsAreRefused()
        {
            var decoder = new PingFederateJwtDecoder(new TestLog());

            // A payload without an exp claim must come back as the decoding exception wrapping a
            // NullReferenceException, not as a bare one.
            var missingExpiry = Assert.Throws<JwtTokenDecodingException>(() => decoder.GetExpiryTime(Jwt("{\"userName\":\"x\"}")));
            Assert.IsType<NullReferenceException>(missingExpiry.InnerException);
            // A string with no dots must wrap a FormatException in the same way.
            Assert.IsType<FormatException>(Assert.Throws<JwtTokenDecodingException>(() => decoder.GetUserInfo("not-a-token")).InnerException);
        }

        [Fact]
        public void TokenRequestsRenderTheirGrantAsAFormBody()
        {
            // Body values are URL-encoded: the space in c 1 becomes %20, and the colon and slashes
            // of the redirect become %3A and %2F. The client fields come first, then grant_type,
            // then the grant's own fields.
            var code = new AccessTokenRequest("c 1", "app://redirect", "client", "secret").ToQueryString();
            var refresh = new RefreshTokenRequest("r", "client", "secret").ToQueryString();

            Assert.Equal("client_id=client&client_secret=secret&grant_type=authorization_code&code=c%201&redirect_uri=app%3A%2F%2Fredirect", code);
            Assert.Equal("client_id=client&client_secret=secret&grant_type=refresh_token&refresh_token=r", refresh);
        }

        [Fact]
        public void ConfigurationsDeriveTheServiceAddresses()
        {
            // The fourth argument is the base address, and the token endpoint and logout page are
            // fixed paths appended to it.
            var federate = new PingFederateConfig("client", "secret", "app://redirect", "http://127.0.0.1:5080");

            Assert.Equal("http://127.0.0.1:5080/as/token.oauth2", federate.TokenEndPoint);
            // The target resource travels URL-encoded in the logout query string.
            Assert.Equal("http://127.0.0.1:5080/idp/startSLO.ping?TargetResource=app%3A%2F%2Fx", federate.GetLogoutUrl("app://x"));
            // A trailing slash on the base address is dropped, so appended paths do not double it.
            Assert.Equal("http://127.0.0.1:5080", new PingAccessConfig("http://127.0.0.1:5080/", "k").BaseUrl);
        }
    }
}
