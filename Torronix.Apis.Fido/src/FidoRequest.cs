/*
 * Base class for Fido SOAP requests. It fixes a local-time timestamp at construction and derives
 * the authentication key from it. BuildHeader then writes both, with the fixed caller name, into
 * the SOAP header that every derived request body embeds.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Torronix.Apis.Fido
{

    internal abstract class FidoRequest
    {
        private const string Caller = "CSDK";

        public string AuthenticationKey { get; }
        public string Timestamp { get; }

        protected FidoRequest()
        {
            Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            AuthenticationKey = ComputeAuthenticationKey(Timestamp, Caller);
        }

        /// <summary>
        /// Base64 of SHA-256 over the UTF-8 bytes of the timestamp followed by the caller. Because
        /// the timestamp has one-second resolution, requests built within the same second share a
        /// key.
        /// </summary>
        public static string ComputeAuthenticationKey(string timestamp, string caller) => 
            Convert.ToBase64String(HashString(timestamp + caller));

        private static byte[] HashString(string s)
        {
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(s));
            }
        }

        /// <summary>
        /// Each call generates new CorrelationId and AgentInstallId GUIDs, while the timestamp and
        /// key stay those of the instance.
        /// </summary>
        protected string BuildHeader() =>
            $"<ActivityId CorrelationId=\"{Guid.NewGuid()}\" " +
            "xmlns=\"http://schemas.microsoft.com/2004/09/ServiceModel/Diagnostics\">00000000-0000-0000-0000-000000000000</ActivityId>" +

            "<ExternalLogType xmlns=\"http://fido.example/fido\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
            $"<Caller>{Caller}</Caller><TimeStamp>{Timestamp}</TimeStamp>" +
            $"<AuthenticationKey>{AuthenticationKey}</AuthenticationKey>" +
            $"<AgentInstallId>{Guid.NewGuid()}</AgentInstallId>" +
            "<AgentAssemblyVersion>1.0.0.0</AgentAssemblyVersion>" +
            $"<ClientApplicationName>{Caller}</ClientApplicationName><ClientApplicationVersion>1.0</ClientApplicationVersion>" +
            $"<ClientUserId>{Caller}</ClientUserId></ExternalLogType>";
    }
}
