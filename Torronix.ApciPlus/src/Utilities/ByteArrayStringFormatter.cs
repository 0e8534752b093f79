using System.Text;

namespace Torronix.ApciPlus.Utilities
{
  class ByteArrayStringFormatter
  {
    public static string ByteArrayToFormattedString(byte[] byteArray, bool isHexFormat, bool bytesExcluded = false)
    {
      int length = byteArray != null ? byteArray.Length : 0;
      return ByteArrayToFormattedString(byteArray, length, isHexFormat, bytesExcluded);
    }

    public static string ByteArrayToFormattedString(byte[] byteArray, int length, bool isHexFormat, bool bytesExcluded = false)
    {
      string ret = "[";
      if (byteArray == null)
        ret += "null";
      else if (isHexFormat)
        ret += new FormattedArray<byte>("{0:x2}", byteArray, length).ToString();
      else
        ret += new FormattedArray<byte>(byteArray, length).ToString();
      if (bytesExcluded)
        ret += " ...";

      ret += "]";
      return ret;
    }
  }

  ///<summary>
  /// Formatted byte array.
  /// Used to convert byte arrays to readable formatted strings.
  ///</summary>
  public class FormattedArray<Element>
  {
    private const string DefaultFormat = @"{0}";
    private const string DefaultDelimiter = " ";

    private string format;
    private string delimiter;
    private Element[] data;
    private int length;

    /// <summary>
    /// Constructs a new Formatted Array instance.
    /// </summary>
    /// <param name="data">The data to be formatted.</param>
    public FormattedArray(Element[] data)
    {
      this.format = DefaultFormat;
      this.delimiter = DefaultDelimiter;
      this.data = data;
      this.length = data.Length;
    }

    /// <summary>
    /// Constructs a new Formatted Array instance.
    /// </summary>
    /// <param name="data">The data to be formatted.</param>
    /// <param name="length">The number of bytes in the array.</param>
    public FormattedArray(Element[] data, int length)
    {
      this.format = DefaultFormat;
      this.delimiter = DefaultDelimiter;
      this.data = data;
      this.length = length;
    }

    /// <summary>
    /// Constructs a new Formatted Array instance.
    /// </summary>
    /// <param name="format">The format to be used for the byte data.</param>
    /// <param name="data">The data to be formatted.</param>
    public FormattedArray(string format, Element[] data)
    {
      this.format = format;
      this.delimiter = DefaultDelimiter;
      this.data = data;
      this.length = data.Length;
    }

    /// <summary>
    /// Constructs a new Formatted Array instance.
    /// </summary>
    /// <param name="format">The format to be used for the byte data.</param>
    /// <param name="data">The data to be formatted.</param>
    /// <param name="length">The number of bytes in the array.</param>
    public FormattedArray(string format, Element[] data, int length)
    {
      this.format = format;
      this.delimiter = DefaultDelimiter;
      this.data = data;
      this.length = length;
    }

    /// <summary>
    /// Constructs a new Formatted Array instance.
    /// </summary>
    /// <param name="format">The format to be used for the byte data.</param>
    /// <param name="delimiter">The delimiter separating the bytes in the formatted string.</param>
    /// <param name="data">The data to be formatted.</param>
    public FormattedArray(string format, string delimiter, Element[] data)
    {
      this.format = format;
      this.delimiter = delimiter;
      this.data = data;
      this.length = data.Length;
    }

    /// <summary>
    /// Constructs a new Formatted Array instance.
    /// </summary>
    /// <param name="format">The format to be used for the byte data.</param>
    /// <param name="delimiter">The delimiter separating the bytes in the formatted string.</param>
    /// <param name="data">The data to be formatted.</param>
    /// <param name="length">The number of bytes in the array.</param>
    public FormattedArray(string format, string delimiter, Element[] data, int length)
    {
      this.format = format;
      this.delimiter = delimiter;
      this.data = data;
      this.length = length;
    }

