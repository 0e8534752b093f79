/*
 * Routes cached bytes through a 256-way tree node keyed by one address byte. With two address
 * bytes the node uses bits 8 to 15 to pick a CacheDataSegment page. With three it uses bits 16 to
 * 23 to pick a two-byte CacheSegment, which gives a three-level tree for 24-bit addresses. AddData
 * and GetData cut each request at the child's span (256 bytes or 64 KiB) and hand every piece to
 * the child that the address selects. Children are created on first write only.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.ApciWrapper.Cache
{
	internal class CacheSegment : CacheMemory
	{
		private readonly byte _noOfAddressBytes;
		private readonly CacheMemory[] _memory = new CacheMemory[256];

		public CacheSegment(byte uchNoOfAddressBytes)
		{
			_noOfAddressBytes = uchNoOfAddressBytes;
		}

		public override void Finialize()
		{
			DestroyAllMemory();
		}

		/// <summary>
		/// Keeps the children and clears only their maps; Finialize drops them instead.
		/// </summary>
		public override void Clear()
		{
			for (ushort segment = 0; segment < 256; ++segment)
			{
				if (null != _memory[segment])
				{
					_memory[segment].Clear();
				}
			}
		}

		/// <summary>
		/// Consumes dataToAdd: stored pieces are removed from its front, so the caller's list is
		/// empty on return. With two address bytes, address 0x12F0 and 32 bytes, offset 240 plus 32
		/// passes 256, so 16 bytes go to child 0x12 and the other 16 go to child 0x13 at 0x1300.
		/// </summary>
		public override void AddData(uint ulAddress, List<byte> dataToAdd)
		{
			while (dataToAdd.Any())
			{
				var ulAddOffset = ulAddress & 255;
				uint ulSizeAddOffset = 256;

				if (_noOfAddressBytes == 3)
				{
					ulAddOffset = ulAddress & 0xFFFF;
					ulSizeAddOffset *= 256;
				}

				//allignment
				ushort usAddDataLength;
				if (ulAddOffset + dataToAdd.Count > ulSizeAddOffset)
				{
					usAddDataLength = (ushort) (ulSizeAddOffset - ulAddOffset);
				}
				else
				{
					usAddDataLength = (ushort) dataToAdd.Count;
				}

				var uchSegment = GetAddressByte(ulAddress);
				CreateMemoryIfNotExists(uchSegment);

				var dataToAddChunk = dataToAdd.Take(usAddDataLength).ToList();
				_memory[uchSegment].AddData(ulAddress, dataToAddChunk);

				ulAddress += usAddDataLength;
				dataToAdd.RemoveRange(0, usAddDataLength);
			}
		}

		/// <summary>
		/// Gathers pieces in address order and stops at the first child that is missing or lacks a
		/// byte. It then returns false, with dataToGet holding only the pieces found before that
		/// point. A zero length returns true with an empty list.
		/// </summary>
		public override bool GetData(uint address, ushort dataLength, out List<byte> dataToGet)
		{
			bool found = true;

			dataToGet = new List<byte>();
			while (dataLength > 0)
			{
				var offset = address & 255;
				uint dataSize = 256;

				if (_noOfAddressBytes == 3)
				{
					offset = address & 0xFFFF;
					dataSize *= 256;
				}

				ushort currentDataLength;
				if (offset + dataLength > dataSize)
				{
					currentDataLength = (ushort) (dataSize - offset);
				}
				else
				{
					currentDataLength = dataLength;
				}

				var uchSegment = GetAddressByte(address);
				List<byte> dataChunk = new List<byte>();

				if (null != _memory[uchSegment])
				{
					found = _memory[uchSegment].GetData(address, currentDataLength, out dataChunk);
				}
				else
				{
					found = false;
				}

				if (!found)
				{
					break;
				}

				dataToGet.AddRange(dataChunk);

				address += currentDataLength;
				dataLength -= currentDataLength;
			}

			return found;
		}

		private void CreateMemory(byte uchSegment)
		{
			if (_noOfAddressBytes == 3)
			{
				_memory[uchSegment] = new CacheSegment(2);
			}
			else
			{
				_memory[uchSegment] = new CacheDataSegment();
			}
		}

		private void CreateMemoryIfNotExists(byte uchSegment)
		{
			if (null == _memory[uchSegment])
			{
				CreateMemory(uchSegment);
			}
		}

		private void DestroyMemory(byte uchSegment)
		{
			if (null != _memory[uchSegment])
			{
				_memory[uchSegment].Finialize();
				_memory[uchSegment] = null;
			}
		}

		private void DestroyAllMemory()
		{
			for (ushort segment = 0; segment < 256; ++segment)
			{
				DestroyMemory((byte) segment);
			}
		}

		public byte GetAddressByte(uint ulAddress)
		{
			// Takes the highest address byte this node handles and masks off anything above it:
			// 0x123456 with three address bytes gives 0x12.
			return (byte) ((ulAddress >> ((_noOfAddressBytes - 1) * 8)) & 0xFF);
		}
	}
}
