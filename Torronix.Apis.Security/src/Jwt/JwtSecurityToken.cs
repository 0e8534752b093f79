/*
 * Decodes the middle (payload) segment of a compact JWT into a UTF-8 JSON string at construction.
 * The header and signature are ignored.
 */
using System;
using System.Text;

namespace Torronix.Apis.Security.Jwt
{
    public class JwtSecurityToken
    {
        public JwtSecurityToken(string jwt)
        {
            Payload = GetPayload(jwt);
        }

        public string Payload { get; private set; }

        private string GetPayload(string jwt)
        {
            // Split by '.'
            var parts = jwt.Split('.');
            // Exactly two dots are required, meaning three segments; "a.b" or "a.b.c.d" throws
            // FormatException.
            if (parts.Length - 1 != 2)
                throw new FormatException("Incorrectly formatted JWT");

            // Because there are exactly two dots, the text between the first and the last dot is
            // the payload segment.
            var start = jwt.IndexOf(".", StringComparison.Ordinal) + 1;
            var end = jwt.LastIndexOf(".", StringComparison.Ordinal);
            var base64 = jwt.Substring(start, end - start);
            // Base64url omits padding, so it is restored to a multiple of four. For example, a
            // 10-character segment has mod 2 and gets "==", which brings it to 12.
            var mod = base64.Length % 4;
            if (mod != 0)
            {
                base64 += new string('=', 4 - mod);
            }

            // Convert.FromBase64String does not accept the '-' and '_' characters of base64url, so
            // they are mapped to '+' and '/' first.
            base64 = base64.Replace('-', '+').Replace('_', '/');
            var bytes = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}
