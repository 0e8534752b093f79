using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Extensions
{
    /// <summary>
    /// class for Guidextension methods
    /// </summary>
    public static class GuidExtensions
    {
        /// <summary>
        /// Convert guid givven encoded and converting string to guid format
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Base64EncodeTo22Bytes(this Guid value)
        {
            // A GUID is 16 bytes, which is 24 Base64 characters ending in "=="; trimming the
            // padding leaves 22 URL-safe characters.
            return Convert.ToBase64String(value.ToByteArray()).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }
        /// <summary>
        /// Convert decoded guid  formatted string return as decoded guid format
        /// </summary>
        /// <param name="base64ConvertedGuid"></param>
        /// <returns></returns>
        public static Guid Base64DecodeFrom22Bytes(string base64ConvertedGuid)
        {
            if (string.IsNullOrWhiteSpace(base64ConvertedGuid))
                return Guid.Empty;

            // Restores the standard alphabet and the two padding characters. Input that is not 22
            // characters long fails to decode or does not make 16 bytes.
            var base64 = base64ConvertedGuid.Replace('_', '/').Replace('-', '+') + "==";
            return new Guid(Convert.FromBase64String(base64));
        }

    }
}
