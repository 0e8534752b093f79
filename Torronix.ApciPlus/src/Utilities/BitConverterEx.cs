/*
 * Writes unsigned integers as a chosen number of bytes with the most significant byte first, and
 * reads byte runs back into 64-bit integers, whatever the host's byte order. The writers take
 * bytes from BitConverter.GetBytes and choose their order from BitConverter.IsLittleEndian. The
 * fixed-width readers copy the bytes and, when the order differs, reverse them in Endianify before
 * BitConverter reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Torronix.ApciPlus.Utilities
{
  public static class BitConverterEx
  {
    public static byte GetMinNumOfBytes(this ulong value)
    {
      // Scans from the top byte down and stops at the first non-zero byte or at one byte, so zero
      // still needs one byte; 0x1234 drops six empty top bytes and returns 2.
      byte count = 8;
      ulong mask = 0xFF00000000000000;
      while (((value & mask) == 0) && count > 1)
      {
        count--;
        mask >>= 8;
      }

      return count;
    }

    public static byte GetMinNumOfBytes(uint value)
    {
      byte count = 4;
      // Same scan over four bytes, so 0x00FF0000 returns 3.
      uint mask = 0xFF000000;
      while (((value & mask) == 0) && count > 1)
      {
        count--;
        mask >>= 8;
      }

      return count;
    }

    public static byte[] GetBytesMSBFirst(ulong value, int count)
    {
      if (count > 8)
        throw new ApplicationException("Count is out of range.");

      byte[] ret = new byte[count];

      byte[] tmpValue = BitConverter.GetBytes(value);

      int offset;
      if (BitConverter.IsLittleEndian)
      {
        // Little-endian hosts store the lowest byte first, so walking back from count - 1 keeps
        // the low-order count bytes, MSB first: 0x0102030405060708 with count 3 gives 06 07 08.
        offset = count - 1;
        for (int i = 0; i < count; i++)
          ret[i] = tmpValue[offset - i];
      }
      else
      {
        // Big-endian hosts already store the MSB first, so skipping the 8 - count high bytes keeps
        // the same low-order bytes.
        offset = 8 - count;
        for (int i = 0; i < count; i++)
          ret[i] = tmpValue[i + offset];
      }

      return ret;
    }

    public static void AddBytesToListBigEndian(this List<byte> destination, ulong value, int count)
    {
      if (count > 8)
        throw new ApplicationException("Count is out of range.");


      byte[] ret = new byte[count];

      byte[] tmpValue = BitConverter.GetBytes(value);

      int offset;
      if (BitConverter.IsLittleEndian)
      {
        offset = count - 1;
        for (int i = 0; i < count; i++)
          destination.Add(tmpValue[offset - i]);
      }
      else
      {
        offset = 8 - count;
        for (int i = 0; i < count; i++)
          destination.Add(tmpValue[i + offset]);
      }
    }

    public static ulong ToUInt64BigEndian(byte[] value, int startIndex, int length)
    {
      ulong returnValue = 0;
      ulong multi = 1;

      // multi starts at the weight of the first byte and drops by 256 each step, so bytes 12 34
      // give 0x12 * 256 + 0x34 = 0x1234.
      multi <<= ((length - 1) * 8);
      for (int i = 0; i < length; i++)
      {
        returnValue += value[i + startIndex] * multi;
        multi >>= 8;
      }

      return returnValue;
    }

    public static ulong ToUInt64(byte[] value, int startIndex, int length, bool isBigEndian)
    {
      // Only the widths BitConverter reads are accepted; lengths 3, 5, 6 and 7 throw here, unlike
      // in ToUInt64BigEndian.
      switch (length)
      {
        case 1:
          return value[startIndex];

        case 2:
          return BitConverter.ToUInt16(Endianify(value, startIndex, length, isBigEndian), 0);

        case 4:
          return BitConverter.ToUInt32(Endianify(value, startIndex, length, isBigEndian), 0);

        case 8:
          return BitConverter.ToUInt64(Endianify(value, startIndex, length, isBigEndian), 0);

        default:
          throw new InvalidOperationException(string.Format("Invalid integer length: {0}", length));
      }
    }

    public static Int64 ToInt64(byte[] value, int startIndex, int length, bool isBigEndian)
    {
      switch (length)
      {
        case 1:
          // The sbyte cast sign-extends a single byte, so 0xFF reads as -1.
          return unchecked((sbyte)value[startIndex]);

        case 2:
          return BitConverter.ToInt16(Endianify(value, startIndex, length, isBigEndian), 0);

        case 4:
          return BitConverter.ToInt32(Endianify(value, startIndex, length, isBigEndian), 0);

        case 8:
          return BitConverter.ToInt64(Endianify(value, startIndex, length, isBigEndian), 0);

        default:
          throw new InvalidOperationException(string.Format("Invalid integer length: {0}", length));
      }
    }

    private static byte[] Endianify(byte[] source, int startIndex, int length, bool isBigEndian)
    {
      byte[] endianified = new byte[length];
      Array.Copy(source, startIndex, endianified, 0, length);
      // Reverses the copy when the data's byte order differs from the host's, for example
      // big-endian data on a little-endian host.
      if (BitConverter.IsLittleEndian == isBigEndian)
        Array.Reverse(endianified);
      return endianified;
    }

    public static uint RotateLeft(this uint value, int count)
    {
      // Bits shifted out on one side come back on the other, so 0x80000001 rotated left by 1 gives
      // 0x00000003.
      return (value << count) | (value >> (32 - count));
    }

    public static uint RotateRight(this uint value, int count)
    {
      return (value >> count) | (value << (32 - count));
    }
  }
}
