using System.Text;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Extensions
{
    /// <summary>
    /// This class is an extension to string and is used to remove all special characters from a string.
    /// </summary>
    internal static class SanitizeString
    {
        /// <summary>
        /// Sanitizes a string.
        /// </summary>
        /// <param name="str">String to sanitize</param>
        /// <returns>Sanitized string</returns>
        internal static string Sanitize(this string str)
        {
            return SanitizeNullAndInvalidData(str);
        }

        /// <summary>
        /// Sanitizes a string by removing all special characters
        /// </summary>
        /// <param name="inString">String to sanitize</param>
        /// <returns>Sanitized string</returns>
        private static string SanitizeNullAndInvalidData(string inString)
        {
            // Null, empty or whitespace-only input returns null rather than an empty string.
            if (string.IsNullOrWhiteSpace(inString))
            {
                return null;
            }

            var sanitized = new StringBuilder();
            {
                foreach (var character in inString)
                {
                    // Keeps tab, line feed, carriage return and codes 32 to 252; other control
                    // characters and all characters from 253 upward, including non-Latin text, are
                    // dropped.
                    if ((character < 253 && character > 31) || character == 9 || character == 10 || character == 13)
                    {
                        sanitized.Append(character);
                    }
                }
            }

            return sanitized.ToString();
        }


    }
}
