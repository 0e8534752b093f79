/*
 * Tea2PlusMemoryAddress identifies a location by a memory identifier, an area id and a 32-bit
 * address, and Tea2PlusMemoryRange adds a size to such an address. Ranges can be intersected,
 * merged, split into pieces no larger than a limit, and tested for containment. Intersection and
 * merge need the same memory identifier and area. Both types turn into request bytes. The range
 * starts from the address's byte list, may rewrite its leading length byte, and then appends the
 * size. The static Assemble helpers append any payload after that header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Utilities;

 namespace  Torronix.ApciPlus.Tea2Plus
{
    [Serializable]
    public struct Tea2PlusMemoryAddress : IMemoryAddress
    {
        /// <summary>
        /// Sets how many bytes the serialized address takes, and also feeds the length prefix, so
        /// changing it changes both.
        /// </summary>
        internal static byte AddressByteLength = 4;
        private byte memoryIdentifier;
        private uint address;
        private byte areaId;
        public Tea2PlusMemoryAddress(byte memoryIdentifier, byte areaId, uint address)
        {
            this.memoryIdentifier = memoryIdentifier;
            this.address = address;
            this.areaId = areaId;
        }
        public byte AreaId { get { return areaId; } }
        public byte MemoryIdentifier { get { return memoryIdentifier; } }
        public uint Address { get { return address; } }

        /// <summary>
        /// Accepts any IMemoryAddress, not only this struct, and requires memory identifier,
        /// address and area id all to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj is IMemoryAddress)
            {
                IMemoryAddress o = (IMemoryAddress)obj;
                return (MemoryIdentifier == o.MemoryIdentifier && Address == o.Address) && (areaId == o.AreaId);
            }
            return false;
        }
        /// <summary>
        /// The area id is left out of the hash, so addresses that differ only in area still compare
        /// unequal but share a hash value.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)memoryIdentifier ^ (int)address;
        }

        internal static byte[] Assemble(Tea2PlusMemoryAddress memoryAddress, byte[] data, bool includeAddressByteLength)
        {
            List<byte> byteList = memoryAddress.ToByteList(includeAddressByteLength);

            if (data != null)
            {
                foreach(byte value in data)
                {
                    byteList.Add(value);
                }
            }

            return byteList.ToArray();
        }

        /// <summary>
        /// Packs the memory identifier above the 32-bit address, so identifier 0x01 with address
        /// 0x10 gives 0x100000010; the area id is not part of this value.
        /// </summary>
        internal ulong ToULong()
        {
            return ((ulong)memoryIdentifier << 32) | address;
        }

        internal byte[] ToByteArray(bool includeAddressByteLength)
        {
            return ToByteList(includeAddressByteLength).ToArray();
        }

        /// <summary>
        /// The layout is an optional length byte, then the memory identifier, then the address
        /// written in AddressByteLength bytes by AddBytesToListBigEndian.
        /// </summary>
        internal List<byte> ToByteList(bool includeAddressByteLength)
        {
            List<byte> list = new List<byte>();
            if (includeAddressByteLength)
            {
                // The length byte counts the identifier plus the address bytes: 1 + 4 = 5 with the
                // current AddressByteLength.
                list.Add((byte)(AddressByteLength + 1));
            }
            list.Add(memoryIdentifier);
            list.AddBytesToListBigEndian(address, AddressByteLength);
            return list;
        }

        public override string ToString()
        {
            return string.Format("0x{0:x2}:0x{1:x2}", memoryIdentifier, address);
        }
    }

    [Serializable]
    public struct Tea2PlusMemoryRange : IMemoryRange
    {
        internal static byte SizeByteLength = 2;
        private Tea2PlusMemoryAddress memoryAddress;
        private uint size;

        public Tea2PlusMemoryRange(byte memoryIdentifier, byte areaId, uint address, uint size)
        {
            memoryAddress = new Tea2PlusMemoryAddress(memoryIdentifier, areaId, address);
            this.size = size;
        }

        public IMemoryAddress MemoryAddress { get { return memoryAddress; } }
        internal Tea2PlusMemoryAddress Tea2PlusMemoryAddress { get { return memoryAddress; } }
        public uint Size { get { return size; } }

        /// <summary>
        /// Returns null when the other range is of another type, lies in another memory identifier
        /// or area, or does not overlap. Ends are exclusive, so [0x100, 0x110) and [0x108, 0x120)
        /// give start 0x108, end 0x110 and size 8, while ranges that only touch give start == end
        /// and no result.
        /// </summary>
        public IMemoryRange Intersection(IMemoryRange other)
        {
            if (!(other is Tea2PlusMemoryRange))
            {
                return null;
            }

            Tea2PlusMemoryRange otherRange = (Tea2PlusMemoryRange)other;

            if (memoryAddress.MemoryIdentifier != otherRange.memoryAddress.MemoryIdentifier)
            {
                return null;
            }

            if(memoryAddress.AreaId != otherRange.memoryAddress.AreaId )
            {
                return null;
            }

            uint start = Math.Max(memoryAddress.Address, otherRange.memoryAddress.Address);
            uint end = Math.Min(memoryAddress.Address + size, otherRange.memoryAddress.Address + otherRange.size);

            if (start >= end)
            {
                return null;
            }

            return new Tea2PlusMemoryRange(memoryAddress.MemoryIdentifier, memoryAddress.AreaId, start, end - start);
        }

        /// <summary>
        /// Unlike Intersection, this throws on a different identifier or area instead of returning
        /// null. The result runs from the lower start to the higher end, so ranges with a gap also
        /// cover the gap: [0x10, 0x14) and [0x20, 0x24) give start 0x10, size 0x14.
        /// </summary>
        public Tea2PlusMemoryRange Merge(Tea2PlusMemoryRange other)
        {
            if (memoryAddress.MemoryIdentifier != other.memoryAddress.MemoryIdentifier)
            {
                throw new ArgumentException("Can't merge memory ranges with different memory identifiers");
            }

            if (memoryAddress.AreaId != other.memoryAddress.AreaId)
            {
                throw new ArgumentException("Can't merge memory ranges in different Areas");
            }

            uint start = Min(memoryAddress.Address, other.memoryAddress.Address);
            uint resultSize = Max(memoryAddress.Address + size, other.memoryAddress.Address + other.size) - start;

            return new Tea2PlusMemoryRange(memoryAddress.MemoryIdentifier, memoryAddress.AreaId, start, resultSize);
        }

        private uint Min(uint value1, uint value2)
        {
            if (value1 <= value2)
            {
                return value1;
            }
            return value2;
        }

        private uint Max(uint value1, uint value2)
        {
            if (value1 >= value2)
            {
                return value1;
            }
            return value2;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if(obj is Tea2PlusMemoryRange)
            {
                Tea2PlusMemoryRange other = (Tea2PlusMemoryRange)obj;
                return memoryAddress.Equals(other.memoryAddress) && size == other.size;
            }
            return false;
        }
        public override int GetHashCode()
        {
            return memoryAddress.GetHashCode() ^ (int)size;
        }

        public IMemoryRange Clone()
        {
            return new Tea2PlusMemoryRange(memoryAddress.MemoryIdentifier, memoryAddress.AreaId, memoryAddress.Address, size);
        }

        /// <summary>
        /// Reuses the value when it already is this struct; otherwise copies identifier, area,
        /// address and size from the interface.
        /// </summary>
        internal static Tea2PlusMemoryRange GetTea2PlusMemoryRange(IMemoryRange range)
        {
            if (range is Tea2PlusMemoryRange)
            {
                return (Tea2PlusMemoryRange)range;
            }
            else
            {
                return new Tea2PlusMemoryRange(range.MemoryAddress.MemoryIdentifier, range.MemoryAddress.AreaId, range.MemoryAddress.Address, range.Size);
            }
        }

        internal static byte[] Assemble(Tea2PlusMemoryRange memoryRange, byte[] data, bool includeAddressAndSizeByteLengths)
        {
            List<byte> byteList = memoryRange.ToByteList(includeAddressAndSizeByteLengths);

            if (data != null)
            {
                foreach (byte value in data)
                {
                    byteList.Add(value);
                }
            }
            return byteList.ToArray();
        }

        internal byte[] ToByteArray(bool includeAddressAndSizeByteLengths)
        {
            return ToByteList(includeAddressAndSizeByteLengths).ToArray();
        }
        /// <summary>
        /// Appends the size in SizeByteLength bytes after the address bytes. With lengths included,
        /// the list is a length byte, the identifier, four address bytes and two size bytes, eight
        /// bytes in all.
        /// </summary>
        internal List<byte> ToByteList(bool includeAddressAndSizeByteLengths)
        {
            List<byte> list = memoryAddress.ToByteList(includeAddressAndSizeByteLengths);
            if(includeAddressAndSizeByteLengths)
            {
                // The address length 5 stays in the low nibble and the size byte count 2 goes into
                // the high nibble, giving 0x25. Without lengths, list[0] is the memory identifier
                // and is left untouched.
                list[0] |= (byte)(SizeByteLength << 4);
            }
            list.AddBytesToListBigEndian(size, SizeByteLength);
            return list;
        }

        /// <summary>
        /// A range no larger than maxSize comes back as one element; otherwise it is cut into
        /// consecutive maxSize pieces with a shorter last one. maxSize must be non-zero when size
        /// exceeds it, because it is used as a divisor.
        /// </summary>
        internal Tea2PlusMemoryRange[] Split(uint maxSize)
        {
            if (size <= maxSize)
            {
                return new[] { this };
            }
            // This is ceiling division: size 10 with maxSize 4 gives 1 + 9 / 4 = 3 pieces.
            uint numFrames = 1 + ((size - 1) / maxSize);
            Tea2PlusMemoryRange[] ranges = new Tea2PlusMemoryRange[numFrames];

            byte memoryIdentifier = memoryAddress.MemoryIdentifier;
            uint address = memoryAddress.Address;
            uint sizeOfPrevFrame = 0;
            for (int i = 0; i < numFrames; i++)
            {
                address += sizeOfPrevFrame;
                // Every piece but the last gets maxSize, and the last gets the remainder, 10 - 2 *
                // 4 = 2 in the example; the pieces start at start, start + 4 and start + 8.
                sizeOfPrevFrame = ((i+1) < numFrames) ? maxSize : size - (numFrames - 1) * maxSize;
                ranges[i] = new Tea2PlusMemoryRange( memoryIdentifier, memoryAddress.AreaId, address, sizeOfPrevFrame);
            }

            return ranges;
        }

        /// <summary>
        /// Contained means the same memory identifier, with the given range's start and exclusive
        /// end lying within this range's; an identical range counts as contained.
        /// </summary>
        public bool Contains(Tea2PlusMemoryRange range)
        {
            if (range.MemoryAddress.MemoryIdentifier != memoryAddress.MemoryIdentifier)
            {
                return false;
            }
            if (range.MemoryAddress.Address < MemoryAddress.Address)
            {
                return false;
            }

            if (range.MemoryAddress.Address + range.size > MemoryAddress.Address + size)
            {
                return false;
            }
            
            return true;
        }

    }
}