    /// <summary>
    /// Converts the array to a formatted string.
    /// </summary>
    /// <returns>A string representing the array.</returns>
    public override string ToString()
    {
      return Format(this.format, this.delimiter, this.data, this.length);
    }

    /// <summary>
    /// Converts an array to a formatted string.
    /// </summary>
    /// <param name="format">The format to be used for the byte data.</param>
    /// <param name="data">The data to be formatted.</param>
    public static string Format(string format, Element[] data)
    {
      return Format(format, data, data.Length);
    }

    /// <summary>
    /// Converts an array to a formatted string.
    /// </summary>
    /// <param name="format">The format to be used for the byte data.</param>
    /// <param name="delimiter">The delimiter separating the bytes in the formatted string.</param>
    /// <param name="data">The data to be formatted.</param>
    public static string Format(string format, string delimiter, Element[] data)
    {
      return Format(format, delimiter, data, data.Length);
    }

    /// <summary>
    /// Converts the first bytes of an array to a formatted string.
    /// </summary>
    /// <param name="format">The format to be used for the byte data.</param>
    /// <param name="data">The data to be formatted.</param>
    /// <param name="length">The number of bytes in the array.</param>
    public static string Format(string format, Element[] data, int length)
    {
      return Format(format, DefaultDelimiter, data, length);
    }

    /// <summary>
    /// Converts an array to a formatted string.
    /// </summary>
    /// <param name="format">The format to be used for the byte data.</param>
    /// <param name="delimiter">The delimiter separating the bytes in the formatted string.</param>
    /// <param name="data">The data to be formatted.</param>
    /// <param name="length">The number of bytes in the array.</param>
    public static string Format(string format, string delimiter, Element[] data, int length, int startIndex = 0)
    {
      StringBuilder sb = new StringBuilder();
      int i = 0;

      if (data == null)
        return "null";

      for (int pos = startIndex; pos < (startIndex + length); pos++)
      {
        Element value = data[pos];
        if (i > 0)
          sb.Append(delimiter);
        sb.AppendFormat(format, value);
        i++;
      }

      return sb.ToString();
    }

    /// <summary>
    /// Formats the first elements of an array to a space separated string, calling ToString() on each element.
    /// </summary>
    /// <param name="data">The data to be formatted.</param>
    /// <returns>A string representation of the array.</returns>
    public static string Format(Element[] data, int length)
    {
      StringBuilder sb = new StringBuilder();
      int i = 0;

      foreach (Element value in data)
      {
        if (i > 0)
          sb.Append(" ");

        sb.Append(value.ToString());

        if (++i >= length)
          break;
      }
      return sb.ToString();
    }

    /// <summary>
    /// Formats an array to a space separated string, calling ToString() on each element.
    /// </summary>
    /// <param name="data">The data to be formatted.</param>
    /// <returns>A string representation of the array.</returns>
    public static string Format(Element[] data)
    {
      if (data == null)
        return string.Empty;
      return Format(data, data.Length);
    }

    /// <summary>
    /// Copy a sub array from a source.
    /// </summary>
    /// <param name="source">The source array.</param>
    /// <param name="pos">The source array index to start at.</param>
    /// <param name="count">Number of bytes to copy.</param>
    /// <returns>A new array with a copy, size count.</returns>
    public static Element[] SubArray(Element[] source, ref int pos, int count)
    {
      Element[] destination = new Element[count];
      System.Array.Copy(source, pos, destination, 0, count);
      pos += count;
      return destination;
    }

    /// <summary>
    /// Copy a sub array from a source.
    /// </summary>
    /// <param name="source">The source array.</param>
    /// <param name="pos">The source array index to start at.</param>
    /// <param name="count">Number of bytes to copy.</param>
    /// <returns>A new array with a copy, size count.</returns>
    public static Element[] SubArray(Element[] source, int pos, int count)
    {
      int dummyPos = pos;
      return SubArray(source, ref dummyPos, count);
    }

    public override int GetHashCode()
    {
      return data.GetHashCode();
    }
  }
}
