/*
 * Keeps one 256-byte page of cached bytes and a 256-bit map of which of them have been written;
 * only the low address byte is used, so each run must fit inside the page (CacheSegment splits
 * runs that way). GetData answers only when every requested bit is set, so a partly cached range
 * counts as a miss.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.ApciWrapper.Cache
{
	internal sealed class CacheDataSegment : CacheMemory
	{
		private readonly byte[] _data = new byte[256];
		/// <summary>
		/// One bit per byte of _data: offset n is bit n % 8 of element n / 8.
		/// </summary>
		private readonly byte[] _isCached = new byte[256 / 8];

		public override void Finialize()
		{
		}

		public override void Clear()
		{
			// Only the map is reset; old bytes stay in _data but can no longer be returned,
			// because GetData checks the map first.
			System.Array.Clear(_isCached, 0, 256 / 8);
		}

		public override void AddData(uint address, List<byte> dataToAdd)
		{
			var offset = (byte) (address & 0x000000FF);
			System.Array.Copy(dataToAdd.ToArray(), 0, _data, offset, dataToAdd.Count);

			SetBits(_isCached, offset, (byte) System.Math.Min(dataToAdd.Count, 128));
			if (dataToAdd.Count > 128)
			{
				SetBits(_isCached, (byte) (offset + 128), (byte) (dataToAdd.Count - 128));
			}
		}

		public override bool GetData(uint address, ushort dataLength, out List<byte> dataToGet)
		{
			byte offset = (byte) (address & 0x000000FF);

			if (CheckBits(_isCached, offset, (byte) System.Math.Min((int) dataLength, 128))
				&& (dataLength <= 128 || CheckBits(_isCached, (byte) (offset + 128), (byte) (dataLength - 128))))
			{
				dataToGet = _data.Skip(offset).Take(dataLength).ToList();
				return true;
			}

			dataToGet = null;
			return false;
		}

		/// <summary>
		/// Tests the run in three steps: the bits from bitOffset to the end of the first map byte,
		/// then whole bytes that must equal 0xFF, then the low bits of one last byte. For offset 13
		/// and 12 bits, byte 1 needs mask 0x07 &lt;&lt; 5 = 0xE0, byte 2 must be 0xFF and byte 3
		/// needs mask 0x01, which covers offsets 13 to 24.
		/// </summary>
		private static bool CheckBits(byte[] puchBitString, byte uchAddressByte, byte uchNoOfBits)
		{
			int index = uchAddressByte / 8;
			int bitOffset = uchAddressByte % 8;
			int searchBits = uchNoOfBits < (8 - bitOffset) ? uchNoOfBits : 8 - bitOffset;
			int mask = 0xFF >> (8 - searchBits);
			mask <<= bitOffset;

			if ((puchBitString[index] & mask) != mask)
			{
				return false;
			}

			uchNoOfBits -= (byte) searchBits;
			++index;

			while (uchNoOfBits >= 8)
			{
				if (puchBitString[index] != 0xFF)
				{
					return false;
				}

				uchNoOfBits -= 8;
				++index;
			}

			if (uchNoOfBits > 0)
			{
				mask = 0xFF >> (8 - uchNoOfBits);

				if ((puchBitString[index] & mask) != mask)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Walks the map the same way as CheckBits but ORs the masks in, so bits set by earlier
		/// writes are kept.
		/// </summary>
		private static void SetBits(byte[] puchBitString, byte uchAddressByte, byte uchNoOfBits)
		{
			int index = uchAddressByte / 8;
			int bitOffset = uchAddressByte % 8;
			int setBits = uchNoOfBits < (8 - bitOffset) ? uchNoOfBits : 8 - bitOffset;
			int mask = 0xFF >> (8 - setBits);
			mask <<= bitOffset;

			// set bits in a byte
			puchBitString[index] |= (byte) mask;
			uchNoOfBits -= (byte) setBits;
			++index;

			// set bits in multiple bytes
			while (uchNoOfBits >= 8)
			{
				puchBitString[index] = 0xFF;
				uchNoOfBits -= 8;
				++index;
			}

			// set remaining bits
			if (uchNoOfBits > 0)
			{
				mask = 0xFF >> (8 - uchNoOfBits);
				puchBitString[index] |= (byte) mask;
			}
		}
	}
}
