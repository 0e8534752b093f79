/*
 * Turns bytes into text by formatting each byte with one format and joining the results with
 * nothing between them, so the separator belongs in the format: Format("{0:X2} ", data) gives
 * "7F 22 31 " for 7F 22 31.
 */
using System.Text;

namespace Torronix.ApciPlus.Utilities
{
    public static class ByteArray
    {
        public static string Format(string elementFormat, byte[] data)
        {
            return Format(elementFormat, data, data.Length);
        }

        /// <summary>
        /// Formats the first count bytes only.
        /// </summary>
        public static string Format(string elementFormat, byte[] data, int count)
        {
            var text = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                text.AppendFormat(elementFormat, data[i]);
            }
            return text.ToString();
        }
    }
}
