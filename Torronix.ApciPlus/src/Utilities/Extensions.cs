using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Torronix.ApciPlus.Utilities
{
  /// <summary>
  /// Conversions between bytes and ISO-8859-1 (Latin-1) text, where every byte is one character,
  /// and text comparisons.
  /// </summary>
  public static class Extensions
  {
    private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

    /// <summary>
    /// Reads all bytes as Latin-1 characters; a zero byte becomes '\0', it does not end the text.
    /// </summary>
    public static string ToLatin1String(this IEnumerable<byte> data)
    {
      return Latin1.GetString(data.ToArray());
    }

    /// <summary>
    /// Reads count bytes from index on as Latin-1 characters.
    /// </summary>
    public static string ToLatin1String(this byte[] data, int index, int count)
    {
      return Latin1.GetString(data, index, count);
    }

    public static byte[] ToLatin1ByteArray(this StringBuilder text)
    {
      return Latin1.GetBytes(text.ToString());
    }

    /// <summary>
    /// True when value occurs in text, comparing characters without regard to case or culture.
    /// </summary>
    public static bool ContainsOrdinalIgnoreCase(this string text, string value)
    {
      return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// True when both arrays have the same length and each pair of bytes is the same Latin-1
    /// character when case is ignored, for example "[Info]" and "[INFO]".
    /// </summary>
    public static bool SequenceEqualIgnoreCase(this byte[] first, byte[] second)
    {
      if (first.Length != second.Length)
        return false;
      for (int i = 0; i < first.Length; i++)
      {
        if (char.ToUpperInvariant((char)first[i]) != char.ToUpperInvariant((char)second[i]))
          return false;
      }
      return true;
    }
  }
}
